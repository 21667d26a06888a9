using Avalonia;
using LSS.Data.Scenes.VideoScenes;
using Xunit;
using static LSS4.Tests.LSS.TestStrips;

namespace LSS4.Tests.LSS;

// Job 8 of the loose D-L files: the player (LayerTransitionRenderer) fades a newly queued scene in
// over the live fade duration: halfway the strip is lit, dimmer than once the fade is over, when
// the scene it faded from is dropped from its queue.
[Collection("ApplicationHost")]
public class LooseDLLayerTransitionTests
{
    [Fact]
    public void QueuedSceneFadesInOverTheFadeDuration()
    {
        var host = ApplicationHost.GetInstance();
        // Strips starts the subsystems before it lays the strip.
        var strips = Strips(0.5f);
        var scene = ColourEffectScene(new Rect(0, 0, 1, 1));
        host.Context.LiveSettings.FadeDuration = 1000;
        var player = new LayerTransitionRenderer();

        Render(player, strips, 0);
        player.QueueItem(scene, false);
        player.QueueItem(scene, false);
        Assert.Equal(2, player.GetItemQueue().Count);
        int halfway = Render(player, strips, 500);
        int faded = Render(player, strips, 1500);

        Assert.InRange(halfway, 1, faded - 1);
        Assert.Same(scene, Assert.Single(player.GetItemQueue()).GetScene());
    }

    // The strip's summed colour in the frame the player renders at the time, as the export job
    // renders a frame.
    private static int Render(LayerTransitionRenderer player, LedStripCollection strips, long time)
    {
        var frame = new LedStripSet();
        var clip = new RenderState2 { startTimeMs = time, inPointMs = time, layerOrder = 255, mask = strips, loopEndMs = 10000 };
        clip.sourceMedia = new SessionState();
        clip.sourceMedia.Handle(ApplicationHost.GetInstance().Context);
        player.Render(ref frame, clip);
        int sum = 0;
        foreach (var c in frame.FindStrip(1)?.SampleStripToArray(0, 10) ?? new global::FenbeRa.Performance.ColorRGBW[0])
            sum += c.R + c.G + c.B;
        return sum;
    }
}
