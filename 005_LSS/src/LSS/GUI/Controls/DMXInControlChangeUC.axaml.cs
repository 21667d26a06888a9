/*
 * An Avalonia user control that edits one DMX-input control change, a ClearCommandAction: its
 * enabled flag, its DMX address, and whether it is being learned. Edits never change the bound
 * action in place. Each handler builds a new ClearCommandAction with a cloned command and submits
 * it as a ChangeDMXInControl command, using the action's index in the ControlChangeContainer.
 * While the control is active, it watches the DMX process's learning list and switches between the
 * learn and learning titles, with a timer animating trailing dots. The setter and handlers hold
 * the LockManager write lock, and each edit handler returns early while a command is processing.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using LSS;
using LSS.Commands.Controls.DMXIns;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using FenbeRa.SystemUtils;
using System.Timers;
using NP.Ava.UniDock;
using FenbeRa.GUIUtils;

namespace LSS.GUI.Controls
{
    public partial class DMXInControlChangeUC : ReactiveUserControl<ActionContext>
    {
        private ClearCommandAction? controlChange;

        /// <summary>
        /// Registered under the name "DMXInControlChange" with one-way binding; the accessor setter
        /// also takes the write lock before assigning.
        /// </summary>
        public static readonly DirectProperty<DMXInControlChangeUC, ClearCommandAction?> ControlChangeProperty =
            AvaloniaProperty.RegisterDirect<DMXInControlChangeUC, ClearCommandAction?>(
                "DMXInControlChange", o => o.ControlChange, (o, v) => { using (LockManager.Instance.WriteLock()) o.ControlChange = v; }, defaultBindingMode: Avalonia.Data.BindingMode.OneWay, enableDataValidation: false);

        public ClearCommandAction? ControlChange 
        { 
            get  { return controlChange; } 

            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    // Assigning the same instance raises no change notification. A new instance
                    // raises one even when its fields are equal.
                    if (ReferenceEquals(controlChange, value))
                        return;

                    SetAndRaise(ControlChangeProperty, ref controlChange, value);
                }
            }
        }
        System.Timers.Timer learningTimer = new System.Timers.Timer();
        
        public DMXInControlChangeUC()
        {
            InitializeComponent();
            // The timer ticks every 250 ms. Its Elapsed event runs off the UI thread, so the
            // handler posts its text changes to the UI dispatcher.
            learningTimer = new System.Timers.Timer(250);
            learningTimer.Elapsed += learningTimer_Elapsed;
            
            this.WhenActivated((Action<IDisposable> disposable) =>
            {
                using (LockManager.Instance.WriteLock())
                {
                    var dmxProcess = (ApplicationController.GetInstance().ControlMachine.GetInputControlProcess(typeof(DmxProcess)) as DmxProcess);
                    // Reacts to the learning list's Count rather than its contents, so each add or
                    // clear in the DMX process re-checks this control.
                    dmxProcess.WhenAnyValue(x => x.LearningControlChanges.Count).Subscribe(x =>
                    {
                        using (LockManager.Instance.WriteLock())
                        {
                            if(dmxProcess.LearningControlChanges.Contains(this.controlChange))
                            {
                                // The Enabled check means later count changes while learning do
                                // not restart the timer or toggle the titles again.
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
                }
            });
        }

        public void UpdateControls()
        {
        }

        private void activeCheckbox_Checked(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if(ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (this.controlChange == null)
                    return;
                var controlChangeContainer = (ApplicationController.GetInstance().Context.WEControls.GetControl(typeof(ControlChangeContainer)) as ControlChangeContainer);
                var index = controlChangeContainer.ControlChanges.IndexOf(this.controlChange);

                // Acts only when the action is currently disabled, so a Checked event that matches
                // the existing state sends no command. For example, ticking the box while
                // IsEnabled is false submits a copy with IsEnabled true, the same address and a
                // cloned command.
                if (this.controlChange.IsEnabled)
                    return;

                var newControlChange = new ClearCommandAction(this.controlChange.DMXAddress,
                    this.activeCheckbox.IsChecked.Value, this.controlChange.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeDMXInControl(index, newControlChange), ActionKind.None, true, false);
            }
        }

        private void activeCheckbox_Unchecked(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if(ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (this.controlChange == null)
                    return;
                var controlChangeContainer = (ApplicationController.GetInstance().Context.WEControls.GetControl(typeof(ControlChangeContainer)) as ControlChangeContainer);
                var index = controlChangeContainer.ControlChanges.IndexOf(this.controlChange);

                // Mirrors the Checked handler: it acts only when the action is currently enabled,
                // and the new copy carries IsChecked, which is false.
                if (!this.controlChange.IsEnabled)
                    return;

                var newControlChange = new ClearCommandAction(this.controlChange.DMXAddress,
                    this.activeCheckbox.IsChecked.Value, this.controlChange.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeDMXInControl(index, newControlChange), ActionKind.None, true, false);
            }
        }

        private void dmxAddressNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if(ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (this.controlChange == null)
                    return;
                var controlChangeContainer = (ApplicationController.GetInstance().Context.WEControls.GetControl(typeof(ControlChangeContainer)) as ControlChangeContainer);
                var index = controlChangeContainer.ControlChanges.IndexOf(this.controlChange);

                // A cleared box or an unchanged address is ignored. For example, changing 12 to 13
                // submits a copy with address 13 and the same enabled flag.
                if (e.NewValue == null || (int)e.NewValue.Value == this.controlChange.DMXAddress)
                    return;

                // The decimal value is cast to int, which drops any fractional part: 12.7 becomes
                // 12.
                var newControlChange = new ClearCommandAction((int)e.NewValue.Value,
                   this.controlChange.IsEnabled, this.controlChange.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeDMXInControl(index, newControlChange), ActionKind.None, true, false);
            }
        }


        private void learnButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                DmxProcess dmxProcess = (ApplicationController.GetInstance().ControlMachine.GetInputControlProcess(typeof(DmxProcess)) as DmxProcess);

                // The button toggles learning. If this action is not being learned, it is added.
                // If it is, the whole learning list is cleared, not just this entry.
                if (!dmxProcess.LearningControlChanges.Contains(this.controlChange))
                    dmxProcess.AddLearningControlChange(this.controlChange);
                else
                    dmxProcess.ClearLearningControlChanges();

                // Refreshes the last opened window after the learning list changes.
                ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
            }
        }

        void learningTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            UiDispatcher.Post2((state) =>
            {
                // Cycles through "Learning", "Learning.", "Learning.." and "Learning...". Any
                // other text resets to "Learning", so one full cycle takes four ticks, about one
                // second.
                if (this.learningButtonTitle.Text == "Learning")
                    this.learningButtonTitle.Text = "Learning.";
                else if (this.learningButtonTitle.Text == "Learning.")
                    learningButtonTitle.Text = "Learning..";
                else if (learningButtonTitle.Text == "Learning..")
                    learningButtonTitle.Text = "Learning...";
                else
                    learningButtonTitle.Text = "Learning";
            }, null);
        }


    }
}
