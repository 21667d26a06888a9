/*
 * Avalonia control that shows and edits one keyboard binding (a KeyboardCommand). It hosts the
 * edit control of the bound command, marks itself as selected, and animates a "Learning" title
 * while the KeyboardLearner channel is learning its key. User edits never change the bound object
 * in place. Each edit builds a new KeyboardCommand with a cloned command and sends it through
 * ApplicationController.ExecuteCommand, addressed by the keyboard controller's position in the
 * control list and the key's position in that controller. Every handler and subscription body runs
 * inside LockManager's write lock.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using CommunityToolkit.Mvvm.Messaging;
using LSS.Commands.Controls.Keyboards;
using FenbeRa.SystemUtils;
using ReactiveUI;

namespace LSS.GUI.Controls
{
    public partial class KeyboardCommandUC : ReactiveUserControl<ActionContext>
    {
        public KeyboardCommandUC()
        {
            InitializeComponent(true);

            // keyCommand is still null here, so this only empties commandPanel.
            UpdateControls();
            // Field initializers run before the constructor body, so this 250 ms timer replaces
            // the one created at the field declaration, and it is the one every handler sees. Each
            // tick advances the dots of the learning title by one step.
            learningTimer = new System.Timers.Timer(250);
            learningTimer.Elapsed += learningTimer_Elapsed;

            this.WhenActivated(disposable =>
            {
                using (LockManager.Instance.WriteLock())
                {
                    var keyboardProcess =
                        ApplicationController.GetInstance().ControlMachine.GetChannel(typeof(KeyboardLearner)) as
                            KeyboardLearner;
                    // Fires when the number of commands being learned changes. The title is
                    // swapped only if this control's own command is in the learning set.
                    keyboardProcess.WhenAnyValue(x => x.LearningKeyCommands.Count).Subscribe(x =>
                    {
                        using (LockManager.Instance.WriteLock())
                        {
                            if (keyboardProcess.LearningKeyCommands.Contains(keyCommand))
                            {
                                // The Enabled check keeps a repeated notification from restarting
                                // a timer that is already running.
                                if (!learningTimer.Enabled)
                                {
                                    learningTimer.Start();
                                    learnButtonTitle.IsVisible = false;
                                    learningButtonTitle.IsVisible = true;
                                }
                            }
                            else
                            {
                                learningTimer.Stop();
                                learnButtonTitle.IsVisible = true;
                                learningButtonTitle.IsVisible = false;
                            }
                        }
                    });

                    var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
                    // Selection lives in the window context, so each row restyles itself whenever
                    // the count of selected commands changes.
                    windowContext.WhenAnyValue(x => x.SelectedKeyboardCommands.Count).Subscribe(x =>
                    {
                        using (LockManager.Instance.WriteLock())
                        {
                            UpdateSelectedStyle();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Registered under the name "KeyboardEvent" with a one-way default binding. Writes go
        /// through the KeyCommand setter, so a bound value also gets the Command subscription and
        /// the refresh.
        /// </summary>
        public static readonly DirectProperty<KeyboardCommandUC, KeyboardCommand> KeyCommandProperty =
            AvaloniaProperty.RegisterDirect<KeyboardCommandUC, KeyboardCommand>("KeyboardEvent",
                o => o.KeyCommand,
                (o, v) =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        o.KeyCommand = v;
                    }
                },
                null,
                BindingMode.OneWay);

        private KeyboardCommand keyCommand;

        public KeyboardCommand KeyCommand
        {
            get => keyCommand;
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    // An early return on the same reference keeps a rebinding from adding a second
                    // Command subscription.
                    if (keyCommand == value)
                    {
                        return;
                    }

                    // SetAndRaise stores the value and raises the property change for bindings.
                    SetAndRaise(KeyCommandProperty, ref keyCommand, value);

                    if (keyCommand != null)
                    {
                        // WhenAnyValue emits the current value on subscribe and again whenever
                        // Command is replaced. Each emission rebuilds the hosted editor, so the
                        // panel always shows the editor for the current command type.
                        keyCommand.WhenAnyValue(x => x.Command)
                            .Subscribe(x =>
                            {
                                using (LockManager.Instance.WriteLock())
                                {
                                    UpdateControls();
                                }
                            });
                    }

                    // The new command may already be in the selection, so the style is checked
                    // right away instead of waiting for the selection count to change.
                    UpdateSelectedStyle();

                    UpdateControls();
                }
            }
        }


        public KeyboardController Keyboard => ApplicationController.GetInstance().Context.WEControls.Keyboard;

        public void UpdateControls()
        {
            // Clearing first means a null command leaves the panel empty. Otherwise the old editor
            // is replaced, not stacked.
            commandPanel.Children.Clear();
            if (keyCommand == null)
            {
                return;
            }

            var context = ApplicationController.GetInstance().Context;
            // The context picks the Edit-mode control that matches this command's type.
            var userControl = context.GetCommandUserControl(keyCommand.Command, ActionKind.Edit);

            commandPanel.Children.Add(userControl);
        }

        private void UpdateSelectedStyle()
        {
            var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
            string selectedClass = "selected";
            // Adds or removes the "selected" style class. The Contains checks keep the class
            // present at most once.
            if (windowContext.SelectedKeyboardCommands.Contains(this.keyCommand))
            {
                if (!this.Classes.Contains(selectedClass))
                {
                    this.Classes.Add(selectedClass);
                }
            }
            else
            {
                if (this.Classes.Contains(selectedClass))
                {
                    this.Classes.Remove(selectedClass);
                }
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            using (LockManager.Instance.WriteLock())
            {
                // Only an exact Control or Meta modifier counts. Ctrl+Shift, for example, falls
                // into the plain-click branch.
                bool ctrlPresed = e.KeyModifiers == KeyModifiers.Control || e.KeyModifiers == KeyModifiers.Meta;
                var km = e.KeyModifiers;

                var controls = ApplicationController.GetInstance().Context.WEControls;
                var keyboard = controls.GetControl(typeof(KeyboardController)) as KeyboardController;
                var userControlIndex = controls.Controls.IndexOf(keyboard);

                var keyIndex = keyboard.KeyCommands.IndexOf(keyCommand);
                var keyboardContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

                if (ctrlPresed)
                {
                    if (keyboardContext.SelectedKeyboardCommands.Contains(this.keyCommand))
                    {
                        // Ctrl-click on a key that is already selected removes it. With keys 0, 2
                        // and 5 selected, Ctrl-click on key 2 sends the list [0, 5] with true.
                        var indexes = new List<int>();
                        foreach (var x in keyboardContext.SelectedKeyboardCommands)
                        {
                            var index = keyboard.KeyCommands.IndexOf(x);
                            indexes.Add(index);
                        }

                        indexes.Remove(keyIndex);

                        ApplicationController.GetInstance().ExecuteCommand(new SelectKeyboardCommand(indexes, true),
                            ActionKind.None,
                            true,
                            false);
                    }
                    else
                    {
                        // Ctrl-click on a key that is not selected sends only its index with
                        // false.
                        ApplicationController.GetInstance().ExecuteCommand(new SelectKeyboardCommand(keyIndex, false),
                            ActionKind.None,
                            true,
                            false);
                    }
                }
                else
                {
                    // A plain click sends this key's index alone with true.
                    ApplicationController.GetInstance().ExecuteCommand(new SelectKeyboardCommand(keyIndex, true), ActionKind.None,
                        true,
                        false);
                }

                // Marking the event handled stops it from bubbling to parent controls.
                e.Handled = true;
            }
        }

        private void commandComboBox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Items that are not IEditCommand are ignored.
                if (commandCombobox.SelectedItem is not IEditCommand command)
                {
                    return;
                }

                // Picking the same command type again does nothing, so the current settings of the
                // command are kept.
                if (keyCommand.Command.GetType() == command.GetType())
                {
                    return;
                }

                var controls = ApplicationController.GetInstance().Context.WEControls;
                var keyboard = controls.GetControl(typeof(KeyboardController)) as KeyboardController;
                var userControlIndex = controls.Controls.IndexOf(keyboard);

                var keyIndex = keyboard.KeyCommands.IndexOf(keyCommand);

                // The chosen item is cloned, so the combobox's instance is never shared with the
                // stored binding. Key, IsOn and IsEnabled are copied unchanged.
                KeyboardCommand newKeyCommand = new KeyboardCommand(keyCommand.Key,
                    keyCommand.IsOn,
                    keyCommand.IsEnabled,
                    command.Clone());

                // The change is sent as a command, using the controller's position in
                // WEControls.Controls and the key's position in KeyCommands.
                ApplicationController.GetInstance().ExecuteCommand(new ChangeKeyboardCommand(userControlIndex,
                        keyIndex,
                        newKeyCommand),
                    ActionKind.None,
                    true,
                    false);
            }
        }

        private void keyboardCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (keyboardCombobox.SelectedItem is not ComboBoxItem selection)
                {
                    return;
                }

                // The item text decides the mode. "Press" maps to IsOn true, and any other text
                // maps to false.
                bool isOn = (string)selection.Content == "Press";

                var controls = ApplicationController.GetInstance().Context.WEControls;
                var keyboard = controls.GetControl(typeof(KeyboardController)) as KeyboardController;
                var keyUCIndex = controls.Controls.IndexOf(keyboard);

                var keyIndex = keyboard.KeyCommands.IndexOf(keyCommand);
                // If the mode did not change, no command is sent, so re-selecting the current mode
                // has no effect.
                if (isOn == keyCommand.IsOn)
                {
                    return;
                }

                // Only IsOn changes. The command is cloned so the new binding does not share it
                // with the old one.
                KeyboardCommand newKeyCommand = new KeyboardCommand(keyCommand.Key,
                    isOn,
                    keyCommand.IsEnabled,
                    keyCommand.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeKeyboardCommand(keyUCIndex,
                        keyIndex,
                        newKeyCommand),
                    ActionKind.None,
                    true,
                    false);
            }
        }

        private void activeCheckbox_Checked(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (keyCommand == null)
                {
                    return;
                }

                var controls = ApplicationController.GetInstance().Context.WEControls;
                var keyboard = controls.GetControl(typeof(KeyboardController)) as KeyboardController;
                var keyUCIndex = controls.Controls.IndexOf(keyboard);

                var keyIndex = keyboard.KeyCommands.IndexOf(keyCommand);

                // Only a real change from disabled to enabled sends a command. A Checked event on
                // a command that is already enabled, for example when the checkbox is synced to
                // the model, returns here.
                if (keyCommand.IsEnabled)
                {
                    return;
                }

                // IsChecked is a nullable bool, and .Value is read for the new enabled state.
                KeyboardCommand newKeyCommand = new KeyboardCommand(keyCommand.Key,
                    keyCommand.IsOn,
                    activeCheckbox.IsChecked.Value,
                    keyCommand.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeKeyboardCommand(keyUCIndex,
                        keyIndex,
                        newKeyCommand),
                    ActionKind.None,
                    true,
                    false);
            }
        }

        private void activeCheckbox_Unchecked(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (keyCommand == null)
                {
                    return;
                }

                var controls = ApplicationController.GetInstance().Context.WEControls;
                var keyboard = controls.GetControl(typeof(KeyboardController)) as KeyboardController;
                var keyUCIndex = controls.Controls.IndexOf(keyboard);

                var keyIndex = keyboard.KeyCommands.IndexOf(keyCommand);

                // This mirrors the Checked handler: only a change from enabled to disabled sends a
                // command.
                if (!keyCommand.IsEnabled)
                {
                    return;
                }

                KeyboardCommand newKeyCommand = new KeyboardCommand(keyCommand.Key,
                    keyCommand.IsOn,
                    activeCheckbox.IsChecked.Value,
                    keyCommand.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeKeyboardCommand(keyUCIndex,
                        keyIndex,
                        newKeyCommand),
                    ActionKind.None,
                    true,
                    false);
            }
        }

        /// <summary>
        /// Toggles learning for this key. If the key is not being learned, it becomes the learning
        /// command; otherwise ClearLearningCommands is called. The title and timer change
        /// afterwards through the LearningKeyCommands count subscription.
        /// </summary>
        private void learnButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                var keyboardProcess = ApplicationController.GetInstance().ControlMachine.GetChannel(typeof(KeyboardLearner)) as KeyboardLearner;
                if (!keyboardProcess.LearningKeyCommands.Contains(this.keyCommand))
                {
                    keyboardProcess.SetLearningCommand(this.keyCommand);
                }
                else
                {
                    keyboardProcess.ClearLearningCommands();
                }

                // Refreshes the controls of the last opened window after the learning state
                // changes.
                ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
            }
        }

        System.Timers.Timer learningTimer = new System.Timers.Timer();

        private void learningTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the text change is
            // posted to the UI dispatcher.
            UiDispatcher.Post2(InvokeLearnButtonClick, null);
        }

        private void InvokeLearnButtonClick(object? state)
        {
            // Cycles "Learning" → "Learning." → "Learning.." → "Learning..." and back. Any other
            // text resets to "Learning". At 250 ms per tick, one full cycle takes one second.
            if (learningButtonTitle.Text == "Learning")
            {
                learningButtonTitle.Text = "Learning.";
                return;
            }

            if (learningButtonTitle.Text == "Learning.")
            {
                learningButtonTitle.Text = "Learning..";
                return;
            }

            if (learningButtonTitle.Text == "Learning..")
            {
                learningButtonTitle.Text = "Learning...";
                return;
            }

            learningButtonTitle.Text = "Learning";
        }
    }
}
