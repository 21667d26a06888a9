using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 1: a workspace saved with SaveWorkspaceAction (.ls4) and opened again by the loader the main
// window schedules (WorkspaceImporter over WorkspaceLoader) holds the same banks.
[Collection("ApplicationHost")]
public class LooseSZSaveLoadTests
{
    // Holds what the loader posts to the UI thread, run between its steps as the UI thread would.
    private sealed class QueuedContext : SynchronizationContext
    {
        public readonly Queue<(SendOrPostCallback, object)> Posts = new();
        public override void Post(SendOrPostCallback d, object state) => Posts.Enqueue((d, state));
        public void Drain() { while (Posts.Count > 0) { var (d, s) = Posts.Dequeue(); d(s); } }
    }

    [Fact]
    public void ASavedWorkspaceLoadsBackWithTheSameBanks()
    {
        var app = ApplicationHost.GetInstance();
        app.StartSubsystems();
        app.InitTextureServer();
        MainViewModel context = app.Context;
        context.Paths.RecentWorkspaceFiles ??= new Avalonia.Collections.AvaloniaList<string>(); // as StartupTask sets it
        var ui = new QueuedContext();
        SynchronizationContext previous = app.SynchronizationContext;
        app.SynchronizationContext = ui;
        string path = Path.Combine(Path.GetTempPath(), "lszs-" + Guid.NewGuid().ToString("N") + ".ls4");
        try
        {
            context.Workspace.ClearWorkspace();
            context.Workspace.WEBanks.AddBank(new SceneBank("Front"));
            context.Workspace.WEBanks.AddBank(new SceneBank("Back"));
            new SaveWorkspaceAction(path, true).Execute(context);
            context.Workspace.ClearWorkspace();

            var loader = new WorkspaceImporter(path, false);
            loader.Start(context);
            ui.Drain();
            for (int i = 0; i < 1000 && loader.CanStart(context); i++)
                ui.Drain();
            loader.Complete(context);
            ui.Drain();

            Assert.Equal("", loader.Error);
            Assert.Equal(new[] { "Front", "Back" }, context.Workspace.WEBanks.Banks.Select(b => b.Name).ToArray());
        }
        finally
        {
            app.SynchronizationContext = previous;
            File.Delete(path);
        }
    }
}
