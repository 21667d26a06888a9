using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;
using MainWindow = LSS.GUI.MainWindow.MainWindow;

namespace LSS4.Tests.LSS;

// Runs a long task as the task runner does (start, steps while it asks for more, then complete),
// with what it posts to the UI thread run between its steps as the UI thread would.
internal sealed class TaskRun : SynchronizationContext, IDisposable
{
    private readonly Queue<(SendOrPostCallback, object)> posts = new();
    private readonly SynchronizationContext previous;
    public readonly MainViewModel Context;

    public TaskRun()
    {
        var app = ApplicationHost.GetInstance();
        app.StartSubsystems();
        app.InitTextureServer();
        Context = app.Context;
        // The start's StartupTask gives the render state its preview size before the loop runs.
        var rc = app.RenderingMachine.DefaultRC.Clone();
        rc.FirstPixel = rc.LastPixel = MainViewModel.DefaultPreviewSize;
        app.RenderingMachine.DefaultRC = rc;
        previous = app.SynchronizationContext;
        app.SynchronizationContext = this;
    }

    public override void Post(SendOrPostCallback d, object state) { lock (posts) posts.Enqueue((d, state)); }

    public void Drain()
    {
        while (true)
        {
            (SendOrPostCallback d, object s) post;
            lock (posts) { if (posts.Count == 0) return; post = posts.Dequeue(); }
            post.d(post.s);
        }
    }

    public void Run(TaskStateBase task)
    {
        task.Start(Context);
        Drain();
        for (int i = 0; i < 1000 && task.CanStart(Context); i++)
            Drain();
        task.Complete(Context);
        Drain();
        Assert.Equal("", task.Error);
    }

    // The importers hand their result to the open window's undo history, as in the program.
    public MainWindow OpenMainWindow()
    {
        var host = ApplicationHost.GetInstance();
        VideoHeadless.AddTimelineConverters();
        TestHost.StartRenderLoop(host);
        var window = new MainWindow();
        Context.MainWindow = window;
        window.DataContext = Context;
        window.Show();
        Dispatcher.UIThread.RunJobs();
        ApplicationHost.GetInstance().SynchronizationContext = this;
        return window;
    }

    // What the task still posted (its progress stop, which ends the workspace-loading state) runs
    // before the UI context is handed back.
    public void Dispose()
    {
        Drain();
        ApplicationHost.GetInstance().SynchronizationContext = previous;
    }

    public static string TempPath(string extension) => Path.Combine(Path.GetTempPath(), "lsz-" + Guid.NewGuid().ToString("N") + extension);
}

[Collection("ApplicationHost")]
public class LooseSZFileTaskTests
{
    // Job 3: a show exported (.ls4esh, with the scenes its timeline plays) and imported into a
    // cleared workspace comes back with its event at its time, playing the imported scene.
    [AvaloniaFact]
    public void AnExportedShowIsImportedWithItsSceneEvent()
    {
        using var run = new TaskRun();
        var context = run.Context;
        run.OpenMainWindow();
        string file = TaskRun.TempPath(".ls4esh");
        try
        {
            context.Workspace.ClearWorkspace();
            var scene = new LedStripScene { Name = "Intro" };
            var bank = new SceneBank("Front");
            bank.AddScene(scene);
            context.WEBanks.AddBank(bank);
            var show = new ScenePreview("Gala");
            show.Timeline.AddClip(new SceneEffect(scene), 0, 2000, 3000);
            context.WEShows.Add(show);
            run.Run(new ShowExporter(file, show, false));

            context.Workspace.ClearWorkspace();
            run.Run(new ShowImporter(file, false));

            ScenePreview imported = context.WEShows.GetShow(context.WEShows.Count - 1);
            TimelineEvent loaded = imported.Timeline.GetEvents().Single();
            Assert.Equal(2000, loaded.Time);
            Assert.Equal("Intro", loaded.Effect.Scene.Name);
        }
        finally
        {
            ApplicationHost.GetInstance().RenderingMachine.Stop();
            File.Delete(file);
        }
    }

