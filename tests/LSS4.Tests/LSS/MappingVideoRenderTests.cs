using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using LSS.GUI.Others;
using Xunit;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
public class MappingVideoRenderTests
{
    // Job 9: the render window's Render hands its task to the task machine, which renders the
    // scene frame by frame into numbered PNGs when the path ends in .png.
    [AvaloniaFact]
    public void RenderWritesTheSceneAsNumberedPngFrames()
    {
        var host = TestHost.Started();
        if ((host.RenderingMachine.Thread.ThreadState & ThreadState.Unstarted) != 0)
            host.RenderingMachine.Start();
        if ((host.TaskMachine.Thread.ThreadState & ThreadState.Unstarted) != 0)
            host.TaskMachine.Start();
        SpinWait.SpinUntil(() => host.RenderingMachine.Context != null, 5000);
        // The render disables the main window's commands while it runs, as in the program.
        if (host.Context.MainWindow == null)
        {
            var main = new global::LSS.GUI.MainWindow.MainWindow();
            host.Context.MainWindow = main;
            main.DataContext = host.Context;
            main.Show();
        }
        string dir = Path.Combine(Path.GetTempPath(), "lss-render-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            var model = host.Context.RenderingSceneSettings!;
            model.Scene = new LedStripScene();
            model.Fps = 10;
            model.WidthHeight = 16;
            model.VideoPath = Path.Combine(dir, "frame.png");
            var window = new VideoRenderWindow(model);

            typeof(VideoRenderWindow).GetMethod("startRenderButton_OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(window, new object?[] { null, null });
            var deadline = DateTime.Now.AddSeconds(20);
            while (!model.Task!.IsFinished && DateTime.Now < deadline)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(10);
            }

            Assert.True(model.Task.IsFinished);
            Assert.True(File.Exists(Path.Combine(dir, "frame001.png")));
            Assert.True(File.Exists(Path.Combine(dir, "frame002.png")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
