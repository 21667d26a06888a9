/*
 * Dialog that lets the user pick a MIDI edit command, edit its parameters and add one or more
 * notes built from it to a MIDI device. The command being edited lives in the application
 * context's CommandForEdit, which the constructor seeds, the combo box replaces and UpdateControls
 * renders. The add button turns it into a single composite command that adds and selects the
 * notes. Both buttons clear CommandForEdit before closing the window.
 */
using System.Collections.Generic;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.Commands.Controls.MIDIs;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Controls
{
    /// <summary>
    /// Interaction logic for AddMIDINoteWindow.xaml
    /// </summary>
    public partial class AddMIDINoteWindow : DALDARELDialogWindow
    {
        MidiDevice2 midiDevice;
        public AddMIDINoteWindow()
            :base()
        {
            this.InitializeComponent(loadXaml: true);

            this.UpdateControls();
        }

        public AddMIDINoteWindow(MidiDevice2 midiDevice)
            :base()
        {
            this.midiDevice = midiDevice;

            // Seeds the shared command under edit with a Clone() of the first supported MIDI
            // command, before the XAML loads and UpdateControls reads it.
            ApplicationController.GetInstance().Context.CommandForEdit = ((IReadOnlyList<IEditCommand>)ApplicationController.GetInstance().Context.WEControls.MIDI.SupportedCommands)[0].Clone();

            this.InitializeComponent(loadXaml: true);

            this.UpdateControls();
        }

        public MidiDevice2 MIDIDevice
        {
            get => this.midiDevice;
        }

        public override IEditCommand Command
        {
            get => ApplicationController.GetInstance().Context.CommandForEdit;
        }

        // methods
        public void UpdateControls()
        {
            // Rebuilds the editor panel from scratch each time, so only the panel for the current
            // command is shown.
            this.commandPanel.Children.Clear();

            var ctx = ApplicationController.GetInstance().Context;
            var panel = ctx.GetEditInfo(
                ApplicationController.GetInstance().Context.CommandForEdit, 
                ActionKind.BeforeEdit);

            this.commandPanel.Children.Add(panel);            
        }

        private void commandComboBox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Returns early while the combo box field is still unset.
                if (this.commandCombobox == null)
                    return;


                var newCommand = this.commandCombobox.SelectedItem as IEditCommand;

                ApplicationController.GetInstance().Context.CommandForEdit = newCommand.Clone();

                this.UpdateControls();
            }
        }

       
        private void addButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
               
                var time = new ChannelAddress(1, 1);

                List<IEditCommand> commands = new List<IEditCommand>();

                // Casting the up-down value truncates it; a repeat of 0 adds no notes and selects
                // an empty list.
                int repeat = (int)this.repeatNumericUpDown.Value.Value;

                List<int> noteIndices = new List<int>();

                for (int i = 0; i < repeat; i++)
                {
                    var commandToAdd = ApplicationController.GetInstance().Context.CommandForEdit.Clone();

                    // Each copy's first parameter is offset by its loop index: a base of 60 with
                    // repeat 3 gives 60, 61 and 62.
                    commandToAdd[0] = ApplicationController.GetInstance().Context.CommandForEdit[0] + i;

                    commands.Add(new AddMIDINote(
                        new MidiNote(time, true, true, commandToAdd)));


                    // Predicts the new notes' positions as appended after the existing ones: with
                    // 10 notes, the indices are 10, 11 and 12.
                    noteIndices.Add(this.midiDevice.Notes.Count + i);
                }
                

                // Placed after every add command in the list, so selection targets the notes just
                // added.
                commands.Add(new SelectMIDINote(noteIndices, true));

                ApplicationController.GetInstance().ExecuteCommand(
                    new CompositeCommand(commands, true, "Add midi notes"), ActionKind.None, true, false);


                // Clears the shared edit command once the composite has been handed to
                // ExecuteCommand.
                ApplicationController.GetInstance().Context.CommandForEdit = null;
            }            

            this.Close();
        }

        private void closeButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                ApplicationController.GetInstance().Context.CommandForEdit = null;
            }

            this.Close();
        }
    }
}
