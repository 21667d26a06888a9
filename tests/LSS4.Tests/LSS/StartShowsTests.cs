using System.Threading;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 7 of the start: through the opened main window's show commands (the Show menu and the Home
// ribbon), a show is added and selected, played and stopped by the render loop, and removed.
[Collection("ApplicationHost")]
public class StartShowsTests
{
    [AvaloniaFact]
    public void AShowIsAddedPlayedStoppedAndRemoved()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        VideoHeadless.AddTimelineConverters();
        var window = VideoHeadless.ShowMainWindow(host);
        int before = context.WEShows.Shows.Count;

        window.AddShowCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(before + 1, context.WEShows.Shows.Count);
        var player = context.GetTimelinePlayer(context.SelectedShow.Timeline);

        window.PlayPauseShowCommand.Execute(null);
        for (int i = 0; i < 200 && !player.IsPlaying; i++) { Thread.Sleep(10); Dispatcher.UIThread.RunJobs(); }
        Assert.True(player.IsPlaying);
        window.StopShowCommand.Execute(null);
        for (int i = 0; i < 200 && player.IsPlaying; i++) { Thread.Sleep(10); Dispatcher.UIThread.RunJobs(); }
        Assert.False(player.IsPlaying);

        window.RemoveShowCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(before, context.WEShows.Shows.Count);
        host.RenderingMachine.Stop();
    }
}
