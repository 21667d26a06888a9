using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.MainWindow;
using Xunit;
using static LSS4.Tests.LSS.TestStrips;

namespace LSS4.Tests.LSS;

// Render job: while the render loop runs, the scene selected in a bank is rendered each tick and
// handed to the main window's preview, whose frame then holds the scene's colours on the
// workspace's strip.
[Collection("ApplicationHost")]
public class LooseMRPreviewTests
{
    [AvaloniaFact]
    public async Task TheSelectedSceneReachesThePreview()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        InitializeElementsIfMissing(context);
        context.WEStrips.LEDStrips.Add(TenLedsAcross(new LedStrip { Id = 1, MaxBrightness = 100 }, 0.5f));
        var scene = ColourEffectScene(new Avalonia.Rect(0, 0, 1, 1));
        var bank = new SceneBank();
        bank.AddScene(scene);
        context.WEBanks.AddBank(bank);

        host.RenderingMachine.Start();
        try
        {
            while (host.RenderingMachine.Context == null)
                await Task.Delay(10);
            var preview = new PreviewUC();
            new SelectSceneAction3(0, context.WEBanks.Banks.IndexOf(bank), true).Execute(context);

            var frameField = typeof(PreviewUC).GetField("frame", BindingFlags.NonPublic | BindingFlags.Instance)!;
            bool lit = false;
            for (int i = 0; i < 200 && !lit; i++)
            {
                await Task.Delay(10);
                var frame = frameField.GetValue(preview) as LedStripSet;
                lit = frame?.FindStrip(1) != null
                    && System.Array.Exists(frame.FindStrip(1).SampleStripToArray(0, 10), c => c.R + c.G + c.B > 0);
            }
            Assert.True(lit);
        }
        finally
        {
            host.RenderingMachine.Stop();
        }
    }
}