    // Job 2: a workspace exported as a bundle (.lss4bundle: the .ls4 with its media, zipped) and
    // opened again (WorkspacePackageImporter unpacks it beside itself and loads the .ls4) holds
    // the same banks and shows.
    [AvaloniaFact]
    public void AnExportedBundleOpensWithTheSameBanksAndShows()
    {
        using var run = new TaskRun();
        var context = run.Context;
        run.OpenMainWindow();
        string file = TaskRun.TempPath(".lss4bundle");
        try
        {
            context.Workspace.ClearWorkspace();
            context.WEBanks.AddBank(new SceneBank("Front"));
            context.WEShows.Add(new ScenePreview("Gala"));
            run.Run(new WorkspaceExporter(file));

            context.Workspace.ClearWorkspace();
            context.WEBanks.AddBank(new SceneBank("New")); // as a new workspace has
            run.Run(new WorkspacePackageImporter(file));

            Assert.Equal(new[] { "Front" }, context.WEBanks.Banks.Select(b => b.Name).ToArray());
            Assert.Equal("Gala", context.WEShows.GetShow(0).Name);
        }
        finally
        {
            ApplicationHost.GetInstance().RenderingMachine.Stop();
            File.Delete(file);
            string unpacked = Path.ChangeExtension(file, null);
            if (Directory.Exists(unpacked)) Directory.Delete(unpacked, true);
        }
    }

    // Job 6: the task runner ends a cancelled (terminated) export on its next frame: the task is
    // concluded and closed, no bundle is written and its staging folder is removed.
    [AvaloniaFact]
    public void TheTaskRunnerEndsACancelledExportWithoutItsBundle()
    {
        using var run = new TaskRun();
        TaskRunner runner = ApplicationHost.GetInstance().TaskMachine;
        string file = TaskRun.TempPath(".lss4bundle");
        string name = Path.GetFileNameWithoutExtension(file);
        var exporter = new WorkspaceExporter(file);
        runner.Add(exporter);
        Assert.NotEmpty(Directory.GetDirectories(Path.GetTempPath(), name + "-*"));

        exporter.Terminate();
        runner.Start();
        for (int i = 0; i < 500 && !runner.ClosedTasks.Contains(exporter); i++)
        {
            run.Drain();
            Thread.Sleep(10);
        }
        runner.Stop();

        Assert.Contains(exporter, runner.ClosedTasks);
        Assert.False(exporter.IsRunning);
        Assert.False(File.Exists(file));
        Assert.Empty(Directory.GetDirectories(Path.GetTempPath(), name + "-*"));
    }

    // Job 2: a legacy workspace (.ls2: the workspace under an LSS2 root) is imported with its
    // banks, and the render preview is left at its default size, which the strip renderer draws.
    [AvaloniaFact]
    public void ALegacyWorkspaceIsImportedWithItsBanks()
    {
        using var run = new TaskRun();
        var context = run.Context;
        run.OpenMainWindow();
        string saved = TaskRun.TempPath(".ls4");
        string legacy = Path.ChangeExtension(saved, ".ls2");
        try
        {
            context.Workspace.ClearWorkspace();
            context.WEBanks.AddBank(new SceneBank("Front"));
            new SaveWorkspaceAction(saved, true).Execute(context);
            File.WriteAllText(legacy, File.ReadAllText(saved).Replace("<LSS4>", "<LSS2>").Replace("</LSS4>", "</LSS2>"));
            context.Workspace.ClearWorkspace();
            context.WEBanks.AddBank(new SceneBank("New")); // as a new workspace has

            run.Run(new ImportWorkspaceTask(legacy));

            Assert.Equal(new[] { "Front" }, context.WEBanks.Banks.Select(b => b.Name).ToArray());
            Assert.Equal(MainViewModel.DefaultPreviewSize, ApplicationHost.GetInstance().RenderingMachine.DefaultRC.FirstPixel);
        }
        finally
        {
            ApplicationHost.GetInstance().RenderingMachine.Stop();
            File.Delete(saved);
            File.Delete(legacy);
        }
    }
}
