using System.Collections.Generic;
using LSS.Commands.Controls;
using LSS.Data.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// Demo job: an active demo plays scenes at random through the control loop's demo process, and
// any manual command handed to the program ends it.
[Collection("ApplicationHost")]
public class ControlsDemoTests
{
    [Fact]
    public void TheDemoStartsARandomSceneAndAManualCommandEndsIt()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        var bank = new SceneBank("Random");
        context.WEBanks.Banks.Clear();
        context.WEBanks.Banks.Add(bank);
        bank.AddScene(new LedStripScene { Name = "A" });
        bank.AddScene(new LedStripScene { Name = "B" });
        var demos = context.WEControls.DemoControl;
        var demo = new DemoSequence("Demo") { DurationMin = 1000, DurationMax = 1000 };
        demo.Banks.Selection = DemoBanksSelection.ALL_BANKS;
        demos.AddDemo(demo);
        try
        {
            StartAsActivateDemoDoes(demo);

            var commands = new List<IEditCommand>();
            new DemoItemCollector().ApplyDelta(ref commands, 0);
            var started = Assert.IsType<SceneControl>(Assert.Single(commands));
            Assert.InRange(started.SceneIndex, 0, 1);

            host.ExecuteCommand(new SelectBank(0), ActionKind.None, false, true);
            Assert.False(demo.IsActive);
            Assert.False(demo.IsPlaying);
        }
        finally
        {
            demos.Demos.Remove(demo);
            context.WEBanks.Banks.Remove(bank);
        }
    }

    // The demo started as ActivateDemo starts it: active, its playback cleared, playing.
    internal static void StartAsActivateDemoDoes(DemoSequence demo)
    {
        demo.IsActive = true;
        demo.ClearPlayback();
        demo.IsPlaying = true;
    }
}
