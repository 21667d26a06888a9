using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LSS.Commands.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// Startup commands job: the enabled entries of a workspace's startup list run once the loader the
// main window schedules (WorkspaceImporter over WorkspaceLoader) has loaded it; a disabled one
// does not.
[Collection("ApplicationHost")]
public class ControlsStartupTests
{
    // Holds what the loader posts to the UI thread, run between its steps as the UI thread would.
    private sealed class QueuedContext : SynchronizationContext
    {
        public readonly Queue<(SendOrPostCallback, object)> Posts = new();
        public override void Post(SendOrPostCallback d, object state) => Posts.Enqueue((d, state));
        public void Drain() { while (Posts.Count > 0) { var (d, s) = Posts.Dequeue(); d(s); } }
    }

    [Fact]
    public void TheEnabledStartupEntriesRunAfterTheWorkspaceLoads()
    {
        var app = ApplicationHost.GetInstance();
        app.StartSubsystems();
        app.InitTextureServer();
        MainViewModel context = app.Context;
        context.Paths.RecentWorkspaceFiles ??= new Avalonia.Collections.AvaloniaList<string>(); // as StartupTask sets it
        var ui = new QueuedContext();
        SynchronizationContext previous = app.SynchronizationContext;
        app.SynchronizationContext = ui;
        string stem = Path.Combine(Path.GetTempPath(), "lss-startup-" + Guid.NewGuid().ToString("N"));
        try
        {
            context.Workspace.ClearWorkspace();
            var startup = context.Workspace.WEStartupCommands;
            startup.AddStartupCommand(new CommandEntry(true, new ExecuteProgram("touch", stem + ".on")));
            startup.AddStartupCommand(new CommandEntry(false, new ExecuteProgram("touch", stem + ".off")));
            new SaveWorkspaceAction(stem + ".ls4", true).Execute(context);
            context.Workspace.ClearWorkspace();

            var loader = new WorkspaceImporter(stem + ".ls4", false);
            loader.Start(context);
            ui.Drain();
            for (int i = 0; i < 1000 && loader.CanStart(context); i++)
                ui.Drain();
            loader.Complete(context);
            ui.Drain();

            Assert.Equal(2, startup.Commands.Count);
            for (int i = 0; i < 100 && !File.Exists(stem + ".on"); i++)
                Thread.Sleep(50);
            Assert.True(File.Exists(stem + ".on"));
            Assert.False(File.Exists(stem + ".off"));
        }
        finally
        {
            app.SynchronizationContext = previous;
            context.Workspace.ClearWorkspace();
            foreach (string end in new[] { ".ls4", ".on", ".off" })
                File.Delete(stem + end);
        }
    }
}
