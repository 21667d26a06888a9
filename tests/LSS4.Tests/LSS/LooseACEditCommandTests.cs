using Avalonia.Headless.XUnit;
using Xunit;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
public class LooseACEditCommandTests
{
    // Job 6: a scene added to the selected bank as the main window's Add strip scene does (insert
    // and select in one command) is undone (the scene leaves, nothing is selected) and redone
    // (it is back and selected) through the window's history.
    [AvaloniaFact]
    public void AnAddedSceneIsUndoneAndRedoneWithItsSelection()
    {
        using var run = new TaskRun();
        var context = run.Context;
        var window = run.OpenMainWindow();
        try
        {
            context.Workspace.ClearWorkspace();
            var bank = new SceneBank("Front");
            context.WEBanks.AddBank(bank);
            context.SelBankIndex = 0;
            var scene = new LedStripScene { Name = "Intro" };

            window.WindowContext.ExecuteCommand(new MultiCommand2(
                SceneCommandFactory.CreateStopPlaybackCommands(),
                new InsertSceneAction(new SceneAddress(0, 0), scene),
                new SelectSceneAction3(0, 0, false, true, false),
                true, ""), true);
            Assert.Equal("Intro", Assert.Single(bank.Scenes).Name);
            Assert.Equal(0, context.SelSceneIndex);

            window.WindowContext.Undo();
            Assert.Empty(bank.Scenes);
            Assert.Equal(-1, context.SelSceneIndex);

            window.WindowContext.Redo();
            Assert.Equal("Intro", Assert.Single(bank.Scenes).Name);
            Assert.Same(bank.Scenes[0], context.LastSelectedScene);
            Assert.Equal(0, context.SelSceneIndex);
        }
        finally
        {
            ApplicationHost.GetInstance().RenderingMachine.Stop();
        }
    }
}
