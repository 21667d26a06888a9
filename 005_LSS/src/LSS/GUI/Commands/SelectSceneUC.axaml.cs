/*
 * Turns edits on a scene selector command's controls into command requests sent to the shared
 * ApplicationController. Each handler takes the LockManager write lock, does nothing while the
 * controller reports a command in progress, and otherwise executes a CommandRequest. The request
 * carries the command's context data, one SceneSelector input slot and a value: a use-bank flag, a
 * scene number or a bank number. The checkbox handlers also skip when the command's IsUsedBank
 * already matches the new state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Commands
{
    public partial class SelectSceneUC : CommandUC
    {
        /// <summary>
        /// Hands the command and its action kind to the CommandUC base, then builds the controls
        /// declared in the XAML.
        /// </summary>
        public SelectSceneUC(
            SceneSelector command,
            ActionKind cmdActionType) :
            base(command, cmdActionType)
        {
            this.InitializeComponent();
        }

        void useBankCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // While a command is being processed, control changes issue no new request.
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // if already checked (initialization when loading project, do not do anything)
                if (this.SelectSceneCmd.IsUsedBank)
                    return;

                // Puts true into the use_bank input slot of this control's command, using the
                // context data the controller keeps for it.
                ApplicationController.GetInstance().ExecuteCommand(
                    new CommandRequest(
						ApplicationController.GetInstance().Context.GetCommandData(this.Command),
                        (int)SceneSelector.InSlot.use_bank,
                        true
                    ),
                    this.ActionType,
                    true,
                    false);


            }

        }

        void useBankCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // if already unchecked (initialization when loading project, do not do anything)
                if (!this.SelectSceneCmd.IsUsedBank)
                    return;

                // Mirror of the checked handler: puts false into the use_bank slot.
                ApplicationController.GetInstance().ExecuteCommand(
                    new CommandRequest(
						ApplicationController.GetInstance().Context.GetCommandData(this.Command),
                        (int)SceneSelector.InSlot.use_bank,
                        false
                    ),
                    this.ActionType,
                    true,
                    false);


            }
        }


        void sceneNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // NewValue is a nullable decimal, so the cast drops any fraction, for example 4.0
                // becomes 4, and throws if the value is null.
                ApplicationController.GetInstance().ExecuteCommand(
                    new CommandRequest(
						ApplicationController.GetInstance().Context.GetCommandData(this.Command),
                        (int)SceneSelector.InSlot.set_scene,
                        (int)e.NewValue!
                    ),
                    this.ActionType,
                    true,
                    false);
            }
        }

        void bankNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // The control counts banks from one while the command takes zero-based banks, so a
                // shown 3 is sent as 2.
                ApplicationController.GetInstance().ExecuteCommand(
                    new CommandRequest(
						ApplicationController.GetInstance().Context.GetCommandData(this.Command),
                        (int)SceneSelector.InSlot.set_bank,
                        (int)e.NewValue! - 1
                    ),
                    this.ActionType,
                    true,
                    false);

            }

        }

        /// <summary>
        /// Null whenever Command is not a SceneSelector.
        /// </summary>
        SceneSelector? SelectSceneCmd => this.Command as SceneSelector;

    }


}
