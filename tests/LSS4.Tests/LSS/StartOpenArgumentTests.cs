using System;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 2 of the start: the .ls4 path Main takes from the first argument (UserActivatedWorkspaceFilePath;
// Main applies it on Windows only) is the workspace the main window loads when it opens.
[Collection("ApplicationHost")]
public class StartOpenArgumentTests
{
    [AvaloniaFact]
    public void TheActivatedWorkspaceIsLoadedWhenTheMainWindowOpens()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        string path = Path.Combine(Path.GetTempPath(), "start-arg-" + Guid.NewGuid().ToString("N") + ".ls4");
        try
        {
            context.Workspace.ClearWorkspace();
            context.Workspace.WEBanks.AddBank(new SceneBank("Front"));
            context.Workspace.WEBanks.AddBank(new SceneBank("Back"));
            new SaveWorkspaceAction(path, true).Execute(context);
            context.Workspace.ClearWorkspace();
            context.Paths.UserActivatedWorkspaceFilePath = path;

            // The texture server takes the UI thread's context as the host's.
            SynchronizationContext.SetSynchronizationContext(new AvaloniaSynchronizationContext());
            host.InitTextureServer();
            host.TaskMachine.Start();
            var window = VideoHeadless.ShowMainWindow(host);
            for (int i = 0; i < 500 && (context.WEBanks.Banks.Count < 2 || context.IsWorkspaceLoading); i++) { Thread.Sleep(10); Dispatcher.UIThread.RunJobs(); }

            Assert.Equal(new[] { "Front", "Back" }, context.WEBanks.Banks.Select(b => b.Name).ToArray());
        }
        finally
        {
            host.TaskMachine.Stop();
            Dispatcher.UIThread.RunJobs(); // the loader's posted finish runs while the render loop is up
            host.RenderingMachine.Stop();
            File.Delete(path);
        }
    }
}
