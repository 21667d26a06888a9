/*
 * Editing panel for an ActivateDemo command: each of the three control handlers turns a UI change
 * into a ChangePropertyAction on the command's window context, using property slot 0 for the
 * numeric box, 1 for the activation combobox and 2 for the play-mode combobox. Each handler holds
 * the LockManager write lock while it reads host state and executes. Each also returns early while
 * the host is already processing a command, so UI refreshes made during a running command do not
 * queue new actions.
 */
using Avalonia.ReactiveUI;
using LSS.Commands.Controls;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Commands
{
    public partial class ActivateDemoUC : CommandUC
    {
        public ActivateDemoUC(
            CommandBase2 command,
            ActionKind cmdActionType) : base(command, cmdActionType)
        {
            InitializeComponent();
        }

        private void demoNumericUpDown_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e)
        {
            // A cleared numeric box gives a null value, and no action is sent for it.
            if (e.NewValue == null)
                return;

            using (LockManager.Instance.WriteLock())
            {
                var cbase = ApplicationHost.GetInstance();

                if (cbase.CommandIsProcessing)
                    return;

                var ctxt = cbase.Context;

                var wndCtxt = ctxt.LocateCommand(Command);

                // The box shows one-based numbers and the action gets zero-based ones, so a
                // displayed 3 is sent as 2; any fraction is dropped by the int cast.
                cbase.ExecuteCommand(
                    new ChangePropertyAction(
                        wndCtxt,
                        0,
                        (int)e.NewValue.Value - 1),
                    ActionType,
                    true,
                    false);
            }
        }

        private void activationCombobox_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            // Returns while the generated field is still null, as happens if the event fires
            // before the field is set.
            if (activationCombobox == null)
                return;


            using (LockManager.Instance.WriteLock())
            {
                var cbase = ApplicationHost.GetInstance();

                if (cbase.CommandIsProcessing)
                    return;

                // A selection equal to the command's current value is no change, so no redundant
                // action is issued.
                if (activationCombobox.SelectedIndex == ActivateDemoCmd.ActivateAsInt)
                    return;

                var ctxt = cbase.Context;

                var wndCtxt = ctxt.LocateCommand(Command);

                
                cbase.ExecuteCommand(
                    new ChangePropertyAction(
                        wndCtxt, 
                        1,
                        activationCombobox.SelectedIndex),
                    ActionType,
                    true,
                    false);
            }
        }

        private void playModeCombobox_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            if (playModeCombobox == null)
                return;


            using (LockManager.Instance.WriteLock())
            {
                var cbase = ApplicationHost.GetInstance();

                if (cbase.CommandIsProcessing)
                    return;

                // Same no-change check as the activation combobox, against the command's play
                // mode.
                if (playModeCombobox.SelectedIndex == ActivateDemoCmd.PlayModeAsInt)
                    return;

                var ctxt = cbase.Context;

                var wndCtxt = ctxt.LocateCommand(Command);

                cbase.ExecuteCommand(
                    new ChangePropertyAction(
                        wndCtxt,
                        2,
                        playModeCombobox.SelectedIndex),
                    ActionType,
                    true,
                    false);
            }
        }

        /// <summary>
        /// The 'as' cast yields null when Command is some other CommandBase2 type.
        /// </summary>
        private ActivateDemo ActivateDemoCmd
            => Command as ActivateDemo;
    }
}
