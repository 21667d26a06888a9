/*
 * Edits one DMX-in special command item in an Avalonia control: its condition, parameter, DMX
 * address and enabled flag, plus the nested command, whose editor is built by the application
 * context and placed in commandPanel. The edit handlers do not write to the bound item. Each one
 * clones it, changes one field and submits a ChangeDMXInSpecialCommand carrying the item's index
 * in the ControlChangeContainer's SpecialCommands. Pointer presses submit
 * SelectDMXInSpecialCommand, and the "selected" style class follows the last opened window's
 * selection list. While the DMX process lists this item as learning, a 250 ms timer animates the
 * learning title; most handlers and subscriptions run inside the LockManager write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.VisualTree;
using LSS.Commands.Controls.DMXIns;
using LSS.Data.Controls;
using FenbeRa.SystemUtils;
using ReactiveUI;

namespace LSS.GUI.Controls
{
    public partial class DMXInSpecialCommandUC : ReactiveUserControl<ActionContext>
    {
        /// <summary>
        /// The item this control edits. It stays null until bound; while it is null, UpdateControls
        /// shows no editor and every edit handler returns early.
        /// </summary>
        private ControlConditionItem specialCommand;
        
        /// <summary>
        /// Drives the dot animation of the learning title; it is started and stopped only by the
        /// learning-list subscription in the constructor.
        /// </summary>
        private Timer learningTimer = new Timer();

        public DMXInSpecialCommandUC()
        {
            InitializeComponent();
            // At construction specialCommand is still null, so this call only clears commandPanel.
            UpdateControls();

            // Ticks every 250 ms. System.Timers.Timer raises Elapsed on a thread-pool thread,
            // which is why learningTimer_Elapsed posts its work to the UI dispatcher.
            learningTimer = new Timer(250);
            learningTimer.Elapsed += learningTimer_Elapsed;

            this.WhenActivated(disposable =>
            {
                using (LockManager.Instance.WriteLock())
                {
                    DmxProcess dMXProcess = ApplicationController.GetInstance().ControlMachine.ProcessOfClass(typeof(DmxProcess)) as DmxProcess;

                    // Watches the Count of the process's learning list, so every addition or
                    // removal rechecks whether this control's own item is being learned.
                    dMXProcess.WhenAnyValue(x => x.LearningSpecialCommands.Count)
                        .Subscribe((int x) =>
                        {
                            using (LockManager.Instance.WriteLock())
                            {
                                if (dMXProcess.LearningSpecialCommands.Contains(specialCommand))
                                {
                                    // The Enabled check means a further count change while
                                    // learning is already under way does not run the start branch
                                    // again.
                                    if (learningTimer.Enabled == false)
                                    {
                                        learningTimer.Start();
                                        learnButtonTitle.IsVisible = false;
                                        learningButtonTitle.IsVisible = true;
                                    }
                                }
                                else
                                {
                                    // Runs on every count change that leaves this item out of the
                                    // list; stopping a timer that is already stopped has no
                                    // effect, and the titles return to the plain learn state.
                                    learningTimer.Stop();
                                    learnButtonTitle.IsVisible = true;
                                    learningButtonTitle.IsVisible = false;
                                }

                            }
                        });

                    // Selection is held per window, so the styling follows the selection list of
                    // the last opened window.
                    WindowContext windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

                    // Any change in the number of selected special commands re-evaluates this
                    // control's "selected" class.
                    windowContext.WhenAnyValue(x => x.SelectedDMXInSpecialCommands.Count)
                        .Subscribe((int x) =>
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
        /// Registered under the name "ArtnetSpecialCommand" with a one-way default binding; the
        /// setter goes through the CLR property, so the equality check and the Command subscription
        /// below apply to bound values too.
        /// </summary>
        public static readonly DirectProperty<DMXInSpecialCommandUC, ControlConditionItem> SpecialCommandProperty =
            AvaloniaProperty.RegisterDirect<DMXInSpecialCommandUC, ControlConditionItem>(
                "ArtnetSpecialCommand",
                o => o.SpecialCommand,
                (o, v) =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        o.SpecialCommand = v;
                    }
                }, null, BindingMode.OneWay);

        public ControlConditionItem SpecialCommand
        {
            get => specialCommand;
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    // Returning on the same reference keeps a repeated binding of one item from
                    // adding another Command subscription.
                    if (specialCommand == value)
                        return;

                    specialCommand = value;
                
                    SetAndRaise(SpecialCommandProperty, ref specialCommand, value);

                    if (specialCommand != null)
                    {
                        // Each time the item's Command property changes, the nested command editor
                        // is rebuilt.
                        this.specialCommand.WhenAnyValue(x => x.Command)
                            .Subscribe((IEditCommand x) =>
                            {
                                using (LockManager.Instance.WriteLock())
                                {
                                    this.UpdateControls();
                                }
                            });
                    }

                    // A newly bound item may or may not already be in the window's selection, so
                    // the style is recomputed here.
                    this.UpdateSelectedStyle();

                    this.UpdateControls();
                }

                
            }
        }

        public ControlChangeContainer DMXIn => ApplicationController.GetInstance().Context.WEControls.DMXIn;

        /// <summary>
        /// Rebuilds the nested editor: it clears the panel, then adds the control returned by
        /// LaunchGUIByCommand for the item's command in Edit mode. It runs from the constructor,
        /// from the SpecialCommand setter and on every Command change.
        /// </summary>
        public void UpdateControls()
        {

            this.commandPanel.Children.Clear();
            
            if (this.specialCommand == null)
                return;

            ActionContext context = ApplicationController.GetInstance().Context;
            UserControl uc = context.LaunchGUIByCommand(this.specialCommand.Command, ActionKind.Edit);
            
            this.commandPanel.Children.Add(uc);
        }

        
        /// <summary>
        /// Toggles the "selected" class from the window's selection list; the Contains checks keep
        /// the class from being added twice or removed when it is absent.
        /// </summary>
        private void UpdateSelectedStyle()
        {
            string style = "selected";
            
            WindowContext windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

            if (windowContext.SelectedDMXInSpecialCommands.Contains(specialCommand ))
            {
                if (!this.Classes.Contains(style))
                    this.Classes.Add(style);
            }
            else
            {
                if (this.Classes.Contains(style))
                    this.Classes.Remove(style);
            }
            
        }
        

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            using (LockManager.Instance.WriteLock())
            {
                // Ctrl or Meta (Cmd on macOS) makes this a multi-select click.
                bool multiple = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                ControlChangeContainer dmxIn = ApplicationController.GetInstance().Context.WEControls.ControlOfClass(typeof(ControlChangeContainer)) as ControlChangeContainer;
                // The position of this item in the container is what the selection command
                // receives, not the item itself.
                int index = dmxIn.SpecialCommands.IndexOf(this.specialCommand);


                var windowContext2 = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

                if (multiple)
                {
                    // A modifier-click on an item that is already selected sends the indexes of
                    // all selected items except this one. For example, with items 1, 3 and 4
                    // selected, a Ctrl-click on item 3 sends [1, 4] with true.
                    if (windowContext2.SelectedDMXInSpecialCommands.Contains(this.specialCommand))
                    {
                        List<int> indexes = new List<int>();

                        foreach (var x in windowContext2.SelectedDMXInSpecialCommands)
                        {
                            int index2 = dmxIn.SpecialCommands.IndexOf(x);
                            indexes.Add(index2);
                        }

                        indexes.Remove(index);

                        ApplicationController.GetInstance().ExecuteCommand(
                            new SelectDMXInSpecialCommand(indexes,
                                true), ActionKind.None, true, false);
                    }
                    else
                    {
                        // A modifier-click on an unselected item sends only its index, with false.
                        ApplicationController.GetInstance().ExecuteCommand(
                            new SelectDMXInSpecialCommand(index,
                                false), ActionKind.None, true, false);
                    }
                }
                else
                {
                    // A plain click sends only this item's index, with true.
                    ApplicationController.GetInstance().ExecuteCommand(
                        new SelectDMXInSpecialCommand(index,
                            true), ActionKind.None, true, false);
                }

                // Marking the press handled keeps it from bubbling to parent controls.
                e.Handled = true;
            }
        }
        

        private void commandComboBox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // While a command is being processed, selection changes are ignored, so changes
                // made during that processing do not submit another command.
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (this.specialCommand == null)
                    return;

                if (this.commandCombobox == null)
                    return;

                IEditCommand command = this.commandCombobox.SelectedItem as IEditCommand;

                if (command == null)
                    return;

                // Types are compared, not instances, so choosing the same kind of command keeps
                // the item's current command and its settings.
                if (this.specialCommand.Command.GetType() == command.GetType())
                    return;

                EditControls controls = ApplicationController.GetInstance().Context.WEControls;
                ControlChangeContainer dmxIn = controls.ControlOfClass(typeof(ControlChangeContainer)) as ControlChangeContainer;

                int index = dmxIn.SpecialCommands.IndexOf(this.specialCommand);

                // Both the item and the chosen combobox command are cloned, so the stored item
                // never shares the combobox's command instance.
                ControlConditionItem specialCommand = this.specialCommand.Clone();
                specialCommand.Command = command.Clone();
                ApplicationController.GetInstance().ExecuteCommand(
                    new ChangeDMXInSpecialCommand(index, specialCommand), ActionKind.None, true, false);
            }
        }

       

        private void conditionCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {

                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;
                if (this.specialCommand == null)
                    return;

                if (this.conditionCombobox == null)
                    return;

                ComboBoxItem item = this.conditionCombobox.SelectedItem as ComboBoxItem;

                if (item == null)
                    return;

                // Text other than the three labels below leaves the default ControlCondition
                // value.
                ControlCondition condition = default(ControlCondition);

                if (item.Content == "Less Than")
                {
                    condition = ControlCondition.Less;
                }
                else
                {
                    if (item.Content == "Equal")
                    {
                        condition = ControlCondition.Equal;
                    }
                    else
                    {
                        if (item.Content == "Greater Than")
                        {
                            condition = ControlCondition.Greatear;
                        }
                    }
                }

                EditControls controls = ApplicationController.GetInstance().Context.WEControls;
                ControlChangeContainer dmxIn = controls.ControlOfClass(typeof(ControlChangeContainer)) as ControlChangeContainer;

                int index = dmxIn.SpecialCommands.IndexOf(this.specialCommand);


                // The comparison is made after the mapping, so reselecting the current condition
                // submits nothing.
                if (condition == this.specialCommand.Condition)
                    return;

                ControlConditionItem specialCommand = this.specialCommand.Clone();
                specialCommand.Condition = condition;
                ApplicationController.GetInstance().ExecuteCommand(
                    new ChangeDMXInSpecialCommand(index, specialCommand), ActionKind.None, true, false);
            }
        }

        private void activeCheckbox_Checked(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (this.specialCommand == null)
                    return;

                EditControls controls = ApplicationController.GetInstance().Context.WEControls;
                ControlChangeContainer dmxIn = controls.ControlOfClass(typeof(ControlChangeContainer)) as ControlChangeContainer;

                int index = dmxIn.SpecialCommands.IndexOf(this.specialCommand);

                // Returns when the item is already enabled, so a Checked event that matches the
                // stored state submits nothing.
                if (this.specialCommand.IsEnabled)
                    return;

                var specialCommand = this.specialCommand.Clone();
                specialCommand.IsEnabled = activeCheckbox.IsChecked.Value;
                ApplicationController.GetInstance().ExecuteCommand(
                    new ChangeDMXInSpecialCommand(index, specialCommand), ActionKind.None, true, false);
            }
        }

        private void activeCheckbox_Unchecked(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (this.specialCommand == null)
                    return;

                EditControls controls = ApplicationController.GetInstance().Context.WEControls;
                ControlChangeContainer dmxIn = controls.ControlOfClass(typeof(ControlChangeContainer)) as ControlChangeContainer;

                int index = dmxIn.SpecialCommands.IndexOf(this.specialCommand);

                // Mirrors the Checked handler: it acts only when the stored item is currently
                // enabled.
                if (!this.specialCommand.IsEnabled)
                    return;

                var specialCommand = this.specialCommand.Clone();
                specialCommand.IsEnabled = activeCheckbox.IsChecked.Value;
                ApplicationController.GetInstance().ExecuteCommand(
                    new ChangeDMXInSpecialCommand(index, specialCommand), ActionKind.None, true, false);
            }
        }

        private void paramNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (this.specialCommand == null)
                    return;

                EditControls controls = ApplicationController.GetInstance().Context.WEControls;
                ControlChangeContainer dmxIn = controls.ControlOfClass(typeof(ControlChangeContainer)) as ControlChangeContainer;

                int index = dmxIn.SpecialCommands.IndexOf(this.specialCommand);


                // The cast truncates the decimal value toward zero. If the stored parameter is 12
                // and the new value is 12.7, the cast gives 12 and nothing is submitted.
                if ((int) e.NewValue.Value == this.specialCommand.Parameter)
                    return;

                var specialCommand = this.specialCommand.Clone();
                // Stores the same truncated integer that the comparison above used.
                specialCommand.Parameter = (int) e.NewValue.Value;
                ApplicationController.GetInstance().ExecuteCommand(
                    new ChangeDMXInSpecialCommand(index, specialCommand), ActionKind.None, true, false);
            }
        }

        private void dmxAddressNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (this.specialCommand == null)
                    return;

                EditControls controls = ApplicationController.GetInstance().Context.WEControls;
                ControlChangeContainer dmxIn = controls.ControlOfClass(typeof(ControlChangeContainer)) as ControlChangeContainer;

                int index = dmxIn.SpecialCommands.IndexOf(this.specialCommand);


                // The DMX address follows the same truncating cast and the same equality check as
                // the parameter handler.
                if ((int) e.NewValue.Value == this.specialCommand.DMXAddress)
                    return;

                var specialCommand = this.specialCommand.Clone();
                specialCommand.DMXAddress = (int) e.NewValue.Value;
                ApplicationController.GetInstance().ExecuteCommand(
                    new ChangeDMXInSpecialCommand(index, specialCommand), ActionKind.None, true, false);
            }
        }

        /// <summary>
        /// Toggles learning: if this item is not in the learning list, learning starts for it;
        /// otherwise StopLearningSpecialCommand is called with no item argument. The title swap
        /// then arrives through the learning-list Count subscription.
        /// </summary>
        private void learnButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {

                DmxProcess dmxProcess =
                    ApplicationController.GetInstance().ControlMachine.ProcessOfClass(typeof(DmxProcess))
                        as DmxProcess;


                if (!dmxProcess.LearningSpecialCommands.Contains(this.specialCommand))
                {
                    dmxProcess.StartLearningSpecialCommand(this.specialCommand);
                }
                else
                {
                    dmxProcess.StopLearningSpecialCommand();
                }

                // Refreshes the last opened window so that its controls reflect the new learning
                // state.
                ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
            }
        }

        /// <summary>
        /// Cycles the title Learning → Learning. → Learning.. → Learning... → Learning, one step
        /// per 250 ms tick, so a full cycle takes one second; any other text resets to "Learning".
        /// </summary>
        private void learningTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UiDispatcher.Post2(
                (state) =>
                {
                    if (this.learningButtonTitle.Text == "Learning")
                    {
                        this.learningButtonTitle.Text = "Learning.";
                        return;
                    }

                    if (this.learningButtonTitle.Text == "Learning.")
                    {
                        this.learningButtonTitle.Text = "Learning..";
                        return;
                    }

                    if (this.learningButtonTitle.Text == "Learning..")
                    {
                        this.learningButtonTitle.Text = "Learning...";
                        return;
                    }

                    this.learningButtonTitle.Text = "Learning";
                }, null);
        }
    }
}
