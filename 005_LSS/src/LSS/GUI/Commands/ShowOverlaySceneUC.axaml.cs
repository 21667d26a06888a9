/*
 * Lets the user edit a ShowOverlayScene command through checkbox and numeric controls, turning
 * each edit into a CommandRequest that the ApplicationController executes. Every handler takes the
 * LockManager write lock and sends nothing while a command is already processing. Each request
 * carries a field index: 0 for scene, 1 for bank, 2 for the use-bank flag, and 3, 4 and 5 for
 * fade-in, duration and fade-out. Scene and bank are shown one-based and sent zero-based. The
 * three times are multiplied by 1000 and rounded to an int.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using LSS.Commands.Controls;
using FenbeRa;
using Avalonia.Media;
using FenbeRa.SystemUtils;
using Avalonia.LogicalTree;
using Avalonia.Media.Immutable;

namespace LSS.GUI.Commands;

public partial class ShowOverlaySceneUC : CommandUC{
    /// <summary>
    /// InitializeComponent loads the XAML controls whose events are wired to the handlers below.
    /// </summary>
    public ShowOverlaySceneUC(ShowOverlayScene command, ActionKind cmdActionType) : base(command, cmdActionType) {
        InitializeComponent();
    }

    private void useBankCheckbox_Checked(object sender, RoutedEventArgs e) {

        // The CommandIsProcessing check and the ExecuteCommand call both run under the write lock,
        // so no other lock holder can act between the test and the send.
        using(LockManager.Instance.WriteLock()){
            if(ApplicationController.GetInstance().CommandIsProcessing)
                return;

            // Field 2 receives true here, and the Unchecked handler sends false.
            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetMinfo(this.Command), 2, true), ActionType, true, false);
        }
    }

    private void useBankCheckbox_Unchecked(object sender, RoutedEventArgs e) {

        using(LockManager.Instance.WriteLock()){
            if(ApplicationController.GetInstance().CommandIsProcessing)
                return;

            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetMinfo(this.Command), 2, false), ActionType, true, false);
        }
    }

    private void sceneNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e) {

        using(LockManager.Instance.WriteLock()){
            // A cleared numeric box gives a null NewValue, and that change is not sent.
            if(ApplicationController.GetInstance().CommandIsProcessing || e.NewValue == null)
                return;

            // The display is one-based, so a shown scene 1 is sent as index 0.
            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetMinfo(this.Command), 0, (int)e.NewValue.Value - 1), ActionType, true, false);
        }
    }

    private void bankNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e) {

        using(LockManager.Instance.WriteLock()){
            if(ApplicationController.GetInstance().CommandIsProcessing || e.NewValue == null)
                return;

            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetMinfo(this.Command), 1, (int)e.NewValue.Value - 1), ActionType, true, false);
        }
    }

    private void fadeInNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e) {

        using(LockManager.Instance.WriteLock()){
            if(ApplicationController.GetInstance().CommandIsProcessing || e.NewValue == null)
                return;

            // The value is multiplied by 1000 and rounded, so 1.25 is sent as 1250.
            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetMinfo(this.Command), 3, (int)Math.Round((double)e.NewValue.Value * 1000)), ActionType, true, false);
        }
    }

    private void durationNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e) {

        using(LockManager.Instance.WriteLock()){
            if(ApplicationController.GetInstance().CommandIsProcessing || e.NewValue == null)
                return;

            // The duration goes to field 4, with the same ×1000 rounding as fade-in.
            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetMinfo(this.Command), 4, (int)Math.Round((double)e.NewValue.Value * 1000)), ActionType, true, false);
        }
    }

    private void fadeOutNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e) {

        using(LockManager.Instance.WriteLock()){
            if(ApplicationController.GetInstance().CommandIsProcessing || e.NewValue == null)
                return;

            // The fade-out goes to field 5, with the same ×1000 rounding.
            ApplicationController.GetInstance().ExecuteCommand(new CommandRequest(
                ApplicationController.GetInstance().Context.GetMinfo(this.Command), 5, (int)Math.Round((double)e.NewValue.Value * 1000)), ActionType, true, false);
        }
    }

    /// <summary>
    /// The `as` cast yields null when Command is not a ShowOverlayScene.
    /// </summary>
    private ShowOverlayScene ShowOverlaySceneCmd => this.Command as ShowOverlayScene;
}
