using System;
using System.IO;
using Avalonia.Headless.XUnit;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 3 of the loose D-L files: the main window's Export scene and Import scene menu items queue
// these tasks on the host's task runner; the imported scene goes after the last scene of the
// selected bank, named after its file, and is selected.
[Collection("ApplicationHost")]
public class LooseDLImportSceneTests
{
    [AvaloniaFact]
    public void ExportedSceneIsImportedIntoTheSelectedBankAndSelected()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        host.TaskMachine.Start();
        var window = VideoHeadless.ShowMainWindow(host);
        string dir = Path.Combine(Path.GetTempPath(), "scene-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string file = Path.Combine(dir, "Intro.ls4es");
        try
        {
            var bank = context.SelectedBank;
            window.WindowContext.ExecuteCommand(new InsertSceneAction(new SceneAddress(bank.Scenes.Count, context.SelBankIndex), new LedStripScene { Name = "Sunrise" }), true);
            int count = bank.Scenes.Count;

            host.TaskMachine.AddActionToQueue(new SceneExporter(file, bank.Scenes[count - 1], false));
            VideoHeadless.RunUntil(() => File.Exists(file) && !Directory.Exists(Path.Combine(dir, "Intro")));
            host.TaskMachine.AddActionToQueue(new ImportSceneOperation(file, false));
            VideoHeadless.RunUntil(() => bank.Scenes.Count == count + 1 && context.SelSceneIndex == count);

            Assert.Equal("Intro", bank.Scenes[count].Name);
            Assert.IsType<LedStripScene>(bank.Scenes[count]);
            Assert.Same(bank.Scenes[count], context.LastSelectedScene);
        }
        finally
        {
            host.RenderingMachine.Stop();
            host.TaskMachine.Stop();
            Directory.Delete(dir, true);
        }
    }
}
