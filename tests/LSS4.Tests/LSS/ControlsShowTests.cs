using System;
using System.Linq;
using System.Threading;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.MainWindow;
using Xunit;

namespace LSS4.Tests.LSS;

// Shows job: a show added in the main window gets its timeline view; two scenes put on its
// timeline and its play button start it on the clock, and the play position runs on.
[Collection("ApplicationHost")]
public class ControlsShowTests
{
    [AvaloniaFact]
    public void AShowWithTwoScenesPlaysOnTheClock()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        // Scenes earlier tests left in the banks go, so the loop plays this show only.
        context.WEBanks.Banks.Clear();
        // Windows earlier tests left open go, so this main window is the first opened one, which
        // the render loop's preview takes for the main window.
        ((System.Collections.IList)typeof(MainViewModel).GetField("openedWindows",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(context)!).Clear();
        VideoHeadless.AddTimelineConverters();
        var main = VideoHeadless.ShowMainWindow(host);
        try
        {
            main.WindowContext.ExecuteCommand(new InsertBankCommand(new SceneBank("Show scenes")), true);
            int bank = context.WEBanks.Banks.ToList().FindIndex(b => b.Name == "Show scenes");
            for (int i = 0; i < 2; i++)
                main.WindowContext.ExecuteCommand(new InsertSceneAction(new SceneAddress(i, bank), new VideoScene()), true);

            main.AddShowCommand.Execute(null);
            Dispatcher.UIThread.RunJobs();
            var timeline = context.WEShows.Shows.Last().Timeline;
            Assert.True(Timeline.TryGetSelection(out ShowSelection selection, timeline));
            for (int i = 0; i < 2; i++)
                main.WindowContext.ExecuteCommand(new InsertEffectsAction(selection, new SceneEffect(context.WEBanks.Banks[bank].Scenes[i]), 0, i * 6000, 5000, true), true);
            Assert.Equal(2, timeline.GetClips().Count);

            var view = context.GetMainWindowTimeline(timeline);
            view.FindControl<Button>("playButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var renderer = host.RenderingMachine.Context.GetPlayer();
            var until = DateTime.Now.AddSeconds(10);
            while (renderer.GetSeekPosition() < 200 && DateTime.Now < until)
            {
                Dispatcher.UIThread.RunJobs();
                Thread.Sleep(20);
            }
            Assert.InRange(renderer.GetSeekPosition(), 200, 11000);
        }
        finally
        {
            // The show goes before the render loop stops, so no timeline view asks the stopped loop.
            int show = context.WEShows.Count - 1;
            main.WindowContext.ExecuteCommand(new MultiCommand2(SceneCommandFactory.CreateStopPlaybackCommands(),
                new SelectShowAction(-1), new RemoveShowCommand(show), true, ""), true);
            Dispatcher.UIThread.RunJobs();
            host.RenderingMachine.Stop();
            Dispatcher.UIThread.RunJobs();
        }
    }
}
