using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.Commands.Controls;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Commands;

/// <summary>
/// Editor row for an ExecuteProgram command: the program's path (typed or browsed) and its arguments.
/// </summary>
public partial class ExecuteProgramUC : CommandUC
{
    public ExecuteProgramUC(IEditCommand command, ActionKind cmdActionType) : base(command, cmdActionType) {
        InitializeComponent();
    }

    private void textBox_LostFocus(object? sender, RoutedEventArgs e) {
        int slot = sender == programPathTextBox ? CmdActionDataSlot.ProgramPath : CmdActionDataSlot.Arguments;
        SetValue(slot, ((TextBox)sender!).Text ?? "");
    }

    private async void browseButton_OnClick(object? sender, RoutedEventArgs args) {
        this.WindowContext.DisableMouseEvent();
        try {
            var openWinDlg = new OpenFileDialog { Title = "Open program" };
            var paths = await openWinDlg.ShowAsync(ParentWindow);
            if (paths != null && paths.Length == 1)
                SetValue(CmdActionDataSlot.ProgramPath, paths[0]);
        }
        finally {
            this.WindowContext.EnableMouseEvent();
        }
    }

    private void SetValue(int slot, string value) {
        using var _ = LockManager.Instance.WriteLock();
        // An unchanged value records no command.
        var command = (ExecuteProgram)Command;
        if ((slot == CmdActionDataSlot.ProgramPath ? command.ProgramPath : command.Arguments) == value)
            return;
        ApplicationController.GetInstance().ExecuteCommand(
            new CommandRequest(ApplicationController.GetInstance().Context.GetEntity(Command), slot, value), ActionType, true, false);
    }
}
