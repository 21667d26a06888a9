/*
 * Replaces one note of the MIDI device selected in the UI with a stored note, then refreshes the
 * controls views. The command holds an index and a note. Copy and Clone make a deep copy of that
 * note, so a clone never shares the note object with its source. Execute finds the device through
 * the controls window if one is open, otherwise through the new main window. It then swaps in a
 * fresh clone of the note and refreshes whichever of the two UIs exists.
 */
using DALDAREL.Control.Objects;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DALDAREL.Data.Media;
using Newtonsoft.Json;
using PortAudioSharp;
using ReactiveUI;
using Spectra;
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using FenbeRa;
using System.Net.Sockets;
using System.Reactive;
using DALDAREL.Scripting;
using static DALDAREL.RenderManager;
using Avalonia.Controls;
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;
using DALDAREL.Commands.Base;
using DALDAREL.Data.Controls;

namespace DALDAREL.Commands.Controls.MIDIs
{
    public sealed class ChangeMIDINote : IEditCommand
    {
        /// <summary>
        /// -1 means no note index has been set, and Clear puts it back.
        /// </summary>
        private int _index = -1;
        private MidiNote _midiNote = null;

        public ChangeMIDINote()
        {
        }

        /// <summary>
        /// The note is kept by reference here. Cloning happens only in Copy and when Execute hands
        /// the note to the device.
        /// </summary>
        public ChangeMIDINote(int p_deviceIndex, int p_index, MidiNote p_midiNote)
        {
            _index = p_index;
            _midiNote = p_midiNote;
        }

        public override string TypeName => nameof(ChangeMIDINote);

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            _index = -1;
            _midiNote = null;
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            // The cast assumes c is a ChangeMIDINote. Any other command type throws
            // InvalidCastException.
            ChangeMIDINote t = (ChangeMIDINote)c;
            _index = t._index;
            _midiNote = t._midiNote != null ?
                t._midiNote.Clone() : null;
        }

        public override IEditCommand Clone()
        {
            var newCom = new ChangeMIDINote();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            DALDAREL.GUI.DALDARELWindow w = p_scriptInterface.FindOpenedWindowByType(
                typeof(DALDAREL.GUI.Controls.ControlsWindow));

            EditControls options = p_scriptInterface.Workspace.WEControls;

            MidiDevice2 ctr = null;

            // An open controls window wins. The new main window's selected device is used only
            // when no controls window is found.
            if (w != null)
            {
                ctr = w.WindowContext.SelMIDIDevice;
            }
            else if (p_scriptInterface.NewMainWindow != null)
            {
                ctr = p_scriptInterface.NewMainWindow.WindowContext.SelMIDIDevice;
            }

            // The device always gets a clone, never _midiNote itself, so running Execute again
            // still replaces with an equal but separate note.
            ctr.ReplaceNote(_index, _midiNote.Clone());

            if (w != null)
            {
                w.UpdateControls();
            }
            if (p_scriptInterface.NewMainWindow != null)
            {
                (p_scriptInterface.NewMainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
