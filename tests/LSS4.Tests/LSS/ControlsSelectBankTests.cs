using LSS.Commands.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// Select-bank command (what a control row, a key or the banks dock hands on): run as a window's
// command list runs it, it selects its bank, and its undo selects the bank selected before.
[Collection("ApplicationHost")]
public class ControlsSelectBankTests
{
    [Fact]
    public void SelectBankSelectsItsBankAndItsUndoThePreviousOne()
    {
        var context = new MainViewModel(ApplicationHost.GetInstance());
        context.Workspace.InitializeElements();
        context.WEBanks.AddBank(new SceneBank());
        context.WEBanks.AddBank(new SceneBank());
        int last = context.WEBanks.Banks.Count - 1;
        context.SelBankIndex = last - 1;

        var command = new SelectBank(last);
        Assert.True(command.IsCreateAction(context));
        command.RememberOrigValue(context);
        command.Execute(context);
        Assert.Same(context.WEBanks.Banks[last], context.SelectedBank);

        command.InvExecute(context);
        Assert.Equal(last - 1, context.SelBankIndex);
    }
}
