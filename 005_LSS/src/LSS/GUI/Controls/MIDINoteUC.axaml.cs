/*
 * Displays and edits one MIDI note mapping: its channel, number, note on/off message, enabled
 * state, and the editor for its designation command. Each editing handler leaves the note itself
 * unchanged. It builds a new MidiNote from the old values plus the one changed field, then issues
 * ChangeMIDINote through ApplicationController, addressed by device index and note index. Pointer
 * presses issue SelectMIDINote commands, and the "selected" style class follows the window
 * context's selection. Learning state comes from LearningMidiController, and a 250 ms timer
 * animates dots on the learning label. Almost all work runs under the LockManager write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Timers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using LSS;
using LSS.GUI;
using LSS.Commands.Controls.MIDIs;
using FenbeRa.SystemUtils;
using ReactiveUI;


namespace LSS.GUI.Controls
{
    public partial class MIDINoteUC : ReactiveUserControl<ActionContext>
    {
        ///
        /// The MIDI note shown by this UC.
        ///
        public static readonly DirectProperty<MIDINoteUC, MidiNote?> NoteProperty =
            AvaloniaProperty.RegisterDirect<MIDINoteUC, MidiNote?>("MIDINote",
                o => o.Note,
                (o, v) => { using (LockManager.Instance.WriteLock()) { o.Note = v; } },
                null,
                BindingMode.OneWay,
                false);

        ///
        /// Timer for the learning animation
        ///
        Timer learningTimer = new Timer();

        ///
        /// Constructor
        ///
        public MIDINoteUC()
        {
            // InitializeComponent has to run first because UpdateControls uses commandPanel. Note
            // is still null here, so UpdateControls only clears the panel.
            this.InitializeComponent();
            UpdateControls();
            // This replaces the timer made by the field initializer. With a 250 ms interval, the
            // four label texts in learningTimer_Elapsed make one full cycle per second.
            // System.Timers.Timer raises Elapsed off the UI thread.
            learningTimer = new Timer(250);
            learningTimer.Elapsed += learningTimer_Elapsed;

            // These subscriptions are set up only when the control is activated, so they run after
            // the visual tree and this control's Note are in place.
            this.WhenActivated(disposable =>
            {
                var control = ApplicationController.GetInstance().ControlMachine.Retrieve(typeof(LearningMidiController)) as LearningMidiController;
                // WhenAnyValue also emits the current count once on subscribe, so the learning
                // display is correct right after activation. After that it fires on every change
                // to the number of learning notes.
                control.WhenAnyValue(x => x.LearningNotes.Count).Subscribe(x =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        var control = ApplicationController.GetInstance().ControlMachine.Retrieve(typeof(LearningMidiController)) as LearningMidiController;
                        // Play press animation
                        if (control.LearningNotes.Contains(Note))
                        {
                            // The Enabled check stops repeated count changes from restarting the
                            // timer or toggling the titles again while this note stays in the
                            // learning set.
                            if (!learningTimer.Enabled)
                            {

                                learningTimer.Start();
                                learnButtonTitle.IsVisible = false;
                                learningButtonTitle.IsVisible = true;
                            }
                        }
                        // Remove press animation
                        else
                        {
                            // Stopping the timer leaves learningButtonTitle at whatever dot stage
                            // it had reached. The next learning session continues the cycle from
                            // there.
                            learningTimer.Stop();
                            learnButtonTitle.IsVisible = true;
                            learningButtonTitle.IsVisible = false;
                        }
                    }
                });

                // cx is captured once at activation: the window context of the window that was
                // last opened at that moment. The selected style is refreshed each time its
                // SelectedMidiNotes count changes.
                var cx = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
                cx.WhenAnyValue(x => x.SelectedMidiNotes.Count).Subscribe(x =>
                    {
                        using (LockManager.Instance.WriteLock())
                        {
                            UpdateSelectedStyle();
                        }
                    });
            });
        }
        #region Properties

        ///
        /// Backing variable and property for the MIDI note of this UC.
        ///
        MidiNote? note;
        public MidiNote? Note
        {
            get { return note; }
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    // Returning early on the same note avoids subscribing to its Command again and
                    // rebuilding the command panel for nothing.
                    if (note == value)
                        return;

                    note = value;
                    SetAndRaise(NoteProperty, ref note, value);
                    if (note != null)
                    {
                        // WhenAnyValue emits the current Command right away, so UpdateControls
                        // runs once on subscribe. It runs again whenever the note's command is
                        // replaced, which rebuilds the command editor.
                        note.WhenAnyValue(x => x.Command).Subscribe((x) =>
                            {
                                // When the command changes, update the UI as necessary
                                using (LockManager.Instance.WriteLock())
                                {
                                    UpdateControls();
                                }
                            });
                    }
                    // The selected style depends on Note, so it is recomputed here as well as when
                    // the selection count changes.
                    UpdateSelectedStyle();
                    UpdateControls();
                }
            }
        }

        ///
        /// Get an easily accessible local var for the container of the note for this UC.
        ///
        public MidiDevice2 MIDIDevice
        {
            get
            {
                // Nothing is cached. Each access reads SelMIDIDevice from the last opened window's
                // context, so the handlers use whatever device is selected there at that moment.
                var context = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
                return context.SelMIDIDevice;
            }
        }
        #endregion
        #region Event Handlers

        ///
        /// Updates the GUI controls for this UC to reflect
        /// changes in the designation command.
        ///
        public void UpdateControls()
        {
            // Clear the command panel
            commandPanel.Children.Clear();

            // Bail if we don't have a command
            if (Note == null)
            {
                // With no note, the panel stays empty and no command UI is created.
                return;
            }
            var context = ApplicationController.GetInstance().Context;
            // Add the proper UC for the current command
            var UC = context.GetDesignationCommandUC(Note.Command, ActionKind.Edit);
            commandPanel.Children.Add(UC);
        }

        ///
        /// Updates the style of this UC if it is selected.
        ///
        void UpdateSelectedStyle()
        {
            // "selected" is added only if missing and removed only if present, so the class never
            // appears twice. A note not in the selection always ends up without it.
            var context = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
            var name = "selected";
            if (context.SelectedMidiNotes.Contains(Note))
            {
                if (!this.Classes.Contains(name))
                {
                    this.Classes.Add(name);
                }
                return;
            }

            if (this.Classes.Contains(name))
            {
                this.Classes.Remove(name);
            }  
        }
        ///
        /// Handles Selection
        ///
        protected override void OnPointerPressed(Avalonia.Input.PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            using (LockManager.Instance.WriteLock())
            {
                // Holding either Control or Meta turns the click into a toggle of this note within
                // the current selection.
                bool multiSelect =  (e.KeyModifiers &  KeyModifiers.Control) == KeyModifiers.Control 
                                    || (e.KeyModifiers &  KeyModifiers.Meta) == KeyModifiers.Meta;
                var weControl = ApplicationController.GetInstance().Context.WEControls;
                // n is this note's position in the selected device's Notes list. SelectMIDINote
                // works with these indexes, not with note objects.
                int n = this.MIDIDevice.Notes.IndexOf(this.Note);
                var context = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
                if (multiSelect)
                {
                    if (context.SelectedMidiNotes.Contains(Note))
                    {
                        // Deselect
                        List<int> selNotes=new List<int>(); 
                        // To deselect, every selected note is converted to its index, n is
                        // removed, and the remainder replaces the whole selection (second argument
                        // true). Example: selected indexes [1, 4, 6] and a Ctrl-click on index 4
                        // gives [1, 6].
                        foreach (var noteo in context.SelectedMidiNotes)
                        {	
                            var noten = this.MIDIDevice.Notes.IndexOf(noteo);
                            selNotes.Add(noten);
                        }
                        selNotes.Remove(n);
                        // The last two arguments of ExecuteCommand are the same true, false used
                        // for every command this control issues.
                        ApplicationController.GetInstance().ExecuteCommand(new SelectMIDINote(selNotes,true), ActionKind.None, true, false);
                    }
                    else
                    {
                        // Add selection
                        ApplicationController.GetInstance().ExecuteCommand(new SelectMIDINote(n,false), ActionKind.None, true, false);
                    }
                }
                else
                {
                    // Single mode, so clear existing selection
                    ApplicationController.GetInstance().ExecuteCommand(new SelectMIDINote(n,true), ActionKind.None, true, false);
                }
                // Marking the event handled stops the press from also being processed by parent
                // controls.
                e.Handled = true; 
            }
        }
        void commandComboBox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Selection changes that arrive while a command is being processed are ignored.
                // That way a command's own UI updates never issue a second command from inside the
                // first.
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }
                // Make sure everything is selected
                if (commandCombobox == null) return;
                // Only an IEditCommand selection is acted on. Any other item, or no selection,
                // leaves the note unchanged.
                if (commandCombobox.SelectedItem is not IEditCommand command)
                    return;

                // Check for same type as current command
                if (Note.Command.GetType() == command.GetType())
                    return;

                // Issue the change command
                var weControl=ApplicationController.GetInstance().Context.WEControls;
                var listIndex = weControl.MIDI.MidiDevices.IndexOf(this.MIDIDevice);
                var noteIndex = this.MIDIDevice.Notes.IndexOf(this.Note);
                // The new note keeps the address values, on-state and enabled flag. It takes a
                // clone of the chosen command, so the instance held by the combo box is not shared
                // with the note.
                var newNote = new MidiNote(new ChannelAddress(Note.Address.Channel, Note.Address.Number), Note.IsOn, Note.IsEnabled, command.Clone());

                // ChangeMIDINote finds the note by the device's position in MidiDevices and the
                // note's position in that device's Notes.
                ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDINote(listIndex, noteIndex, newNote), ActionKind.None, true, false);
            }
        }

        void midiNoteMsgCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }
                // Make sure everything is selected
                if (midiNoteMsgCombobox == null) return;
                // The message combo box holds ComboBoxItem entries, and the on/off choice is read
                // from the selected item's Content.
                if (midiNoteMsgCombobox.SelectedItem is not ComboBoxItem cbi)
                    return;

                // Figure out the selection
                bool newOnState = cbi.Content == "Note On";

                // Issue the change command
                var weControl=ApplicationController.GetInstance().Context.WEControls.MIDI;
                var listIndex = weControl.MidiDevices.IndexOf(this.MIDIDevice);
                var noteIndex = this.MIDIDevice.Notes.IndexOf(this.Note);

                // Check for no change
                if (newOnState == Note.IsOn)
                    return;

                // Only the on/off state differs. The address is reused, and the command is cloned
                // as in the other edits.
                var newNote = new MidiNote(Note.Address, newOnState, Note.IsEnabled, Note.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDINote(listIndex, noteIndex, newNote), ActionKind.None, true, false);
            }

        }

        /// <summary>
        /// Checked and Unchecked are handled separately. Each one only acts when the note's current
        /// IsEnabled state differs from the one the checkbox now shows.
        /// </summary>
        void activeCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }

                if (Note == null)
                    return;

                var weControl=ApplicationController.GetInstance().Context.WEControls;
                var listIndex = weControl.MIDI.MidiDevices.IndexOf(this.MIDIDevice);
                var noteIndex = this.MIDIDevice.Notes.IndexOf(this.Note);

                // Check for no change
                if (Note.IsEnabled)
                    return;

                // IsEnabled is taken from the checkbox, which is checked here, so the new note is
                // enabled.
                var newNote = new MidiNote(Note.Address, Note.IsOn, activeCheckbox.IsChecked.Value, Note.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDINote(listIndex, noteIndex, newNote), ActionKind.None, true, false);
            }
        }

        /// <summary>
        /// This mirrors activeCheckbox_Checked. It returns early when the note is already disabled,
        /// so setting the box to match the model issues no command.
        /// </summary>
        void activeCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                {
                    return;
                }

                if (Note == null)
                    return;

                var weControl=ApplicationController.GetInstance().Context.WEControls;
                var listIndex = weControl.MIDI.MidiDevices.IndexOf(this.MIDIDevice);
                var noteIndex = this.MIDIDevice.Notes.IndexOf(this.Note);

                // Check for no change
                if (!Note.IsEnabled)
                    return;

                // The checkbox is now unchecked, so the new note is created with IsEnabled false.
                var newNote = new MidiNote(Note.Address, Note.IsOn, activeCheckbox.IsChecked.Value, Note.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDINote(listIndex, noteIndex, newNote), ActionKind.None, true, false);
            }
        }

        void channelNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (Note == null)
                    return;

                var weControl=ApplicationController.GetInstance().Context.WEControls.MIDI;
                var listIndex = weControl.MidiDevices.IndexOf(this.MIDIDevice);
                var noteIndex = this.MIDIDevice.Notes.IndexOf(this.Note);

                // The new channel is the spinner's decimal value cast to int, so 3.0 gives channel
                // 3. The note number is carried over unchanged.
                var newNote = new MidiNote(new ChannelAddress(
                                               (int)e.NewValue.Value,
                                               Note.Address.Number),
                                           Note.IsOn,
                                           Note.IsEnabled,
                                           Note.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDINote(listIndex, noteIndex, newNote), ActionKind.None, true, false);
            }
        }
        void numberNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (Note == null)
                    return;

                var weControl=ApplicationController.GetInstance().Context.WEControls.MIDI;
                var listIndex = weControl.MidiDevices.IndexOf(this.MIDIDevice);
                var noteIndex = this.MIDIDevice.Notes.IndexOf(this.Note);

                // This is the same as the channel handler with the roles swapped: the channel is
                // kept and the number comes from the spinner.
                var newNote = new MidiNote(new ChannelAddress(
                                               Note.Address.Channel,
                                               (int)e.NewValue.Value),
                                           Note.IsOn,
                                           Note.IsEnabled,
                                           Note.Command.Clone());

                ApplicationController.GetInstance().ExecuteCommand(new ChangeMIDINote(listIndex, noteIndex, newNote), ActionKind.None, true, false);
            }
        }

        /// <summary>
        /// The learn button toggles learning for this note. The learning-notes count subscription
        /// then updates the title and starts or stops the timer.
        /// </summary>
        void learnButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                var control = ApplicationController.GetInstance().ControlMachine.Retrieve(typeof(LearningMidiController)) as LearningMidiController;
                // If already learning this note, remove the learning command
                if (control.LearningNotes.Contains(Note))
                {
                    // ClearLearning is called when this note is already being learned, so a second
                    // press ends learning.
                    control.ClearLearning();
                }
                else
                {
                    // Otherwise, set us to learn only this note
                    control.SetLearningNoteTarget(Note);
                }
                // And update the window
                ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
            }
        }

        /// <summary>
        /// Elapsed fires on a timer thread, so the label change is posted through
        /// UiDispatcher.Post2 instead of being done directly.
        /// </summary>
        void learningTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            UiDispatcher.Post2(state =>
            {
                // The text cycles "Learning" → "Learning." → "Learning.." → "Learning...". Any
                // other text, including "Learning...", falls through to reset it to "Learning".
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
            },null);
        }
        #endregion
    }
}
