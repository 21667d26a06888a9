/*
 * Shows and edits one MIDI special command of the MIDI device selected in the last opened window.
 * Each edit handler clones the bound command, changes the clone and sends it through
 * ApplicationController.ExecuteCommand as a ChangeMIDISpecialCommand, keyed by the command's
 * position in MIDIDevice.SpecialCommands; pointer presses send SelectMIDISpecialCommand instead.
 * ReactiveUI subscriptions keep the view in step with outside changes: a new inner Command
 * rebuilds the edit panel, a change in the window's selection count updates the "selected" style
 * class, and a change in the learning controller's list starts or stops a timer that animates the
 * learning title. Handlers and callbacks that touch shared state take a LockManager write lock
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive;
using System.Timers;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.ReactiveUI;
using LSS.Commands;
using LSS.Commands.Controls.MIDIs;
using LSS.Data.Controls;
using FenbeRa.SystemUtils;
using ReactiveUI;

namespace LSS.GUI.Controls;

public partial class MIDISpecialCommandUC : ReactiveUserControl<ActionContext>
{
    /// <summary>
    /// Backing field for SpecialCommand; null means no command is bound and the edit panel stays
    /// empty.
    /// </summary>
    private MidiSpecialCommand? specialCommand;
    /// <summary>
    /// Replaced in the constructor by a 250 ms timer that drives the learning animation.
    /// </summary>
    private System.Timers.Timer learningTimer = new();

    /// <summary>
    /// Registered under the name "MIDINote" and two-way by default; the property setter takes the
    /// write lock before it forwards to the CLR setter.
    /// </summary>
    public static readonly DirectProperty<MIDISpecialCommandUC, MidiSpecialCommand?> SpecialCommandProperty =
        AvaloniaProperty.RegisterDirect<
            MIDISpecialCommandUC, MidiSpecialCommand?>
            (
                "MIDINote",
                o => o.SpecialCommand,
                (o, v) =>
                {
                    using DisposableLock2 lockObj = LockManager.Instance.WriteLock();

                    o.SpecialCommand = v;
                },
                unsetValue: null,
                defaultBindingMode: BindingMode.TwoWay
            );

    public MidiSpecialCommand? SpecialCommand
    {
        get
        {
            return specialCommand;
        }
        set
        {
            using DisposableLock2 @lock = LockManager.Instance.WriteLock();

            // Setting the same instance again returns here, so no second subscription is added and
            // the panel is not rebuilt.
            if (specialCommand == value)
                return;

            specialCommand = value;
            SetAndRaise(SpecialCommandProperty, ref specialCommand, value);

            // When the inner Command is replaced, for example after the command combobox sends a
            // change, the edit panel is rebuilt for the new command.
            specialCommand?.WhenAnyValue(x => x.Command).Subscribe(x =>
            {
                using DisposableLock2 innerLock = LockManager.Instance.WriteLock();

                UpdateControls();
            });

            // The style and panel are refreshed right away for the newly bound command, whatever
            // the subscription does.
            UpdateSelectedStyle();
            UpdateControls();
        }
    }


    /// <summary>
    /// Looked up on every access, so it follows whichever window was opened last and the MIDI
    /// device selected there.
    /// </summary>
    public MidiDevice2? MIDIDevice => ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext.SelMIDIDevice;


    /// <summary>
    /// The panel is cleared first, so it holds at most one child view; with no bound command it is
    /// left empty.
    /// </summary>
    public void UpdateControls()
    {
        commandPanel.Children.Clear();

        if (specialCommand is null)
            return;

        ActionContext lssContext = ApplicationController.GetInstance().Context;
        // The context chooses the edit view that matches the command's concrete Command.
        UserControl content = lssContext.GetMIDICommandViewUC(specialCommand.Command, ActionKind.Edit);

        commandPanel.Children.Add(content);
    }


    /// <summary>
    /// Adds or removes the "selected" class; the Contains checks mean repeated calls leave the
    /// class list unchanged.
    /// </summary>
    private void UpdateSelectedStyle()
    {
        const string selected = "selected";
        WindowContext window =
            ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

        if (window.SelectedMidiSpecialCommands.Contains(specialCommand))
        {
            if (!Classes.Contains(selected))
                Classes.Add(selected);
        }
        else
        {
            if (Classes.Contains(selected))
                Classes.Remove(selected);
        }
    }


    /// <summary>
    /// A click with Control or Meta toggles this command within the selection; a plain click sends
    /// only this command's index with true.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        // Meta is accepted alongside Control, so the Command key also works as the toggle modifier
        // on macOS.
        bool ctrl = (e.KeyModifiers & KeyModifiers.Control) ==
            KeyModifiers.Control ||
            (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

        _ = e.KeyModifiers;
        _ = ApplicationController.GetInstance().Context.WEControls.MIDI;
        int index = MIDIDevice.SpecialCommands.IndexOf(specialCommand);

        WindowContext window =
            ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

        // Example: commands at indexes 0, 2 and 5 are selected and this one is at 2; a ctrl-click
        // collects [0, 2, 5], removes 2 and sends [0, 5] with true.
        if (ctrl)
        {
            if (window.SelectedMidiSpecialCommands.Contains(specialCommand))
            {
                List<int> indexes = new();

                foreach (var command in window.SelectedMidiSpecialCommands)
                {
                    int i = MIDIDevice.SpecialCommands.IndexOf(command);
                    indexes.Add(i);
                }

                // Removes only the first entry equal to this command's index.
                indexes.Remove(index);

                ApplicationController.GetInstance().ExecuteCommand(
                    new SelectMIDISpecialCommand(indexes, true), ActionKind.None, true, false);
            }
            else
            {
                // A ctrl-click on an unselected command sends its single index with false.
                ApplicationController.GetInstance().ExecuteCommand(
                    new SelectMIDISpecialCommand(index, false), ActionKind.None, true, false);
            }
        }
        else
        {
            ApplicationController.GetInstance().ExecuteCommand(
                new SelectMIDISpecialCommand(index, true), ActionKind.None, true, false);
        }

        // Marking the event handled keeps the press from bubbling to parent controls.
        e.Handled = true;
    }


    /// <summary>
    /// Returns when the command is already enabled, so a Checked event raised while the checkbox
    /// merely mirrors the model sends no command.
    /// </summary>
    private void activeCheckbox_Checked(object? sender, RoutedEventArgs args)
    {
        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        if (specialCommand is null)
            return;

        _ = ApplicationController.GetInstance().Context.WEControls.MIDI;
        int index = MIDIDevice.SpecialCommands.IndexOf(specialCommand);

        if (specialCommand.IsEnabled)
            return;

        MidiSpecialCommand command = specialCommand.Clone();
        // Inside the Checked handler IsChecked is true, so the clone becomes enabled.
        command.IsEnabled = activeCheckbox.IsChecked!.Value;
        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeMIDISpecialCommand(index, command), ActionKind.None, true, false);
    }


    private void activeCheckbox_Unchecked(object? sender, RoutedEventArgs args)
    {
        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        if (specialCommand is null)
            return;

        _ = ApplicationController.GetInstance().Context.WEControls.MIDI;
        int index = MIDIDevice.SpecialCommands.IndexOf(specialCommand);

        // Mirrors the Checked handler: only an enabled command issues a change when the box is
        // unchecked.
        if (!specialCommand.IsEnabled)
            return;

        MidiSpecialCommand command = specialCommand.Clone();
        command.IsEnabled = activeCheckbox.IsChecked!.Value;
        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeMIDISpecialCommand(index, command), ActionKind.None, true, false);
    }


    /// <summary>
    /// Picking an item of the same type as the current inner command sends nothing, so reselecting
    /// a type keeps its settings.
    /// </summary>
    private void commandComboBox_OnSelected(object sender,
        SelectionChangedEventArgs e)
    {
        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        if (commandCombobox is null)
            return;

        IEditCommand? selected =
            commandCombobox.SelectedItem as IEditCommand;

        if (selected is null)
            return;

        if (specialCommand.Command.GetType() == selected.GetType())
            return;

        _ = ApplicationController.GetInstance().Context.WEControls.MIDI;
        int index = MIDIDevice.SpecialCommands.IndexOf(specialCommand);

        MidiSpecialCommand command = specialCommand.Clone();
        // The selected item is cloned before it is stored in the new command rather than assigned
        // directly.
        command.Command = selected.Clone();
        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeMIDISpecialCommand(index, command), ActionKind.None, true, false);
    }


    private void conditionCombobox_OnSelected(object? sender,
        SelectionChangedEventArgs e)
    {
        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        if (conditionCombobox is null)
            return;

        ComboBoxItem? box =
            conditionCombobox.SelectedItem as ComboBoxItem;

        if (box is null)
            return;

        // Starts at 0; the item texts "Less Than", "Equal" and "Greater Than" map to the three
        // conditions, and any other text keeps 0.
        ControlCondition condition = 0;

        if (box.Content == "Less Than")
            condition = ControlCondition.Less;
        else if (box.Content == "Equal")
            condition = ControlCondition.Equal;
        else if (box.Content == "Greater Than")
            condition = ControlCondition.Greatear;

        int index = MIDIDevice.SpecialCommands.IndexOf(specialCommand);

        // An unchanged condition sends no command.
        if (condition == specialCommand.Condition)
            return;

        MidiSpecialCommand command = specialCommand.Clone();
        command.Condition = condition;
        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeMIDISpecialCommand(index, command), ActionKind.None, true, false);
    }


    private void paramNumericUpDown_ValueChanged(object? sender,
        NumericUpDownValueChangedEventArgs e)
    {
        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        // While a command is being executed, value changes are ignored, so spinner updates made
        // during that time issue no further command.
        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        if (specialCommand is null)
            return;

        _ = ApplicationController.GetInstance().Context.WEControls.MIDI;
        int index = MIDIDevice.SpecialCommands.IndexOf(specialCommand);

        // The decimal is truncated toward zero, so 3.7 compares and stores as 3; an equal value
        // sends nothing.
        if ((int) e.NewValue!.Value == specialCommand.Parameter)
            return;

        MidiSpecialCommand command = specialCommand.Clone();
        command.Parameter = (int) e.NewValue!.Value;

        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeMIDISpecialCommand(index, command), ActionKind.None, true, false);
    }


    private void channelNumericUpDown_ValueChanged(object? sender,
        NumericUpDownValueChangedEventArgs e)
    {
        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        if (specialCommand is null)
            return;

        _ = ApplicationController.GetInstance().Context.WEControls.MIDI;
        int index = MIDIDevice.SpecialCommands.IndexOf(specialCommand);

        // Unlike the parameter handler, there is no equality check here, so every value change
        // sends a ChangeMIDISpecialCommand.
        MidiSpecialCommand command = specialCommand.Clone();
        command.Address.Channel = (int) e.NewValue!.Value;

        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeMIDISpecialCommand(index, command), ActionKind.None, true, false);
    }


    private void numberNumericUpDown_ValueChanged(object? sender,
        NumericUpDownValueChangedEventArgs e)
    {
        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        if (specialCommand is null)
            return;

        _ = ApplicationController.GetInstance().Context.WEControls.MIDI;
        int index = MIDIDevice.SpecialCommands.IndexOf(specialCommand);

        MidiSpecialCommand command = specialCommand.Clone();
        command.Address.Number = (int) e.NewValue!.Value;

        ApplicationController.GetInstance().ExecuteCommand(
            new ChangeMIDISpecialCommand(index, command), ActionKind.None, true, false);
    }


    /// <summary>
    /// At this point no command is bound, so UpdateControls only clears the panel.
    /// </summary>
    public MIDISpecialCommandUC()
    {
        InitializeComponent();
        UpdateControls();

        learningTimer = new System.Timers.Timer(250);
        learningTimer.Elapsed += learningTimer_Elapsed;

        this.WhenActivated(
            disposable =>
            {
                // The subscriptions below are set up each time the control is activated.
                LearningMidiController controllerManager =
                    (ApplicationController.GetInstance().ControlMachine
                        .GetController(typeof(LearningMidiController)) as
                        LearningMidiController)!;

                // Runs whenever the number of commands being learned changes and checks whether
                // this control's command is among them.
                controllerManager.WhenAnyValue(x =>
                        x.LearningSpecialCommands.Count)
                    .Subscribe(x =>
                    {
                        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

                        LearningMidiController manager =
                            (ApplicationController.GetInstance().ControlMachine
                                .GetController(typeof(LearningMidiController)) as
                                LearningMidiController)!;

                        if (manager.LearningSpecialCommands.Contains(
                            specialCommand))
                        {
                            // The timer is started only when it is not already running, so further
                            // count changes do not reset the animation.
                            if (learningTimer.Enabled == false)
                            {
                                learningTimer.Start();
                                learnButtonTitle.IsVisible = false;
                                learningButtonTitle.IsVisible = true;
                            }
                        }
                        else
                        {
                            // When this command is not being learned, the timer stops and the
                            // plain learn title is shown again.
                            learningTimer.Stop();
                            learnButtonTitle.IsVisible = true;
                            learningButtonTitle.IsVisible = false;
                        }
                    });

                WindowContext window =
                    ApplicationController.GetInstance().Context.LastOpenedWindow
                        .WindowContext;

                // Any change in the number of selected commands recomputes this control's selected
                // style.
                window.WhenAnyValue(x => x.SelectedMidiSpecialCommands.Count)
                    .Subscribe(x =>
                    {
                        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

                        UpdateSelectedStyle();
                    });
            });
    }

    /// <summary>
    /// The Elapsed event of System.Timers.Timer is raised on a thread-pool thread, so the text
    /// change is posted to the UI thread.
    /// </summary>
    private void learningTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        UiDispatcher.Post2(
            o =>
            {
                // The title cycles "Learning", "Learning.", "Learning..", "Learning..." and back;
                // at 250 ms per step, one cycle takes one second, and any other text resets it to
                // "Learning".
                if (learningButtonTitle.Text == "Learning")
                {
                    learningButtonTitle.Text = "Learning.";
                }
                else if (learningButtonTitle.Text == "Learning.")
                {
                    learningButtonTitle.Text = "Learning..";
                }
                else if (learningButtonTitle.Text == "Learning..")
                {
                    learningButtonTitle.Text = "Learning...";
                }
                else
                {
                    learningButtonTitle.Text = "Learning";
                }
            }, null);
    }


    /// <summary>
    /// Toggles learning: if this command is being learned, ClearLearning is called on the
    /// controller; otherwise this command becomes the learning target.
    /// </summary>
    private void learnButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using DisposableLock2 @lock = LockManager.Instance.WriteLock();

        LearningMidiController controllerManager =
            (ApplicationController.GetInstance().ControlMachine
                .GetController(typeof(LearningMidiController)) as
                LearningMidiController)!;

        if (controllerManager.LearningSpecialCommands.Contains(
            specialCommand))
        {
            controllerManager.ClearLearning();
        }
        else
        {
            controllerManager.SetLearningSpecialTarget(specialCommand);
        }

        // The last opened window refreshes its controls after the learning state changes.
        ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
    }
}
