using System.IO;
using System.Linq;
using Avalonia.Headless.XUnit;
using Xunit;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
public class LooseACBankFileTests
{
    // Job 1: a bank exported to a .ls4eb file (BankExporter) and imported into a cleared workspace
    // (BankImporter, through the main window's history) comes back as a bank with its scenes.
    [AvaloniaFact]
    public void AnExportedBankIsImportedWithItsScenes()
    {
        using var run = new TaskRun();
        var context = run.Context;
        run.OpenMainWindow();
        string file = TaskRun.TempPath(".ls4eb");
        try
        {
            context.Workspace.ClearWorkspace();
            var bank = new SceneBank("Front");
            bank.AddScene(new LedStripScene { Name = "Intro" });
            bank.AddScene(new LedStripScene { Name = "Outro" });
            context.WEBanks.AddBank(bank);
            run.Run(new BankExporter(file, bank, false));

            context.Workspace.ClearWorkspace();
            run.Run(new BankImporter(file, false));

            SceneBank imported = context.WEBanks.Banks.Last();
            Assert.Equal(new[] { "Intro", "Outro" }, imported.Scenes.Select(s => s.Name).ToArray());
        }
        finally
        {
            ApplicationHost.GetInstance().RenderingMachine.Stop();
            File.Delete(file);
        }
    }
}
