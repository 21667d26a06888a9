using System.IO;
using System.Linq;
using Avalonia.Headless.XUnit;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 1 (and loose-a-c job 2, the loader in apc.cs): a workspace saved with SaveWorkspaceAction
// (.ls4) and opened again by the loader the main window schedules (WorkspaceImporter over
// WorkspaceLoader) holds the same banks, their scenes and the shows with their scene events.
[Collection("ApplicationHost")]
public class LooseSZSaveLoadTests
{
    [AvaloniaFact]
    public void ASavedWorkspaceLoadsBackWithTheSameBanksAndShows()
    {
        using var run = new TaskRun();
        var context = run.Context;
        var host = ApplicationHost.GetInstance();
        TestHost.StartRenderLoop(host);
        string path = TaskRun.TempPath(".ls4");
        try
        {
            context.Workspace.ClearWorkspace();
            var front = new SceneBank("Front");
            front.AddScene(new LedStripScene { Name = "Intro" });
            context.Workspace.WEBanks.AddBank(front);
            context.Workspace.WEBanks.AddBank(new SceneBank("Back"));
            var show = new ScenePreview("Gala");
            show.Timeline.AddClip(new SceneEffect(front.Scenes[0]), 0, 2000, 3000);
            context.WEShows.Add(show);
            new SaveWorkspaceAction(path, true).Execute(context);
            context.Workspace.ClearWorkspace();

            run.Run(new WorkspaceImporter(path, false));

            Assert.Equal(new[] { "Front", "Back" }, context.Workspace.WEBanks.Banks.Select(b => b.Name).ToArray());
            TimelineEvent loaded = context.WEShows.GetShow(0).Timeline.GetEvents().Single();
            Assert.Equal(2000, loaded.Time);
            Assert.Equal("Intro", loaded.Effect.Scene.Name);
        }
        finally
        {
            host.RenderingMachine.Stop();
            File.Delete(path);
        }
    }
}
