using System.Collections.Generic;
using LSS.Commands.Controls;
using LSS.Data.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 7 of the loose D-L files: the control loop's demo process (DemoItemCollector) advances the
// active demo each frame; a sequential demo over all banks starts each scene in turn, each for its
// fixed duration, and starts the round again once every scene has played.
[Collection("ApplicationHost")]
public class LooseDLDemoTests
{
    [Fact]
    public void SequentialDemoStartsEachSceneForItsDurationAndRepeats()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        var bank = new SceneBank("Tour");
        context.WEBanks.Banks.Clear();
        context.WEBanks.Banks.Add(bank);
        for (int i = 0; i < 3; i++)
            bank.AddScene(new LedStripScene { Name = "Scene " + i });
        var demo = new DemoSequence("Demo") { SelectionMode = DemoSelectionMode.SEQUENTIAL, DurationMin = 2000, DurationMax = 2000 };
        demo.Banks.Selection = DemoBanksSelection.ALL_BANKS;
        context.WEControls.DemoControl.AddDemo(demo);
        ControlsDemoTests.StartAsActivateDemoDoes(demo);

        var collector = new DemoItemCollector();
        var started = new List<int>();
        foreach (long time in new long[] { 0, 10, 1990, 2000, 4000, 5000, 6000 })
        {
            var commands = new List<IEditCommand>();
            collector.ApplyDelta(ref commands, time);
            foreach (var command in commands)
                started.Add(Assert.IsType<SceneControl>(command).SceneIndex);
        }

        Assert.Equal(new[] { 0, 1, 2, 0 }, started);
        context.WEControls.DemoControl.Demos.Remove(demo);
    }
}
