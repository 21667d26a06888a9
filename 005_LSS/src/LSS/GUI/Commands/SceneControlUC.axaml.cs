/*
 * Event handlers of an Avalonia user control turn edits of a scene-control command into command
 * requests sent through the application controller. Each handler takes the write lock, ignores the
 * event while a command is processing, then calls ExecuteCommand with the command's index in the
 * context, a slot number and the new value: slot 0 from the scene box, 1 from the bank box, 2 from
 * the checkbox.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS;
using LSS.Commands.Controls;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Commands;

public partial class SceneControlUC : CommandUC
{
    public SceneControlUC(SceneControl command, ActionKind cmdActionType) : base(command, cmdActionType) {
        InitializeComponent();
    }

    private void useBankCheckbox_Checked(object? sender, RoutedEventArgs e) {
        // The lock is held until the handler returns, so the processing check and the execute call
        // happen under one write lock.
        using var _ = LockManager.Instance.WriteLock();
        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        // When the command already has the bank flag set, no request is sent; the unchecked
        // handler mirrors this for a cleared flag.
        if (SelectSceneCmd.IsUsedBank)
            return;

        ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(ApplicationController.GetInstance().Context.GetIndex(Command), 2, true), ActionType, true, false);
    }

    private void useBankCheckbox_Unchecked(object? sender, RoutedEventArgs e) {

        using var _ = LockManager.Instance.WriteLock();
        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        if (!SelectSceneCmd.IsUsedBank)
            return;

        ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(ApplicationController.GetInstance().Context.GetIndex(Command), 2, false), ActionType, true, false);
    }

    private void sceneNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e) {
        using var _ = LockManager.Instance.WriteLock();
        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;
        // NewValue is taken as non-null and cast to int, which drops any fractional part.
        ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(ApplicationController.GetInstance().Context.GetIndex(Command), 0, (int)(e.NewValue!.Value)), ActionType, true, false);
    }

    private void bankNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e) {
        using var _ = LockManager.Instance.WriteLock();
        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;
        // The bank box shows a one-based number and the request carries it zero-based; for
        // example, 3 in the box sends 2.
        ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(ApplicationController.GetInstance().Context.GetIndex(Command), 1, (int)e.NewValue!.Value - 1), ActionType, true, false);
    }

    private SceneControl SelectSceneCmd {
        get {
            return (Command as SceneControl)!;
        }
    }
}
