/*
 * Turns edits on a demo-activation command's controls into command requests sent through the
 * application controller. Both handlers hold the shared write lock and send nothing while the
 * controller reports a command in progress. The numeric control's value goes out as parameter 0
 * and the combo box's selected index as parameter 1, both addressed to the channel that the
 * context resolves for this control's command.
 */
using Avalonia.Controls;
using ReactiveUI;
using FenbeRa.SystemUtils;
using LSS.Commands.Controls;
using LSS.GUI.ViewModels;
using FenbeRa.GUIUtils;

namespace LSS.GUI.Commands;

public partial class ActivateDemoUC : CommandUC
{
    public ActivateDemoUC(IEditCommand command, ActionKind cmdActionType) : base(command, cmdActionType)
	{
        InitializeComponent();
    }

    private void demoNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;
            if (e.NewValue == null)
                return;
            var controller = ApplicationController.GetInstance();
            var address = ApplicationController.GetInstance().Context.GetChannelAddress(Command);
            // The request carries the displayed value minus one, so a control showing 3 sends 2.
            controller.ExecuteCommand(
                new CommandRequest(
                    address,
                    0,
                    (int)e.NewValue.Value - 1),
                 ActionType,
                 true,
                 false);
        }
    }

    private void activationCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Skips the case where this handler runs before the named combo box field has been
        // assigned.
        if (activationCombobox == null)
            return;
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;
            // Nothing is sent when the selected index equals the command's ActivateAsInt value.
            if (activationCombobox.SelectedIndex == ActivateDemoCmd.ActivateAsInt)
                return;

            ApplicationController.GetInstance().ExecuteCommand(
                new CommandRequest(
                    ApplicationController.GetInstance().Context.GetChannelAddress(Command),
                    1,
                    activationCombobox.SelectedIndex),
                ActionType,
                true,
                false);
        }
    }

    /// <summary>
    /// Evaluates to null when Command is not an ActivateDemo.
    /// </summary>
    private ActivateDemo ActivateDemoCmd => Command as ActivateDemo;
}
