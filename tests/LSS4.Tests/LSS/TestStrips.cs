using System.Drawing;
using Avalonia;
using FenbeRa.Bezier;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;

namespace LSS4.Tests.LSS;

// The tests' strips and scene: the workspace's elements with its strip collection, straight strips
// of ten LEDs across the scene, and a video scene whose colour effect colours the LEDs under it.
internal static class TestStrips
{
    // The workspace's elements (its strip collection among them) as a new workspace has them, where
    // the started subsystems left the workspace without them.
    internal static void InitializeElementsIfMissing(MainViewModel context)
    {
        if (context.Workspace.FindElement(typeof(LedStripCollection)) == null)
            context.Workspace.InitializeElements();
    }

    // One horizontal strip of ten LEDs across the scene at each given height, ids from 1, once the
    // subsystems are started.
    internal static LedStripCollection Strips(params float[] heights)
    {
        ApplicationHost.GetInstance().StartSubsystems();
        var strips = new LedStripCollection();
        for (int i = 0; i < heights.Length; i++)
            strips.LEDStrips.Add(TenLedsAcross(new LedStrip { Id = i + 1 }, heights[i]));
        return strips;
    }

    // The strip laid straight across the scene at the height: one segment of ten LEDs from
    // (0.1, height) to (0.9, height), rebuilt so that its LED positions stand.
    internal static LedStrip TenLedsAcross(LedStrip strip, float height)
    {
        var segment = new Segment { NumOfLEDs = 10 };
        segment.Points.Add(new BezierPt(new PointF(0.1f, height)));
        segment.Points.Add(new BezierPt(new PointF(0.9f, height)));
        strip.Curves.Add(segment);
        strip.Rebuild();
        return strip;
    }

    // A video scene with one colour effect element over the rect.
    internal static VideoScene ColourEffectScene(Rect rect)
    {
        var scene = new VideoScene();
        scene.Elements.Add(new SceneElement(new IGColorEffect2D(), scene) { Rect = rect });
        return scene;
    }
}
