/*
 * Turns edits in this control's fields into command requests run by the application controller.
 * Each handler takes the write lock, sends nothing while a command is processing, then builds a
 * request for this item's context. The request is tagged 0 to 3 by which field changed and carries
 * its new value.
 */
using Avalonia.Controls;
using LSS.Commands.Controls;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using System;


namespace LSS.GUI.Commands;

public partial class ShowControlUC : CommandUC
{
    public ShowControlUC(ShowControl command, ActionKind cmdActionType) : base(command, cmdActionType)
    {
        InitializeComponent();
    }

    /// <summary>
    /// The displayed value is lowered by one before sending, so 3 goes out as 2. The cast to int
    /// drops any fraction. A null NewValue sends nothing.
    /// </summary>
    void showNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;    

            if (e.NewValue is { } value)
                ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                    ApplicationController.GetInstance().Context.GetItemContext(Command),
                    0,
                    (int)value - 1),
                    ActionType,
                    true,
                    false);
        }
    }

    void controlTypeCombobox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Selection can change while the markup is still loading, before this field has been set.
        if (controlTypeCombobox == null)
            return;

        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;
            

            // SelectedIndex is passed through unchanged, so no selection sends -1.
            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetItemContext(Command),
                2,
                controlTypeCombobox.SelectedIndex),
                ActionType,
                true,
                false);            
        }
    }

    void repeatCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            // A request is sent only when the checkbox differs from the command's current Repeat.
            // Setting the box to a value the command already holds issues nothing.
            if (ShowControlCmd.Repeat)
                return;

            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetItemContext(Command),
                3,
                true),
                ActionType,
                true,
                false);
        }
    }
    void repeatCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            // This mirrors the Checked handler and sends false only when Repeat is currently true.
            if (!ShowControlCmd.Repeat)
                return;

            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetItemContext(Command),
                3,
                false),
                ActionType,
                true,
                false);
        }
    }

    void startTimeNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            // The value is scaled by 1000 and rounded to an int, so 2.5 becomes 2500.
            if (e.NewValue is { } value)
                ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                    ApplicationController.GetInstance().Context.GetItemContext(Command),
                    1,
                    (int)Math.Round((double)value * 1000d)),
                    ActionType,
                    true,
                    false);
        }
    }

    /// <summary>
    /// The base Command cast to ShowControl, read only by the repeat handlers to compare against
    /// the current Repeat.
    /// </summary>
    ShowControl ShowControlCmd => Command as ShowControl;

}
