/*
 * Edits one MIDI control-change entry of the selected device and runs MIDI learn mode for it. The
 * entry arrives through the two-way ControlChange direct property. The checkbox and spinner
 * handlers never change that entry in place. Each one builds a new MidiControlChange from the
 * current entry plus the edited value, finds the entry's position in the device's ControlChanges
 * list, and submits a ChangeMIDIControl command. The learn button toggles the entry as the
 * learning controller's target. A subscription to that controller swaps the button caption and
 * runs a timer that animates dots.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using LSS.Commands.Controls.MIDIs;
using FenbeRa.SystemUtils;
using ReactiveUI;
using Binding = Avalonia.Data.Binding;

namespace LSS.GUI.Controls;
#pragma warning disable CA2245
public partial class MIDIControlChangeUC : ReactiveUserControl<ActionContext>
{
    /// <summary>
    /// Drives the dot animation on the learning caption. Only the learning-list subscription starts
    /// or stops it.
    /// </summary>
    private System.Timers.Timer learningTimer = new System.Timers.Timer();

    public MIDIControlChangeUC()
    {
        InitializeComponent();

        // With 250 ms ticks, the four captions cycle once a second. A System.Timers.Timer raises
        // Elapsed on a thread-pool thread, so the handler posts its caption change through
        // UiDispatcher.
        learningTimer = new System.Timers.Timer(250);
        learningTimer.Elapsed += LearningTimer_Elapsed;

        this.WhenActivated((Action<IDisposable> disposable) =>
        {
            var learningController = ApplicationController.GetInstance().ControlMachine.Get(typeof(LearningMidiController)) as LearningMidiController;
                // WhenAnyValue emits the current count at once, so the caption matches the
                // learning state as soon as the control activates. After that it reacts only when
                // the count of LearningControlChanges changes.
                learningController.WhenAnyValue(x => x.LearningControlChanges.Count)
                .Subscribe(x =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        LearningMidiController activeMidiSource =
                            (ApplicationController.GetInstance().ControlMachine.Get(typeof(LearningMidiController)) as LearningMidiController)!;

                        // Checking Enabled first keeps repeated notifications from restarting a
                        // timer that is already running. When this entry is no longer a target,
                        // the timer stops and the plain caption comes back.
                        if (activeMidiSource.LearningControlChanges.Contains(this.ControlChange))
                        {
                            if (!this.learningTimer.Enabled)
                            {
                                this.learningTimer.Start();
                                this.learnButtonTitle.IsVisible = false;
                                this.learningButtonTitle.IsVisible = true;
                            }
                        }
                        else
                        {
                            this.learningTimer.Stop();
                            this.learnButtonTitle.IsVisible = true;
                            this.learningButtonTitle.IsVisible = false;
                        }
                    }
                });
        });
    }

    /// <summary>
    /// The property is registered under the name "MIDIControlChange", which differs from the CLR
    /// property name. It binds two-way by default, and its setter goes through ControlChange under
    /// the write lock.
    /// </summary>
    public static readonly DirectProperty<MIDIControlChangeUC, MidiControlChange?> ControlChangeProperty =
        AvaloniaProperty.RegisterDirect<MIDIControlChangeUC, MidiControlChange?>("MIDIControlChange",
            o => o.ControlChange,
            (o, v) =>
            {
                using (LockManager.Instance.WriteLock())
                {
                    o.ControlChange = v;
                }
            },
            defaultBindingMode: BindingMode.TwoWay);

    private MidiControlChange? controlChange = null;

    public MidiControlChange? ControlChange
    {
        get
        {
            return controlChange;
        }
        set
        {
            using (LockManager.Instance.WriteLock())
            {
                // An equal value returns early, so SetAndRaise raises no change notification for
                // it.
                if (controlChange == value)
                {
                    return;
                }

                SetAndRaise(ControlChangeProperty, ref controlChange, value);
            }
        }
    }

    public MidiDevice2? MIDIDevice
    {
        get
        {
            // The device is looked up again on every read, from the window context of the last
            // opened window.
            WindowContext windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
            return windowContext.SelMIDIDevice;
        }
    }

    public void UpdateControls()
    {
    }

    private void activeCheckbox_Checked(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // While a command is being processed, these handlers return. This keeps control
            // updates that happen during the command from submitting another ChangeMIDIControl.
            if (ApplicationController.GetInstance().CommandIsProcessing)
            {
                return;
            }

            if (controlChange == null)
            {
                return;
            }

            var wEControls = ApplicationController.GetInstance().Context.WEControls;

            // ChangeMIDIControl takes this index together with the replacement entry.
            int index = MIDIDevice.ControlChanges.IndexOf(controlChange);

            // This handler only ever enables an entry. If the entry is already enabled, a Checked
            // event that merely mirrors the stored state issues no command.
            if (controlChange.IsEnabled == true)
            {
                return;
            }

            ChannelAddress addressEntry = controlChange.Address;
            bool enabled = activeCheckbox.IsChecked.Value;

            // The replacement gets its own Clone of the command rather than the old entry's
            // instance. It keeps the address and takes its enabled flag from the checkbox.
            MidiControlChange newChange = new MidiControlChange(addressEntry, enabled, controlChange.Command.Clone());
            ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDIControl(index,
                newChange), ActionKind.None, true, false);
        }
    }

    private void activeCheckbox_Unchecked(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
            {
                return;
            }

            if (controlChange == null)
            {
                return;
            }

             var wEControls = ApplicationController.GetInstance().Context.WEControls;

             int index = MIDIDevice.ControlChanges.IndexOf(controlChange);

             // This mirrors the Checked handler: only an enabled entry produces a command that
             // disables it.
             if (controlChange.IsEnabled == false)
             {
                 return;
             }

             ChannelAddress addressEntry = controlChange.Address;
             bool enabled = activeCheckbox.IsChecked.Value;

             MidiControlChange newChange = new MidiControlChange(addressEntry, enabled, controlChange.Command.Clone());
             ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDIControl(index,
                 newChange), ActionKind.None, true, false);
        }
    }

    private void channelNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
            {
                return;
            }

            if (controlChange == null)
            {
                return;
            }

            if (e.NewValue == null)
            {
                return;
            }

            var wEControls = ApplicationController.GetInstance().Context.WEControls;

            int index = MIDIDevice.ControlChanges.IndexOf(controlChange);

            // Only the channel changes and the number is kept. For example, address (1, 7) with
            // the spinner set to 3 becomes (3, 7). The int cast drops any fractional part of the
            // decimal value.
            ChannelAddress newAddressEntry = new ChannelAddress((int)(e.NewValue.Value), controlChange.Address.Number);
            bool enabled = controlChange.IsEnabled;

            MidiControlChange newChange = new MidiControlChange(newAddressEntry, enabled, controlChange.Command.Clone());
            ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDIControl(index,
                newChange), ActionKind.None, true, false);

        }
    }

    private void numberNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock()) { 
            if (ApplicationController.GetInstance().CommandIsProcessing)
            {
                return;
            }

            if (controlChange == null)
            {
                return;
            }

            if (e.NewValue == null)
            {
                return;
            }

            var wEControls = ApplicationController.GetInstance().Context.WEControls;

            int index = MIDIDevice.ControlChanges.IndexOf(controlChange);

            // Only the number changes and the channel is kept. For example, address (1, 7) with
            // the spinner set to 12 becomes (1, 12).
            ChannelAddress newAddressEntry = new ChannelAddress(controlChange.Address.Channel, (int)(e.NewValue.Value));
            bool enabled = controlChange.IsEnabled;

            MidiControlChange newChange = new MidiControlChange(newAddressEntry, enabled, controlChange.Command.Clone());
            ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDIControl(index,
                newChange), ActionKind.None, true, false);

        }
    }

    private void learnButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            LearningMidiController activeMidiSource =
                (ApplicationController.GetInstance().ControlMachine.Get(typeof(LearningMidiController)) as LearningMidiController)!;

            // Clicking toggles learning. If this entry is already a target, all learning is
            // cleared; otherwise the entry becomes the learning target. The subscription above
            // then reacts to the change in the list count and updates the caption.
            if (activeMidiSource.LearningControlChanges.Contains(controlChange))
            {
                activeMidiSource.ClearLearning();
            }
            else
            {
                activeMidiSource.SetLearningTarget(controlChange);
            }

            // Refreshes the controls of the last opened window after the learning target changes.
            ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
        }
    }

    /// <summary>
    /// Each tick advances the caption one step: Learning, Learning., Learning.., Learning..., then
    /// back to Learning. Any other text also falls through to "Learning".
    /// </summary>
    private void LearningTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        UiDispatcher.Post2(x =>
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
#pragma warning restore CA2245
