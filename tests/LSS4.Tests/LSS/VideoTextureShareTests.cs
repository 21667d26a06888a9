using System.Collections.Generic;
using Avalonia;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using Xunit;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
public class VideoTextureShareTests
{
    // Job 3: a video scene with a texture-share element whose server is not there (none runs on
    // this machine) renders: the scene hands the element's presenter on, and the presenter leaves
    // the strips as they are when the library reports no receiver.
    [Fact]
    public void ATextureShareElementRendersWithNoServer()
    {
        ApplicationHost.GetInstance().StartSubsystems();
        ApplicationHost.GetInstance().InitTextureServer();
        var scene = new VideoScene();
        var share = new IGTextureShare { Size = new PixelSize(64, 64), ServerKey = "no such server" };
        scene.Elements.Add(new SceneElement(share, scene));

        var strips = new LedStripCollection();
        var state = new RenderState2 { Source = strips, Brightness = 255, Mode = RenderState2.PreviewQuality.Full };
        var tasks = new List<ExtensionBase>();
        scene.PrepareForRender(ref tasks, state);

        var presenter = Assert.IsType<TextureSharePresenter>(Assert.Single(tasks));
        var set = new LedStripSet(strips);
        var samples = new List<BlendSample>();
        presenter.Process(ref set, ref samples);
        Assert.Empty(samples);
    }
}
