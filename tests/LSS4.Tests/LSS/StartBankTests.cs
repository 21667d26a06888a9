using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;
using MainWindow = LSS.GUI.MainWindow.MainWindow;

namespace LSS4.Tests.LSS;

// Job 6 of the start: with the main window open as App.CompleteApplicationStart opens it, a bank
// is added and renamed through the window's WindowContext (as its bank buttons do), then undo and
// redo walk that history back and forth; removing it takes it out again.
[Collection("ApplicationHost")]
public class StartBankTests
{
    [AvaloniaFact]
    public void BankAddRenameRemoveGoThroughTheMainWindowsUndoHistory()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        host.RenderingMachine.Start();
        while (host.RenderingMachine.Context == null) { }
        // The UI thread's context, which the window hands to UiDispatcher as the program's does.
        System.Threading.SynchronizationContext.SetSynchronizationContext(new AvaloniaSynchronizationContext());
        var window = new MainWindow();
        context.MainWindow = window;
        window.DataContext = context;
        window.Show();
        Dispatcher.UIThread.RunJobs();
        int before = context.WEBanks.Banks.Count;

        window.WindowContext.ExecuteCommand(new InsertBankCommand(new SceneBank("Added")), true);
        window.WindowContext.ExecuteCommand(new RenameBankAction(before, "Renamed"), true);
        Assert.Equal("Renamed", context.WEBanks.Banks[before].Name);

        window.WindowContext.Undo();
        Assert.Equal("Added", context.WEBanks.Banks[before].Name);
        window.WindowContext.Undo();
        Assert.Equal(before, context.WEBanks.Banks.Count);
        window.WindowContext.Redo();
        window.WindowContext.Redo();
        Assert.Equal("Renamed", context.WEBanks.Banks[before].Name);

        window.WindowContext.ExecuteCommand(new RemoveBankAction(before), true);
        Assert.Equal(before, context.WEBanks.Banks.Count);
        Dispatcher.UIThread.RunJobs();
        host.RenderingMachine.Stop();
    }
}
