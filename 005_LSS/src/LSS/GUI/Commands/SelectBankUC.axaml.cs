/*
 * An Avalonia user control whose bank box handler sends the chosen bank through the application
 * controller as slot 0 of the command's request, under the write lock and only while no command is
 * processing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS;
using LSS.Commands.Controls;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Commands;

public partial class SelectBankUC : CommandUC
{
    public SelectBankUC(IEditCommand command, ActionKind cmdActionType) : base(command, cmdActionType) {
        InitializeComponent();
    }

    private void bankNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e) {
        using var _ = LockManager.Instance.WriteLock();
        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;
        // The box value is one-based and is sent zero-based, so a box value of 1 sends 0.
        ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(ApplicationController.GetInstance().Context.GetIndex(Command), 0, (int)e.NewValue!.Value - 1), ActionType, true, false);
    }

    private SelectBank SelectBankCmd {
        get {
            return (Command as SelectBank)!;
        }
    }
}
