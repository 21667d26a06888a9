using Avalonia.Interactivity;
using LSS.Commands.Controls;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Commands
{
    /// <summary>
    /// The editor of an Execute Program command: its program path (property 0) and arguments
    /// (property 1), each set through CommandRequest when its box loses the focus.
    /// </summary>
    public partial class ExecuteProgramUC : CommandUC
    {
        public ExecuteProgramUC(
            IEditCommand command,
            ActionKind cmdActionType) :
            base(command, cmdActionType)
        {
            InitializeComponent();
        }

        private void programTextBox_LostFocus(object? sender, RoutedEventArgs args) =>
            ChangeValue(0, programTextBox.Text ?? "", ExecuteProgramCmd.ProgramPath);

        private void argumentsTextBox_LostFocus(object? sender, RoutedEventArgs args) =>
            ChangeValue(1, argumentsTextBox.Text ?? "", ExecuteProgramCmd.Arguments);

        private void ChangeValue(int propertyId, string value, string current)
        {
            using var _ = LockManager.Instance.WriteLock();
            if (value == current)
                return;

            var cmd = ApplicationController.GetInstance().Context.GetEntity(Command);
            ApplicationController.GetInstance().ExecuteCommand(
                new CommandRequest(cmd, propertyId, value), ActionType, true, false);
        }

        private ExecuteProgram ExecuteProgramCmd =>
            this.Command as ExecuteProgram;
    }
}
