/*
 * Selects MIDI notes by index on the device currently selected in the UI. The command keeps the
 * indexes in the order given and a flag that chooses between SelectOnly and Select on the window
 * contexts. Copy and Clone copy both. Execute resolves the device from the last opened window, or
 * else from the new main window. It turns the indexes into note objects and applies that same list
 * to each UI context that exists, refreshing each one.
 */
using DALDAREL.Control.Objects;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DALDAREL.Data.Media;
using Newtonsoft.Json;
using PortAudioSharp;
using ReactiveUI;
using Spectra;
using System.Collections.Generic;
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
    public sealed class SelectMIDINote : IEditCommand
    {
        /// <summary>
        /// true calls SelectOnly, false calls Select. The field and Clear default to false, while
        /// both constructors default the flag to true.
        /// </summary>
        private bool _selectOnly = false;
        /// <summary>
        /// Indexes keep the order given. They are not sorted or deduplicated.
        /// </summary>
        private List<int> _indexes = new List<int>();

        public SelectMIDINote()
        {
        }

        public SelectMIDINote(int p_index,
            bool p_selectOnly = true)
        {
            _selectOnly = p_selectOnly;
            _indexes.Add(p_index);
        }

        public SelectMIDINote(List<int> p_indexes,
            bool p_selectOnly = true)
        {
            _selectOnly = p_selectOnly;
            foreach (var i in p_indexes)
            {
                _indexes.Add(i);
            }
        }

        public override string TypeName => nameof(SelectMIDINote);

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            _selectOnly = false;
            _indexes.Clear();
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            // The cast expects a SelectMIDINote, and any other command type throws
            // InvalidCastException.
            SelectMIDINote t = (SelectMIDINote)c;
            _selectOnly = t._selectOnly;

            foreach (int i in t._indexes)
            {
                _indexes.Add(i);
            }
        }

        public override IEditCommand Clone()
        {
            var newCom = new SelectMIDINote();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            List<MidiNote> notes =
                new List<MidiNote>();

            MidiDevice2 ctrMIDI = null;
            // The device source here is LastOpenedWindow, not a search for the controls window,
            // with the new main window as the fallback.
            if (p_scriptInterface.LastOpenedWindow != null)
            {
                ctrMIDI = p_scriptInterface.LastOpenedWindow.WindowContext.SelMIDIDevice;
            }
            else if (p_scriptInterface.NewMainWindow != null)
            {
                ctrMIDI = p_scriptInterface.NewMainWindow.WindowContext.SelMIDIDevice;
            }


            // If no device is found, notes stays empty and the selection call below still runs
            // with an empty list.
            if (ctrMIDI != null)
            {
                foreach (var i in _indexes)
                {
                    // Each index must be within the device's Notes, or the lookup throws.
                    notes.Add(ctrMIDI.Notes[i]);
                }
            }

            // The old-style context and the new WindowContext2 receive the same notes list. Each
            // UI that exists is updated.
            if (p_scriptInterface.LastOpenedWindow != null)
            {
                DALDAREL.GUI.WindowContext winContext = p_scriptInterface.LastOpenedWindow.WindowContext;
                if (_selectOnly)
                {
                    winContext.SelectOnly(notes);
                }
                else
                {
                    winContext.Select(notes);
                }

                p_scriptInterface.LastOpenedWindow.UpdateControls();
            }

            if (p_scriptInterface.NewMainWindow != null)
            {
                DALDAREL.GUI.NewDesign.WindowContext2 winContext = p_scriptInterface.NewMainWindow.WindowContext;
                if (_selectOnly)
                {
                    winContext.SelectOnly(notes);
                }
                else
                {
                    winContext.Select(notes);
                }

                (p_scriptInterface.NewMainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
