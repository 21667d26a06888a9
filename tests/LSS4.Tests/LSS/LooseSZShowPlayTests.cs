using Xunit;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
public class LooseSZShowPlayTests
{
    // Job 4: a show's timeline, once activated (what a click on it runs), hands its player to the
    // main view model, and Play show plays it; Stop show stops it.
    [Fact]
    public void AnActivatedShowPlaysAndStops()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        TestHost.StartRenderLoop(host);
        try
        {
            var context = host.Context;
            context.Workspace.ClearWorkspace();
            var bank = new SceneBank("Front");
            bank.AddScene(new LedStripScene { Name = "Intro" });
            context.WEBanks.AddBank(bank);
            context.SelBankIndex = 0;
            var show = new ScenePreview("Gala");
            show.Timeline.AddClip(new SceneEffect(bank.Scenes[0]), 0, 1000, 3000);
            new InsertShowAction(show).Execute(context);
            context.SelShowIndex = context.WEShows.Count - 1;
            show = context.SelectedShow;

            new ActivateTimelineAction(show.Timeline).Execute(context);
            Assert.Same(context.GetTimelinePlayer(show.Timeline), context.Player);

            new PlayShowAction(0, false).Execute(context);
            Assert.True(context.Player.IsPlaying);
            new StopShowAction().Execute(context);
            Assert.False(context.Player.IsPlaying);
        }
        finally
        {
            host.RenderingMachine.Stop();
        }
    }
}
