using System.Collections.Generic;
using Avalonia;
using LSS.Data.Scenes.MultiScenes;
using LSS.Data.Scenes.VideoScenes;
using Xunit;
using static LSS4.Tests.LSS.TestStrips;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
public class VideoSceneRenderTests
{
    // Job 1: a video scene with a colour effect element renders onto the LED positions of a strip
    // that lies under the element: the element's render job colours the strip's LEDs.
    [Fact]
    public void AColourEffectElementColoursTheLedsUnderIt()
    {
        var strips = Strips(0.5f);
        var set = Render(ColourEffectScene(new Rect(0, 0, 1, 1)), strips);
        Assert.True(Lit(set, 1));
    }

    // Job 4: a multi scene renders its layers together: each layer's video scene colours the
    // strip under its own element, the top strip by one layer and the bottom strip by the other.
    [Fact]
    public void AMultiSceneRendersEachOfItsLayers()
    {
        var strips = Strips(0.25f, 0.75f);
        var multi = new MultiScene();
        multi.AddLayer(new SceneLayer(ColourEffectScene(new Rect(0, 0, 1, 0.5))));
        multi.AddLayer(new SceneLayer(ColourEffectScene(new Rect(0, 0.5, 1, 0.5))));
        Assert.Equal(2, multi.Layers.Count);

        var set = Render(multi, strips);
        Assert.True(Lit(set, 1));
        Assert.True(Lit(set, 2));
    }

    private static LedStripSet Render(SceneItem scene, LedStripCollection strips)
    {
        var state = new RenderState2 { Source = strips, Brightness = 255, Mode = RenderState2.PreviewQuality.Full, Duration = 1000 };
        var tasks = new List<ExtensionBase>();
        scene.PrepareForRender(ref tasks, state);
        var set = new LedStripSet(strips);
        var samples = new List<BlendSample>();
        foreach (var task in tasks)
            task.Process(ref set, ref samples);
        return set;
    }

    private static bool Lit(LedStripSet set, int id) =>
        System.Array.Exists(set.FindStrip(id).SampleStripToArray(0, 10), c => c.R + c.G + c.B > 0);
}
