using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Avalonia;
using FenbeRa.Bezier;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using Xunit;

namespace LSS4.Tests.LSS;

public class VideoSceneRenderTests
{
    // Job 1: a video scene with a colour effect element renders onto the LED positions of a strip
    // that lies under the element: the element's render job colours the strip's LEDs.
    [Fact]
    public void AColourEffectElementColoursTheLedsUnderIt()
    {
        ApplicationHost.GetInstance().StartSubsystems();
        var strip = new LedStrip { Id = 1 };
        var segment = new Segment { NumOfLEDs = 10 };
        segment.Points.Add(new BezierPt(new PointF(0.1f, 0.5f)));
        segment.Points.Add(new BezierPt(new PointF(0.9f, 0.5f)));
        strip.Curves.Add(segment);
        strip.Rebuild();
        var strips = new LedStripCollection();
        strips.LEDStrips.Add(strip);

        var scene = new VideoScene();
        scene.Elements.Add(new SceneElement(new IGColorEffect2D(), scene));
        var state = new RenderState2 { Source = strips, Brightness = 255, Mode = RenderState2.PreviewQuality.Full, Duration = 1000 };
        var tasks = new List<ExtensionBase>();
        scene.PrepareForRender(ref tasks, state);

        var set = new LedStripSet(strips);
        var samples = new List<BlendSample>();
        foreach (var task in tasks)
            task.Process(ref set, ref samples);
        Assert.NotEmpty(tasks);
        var cell = set.FindStrip(1);
        Assert.NotNull(cell);
        var colors = cell.SampleStripToArray(0, 10);
        Assert.Contains(colors, c => c.R + c.G + c.B > 0);
    }
}
