/*
 * Removes a set of notes by index from the MIDI device selected in the UI, then refreshes the
 * views. The constructor stores the indexes from highest to lowest. Copy and Clone copy the list
 * in that same order. Execute resolves the device from an open controls window, or else from the
 * new main window, removes each stored index in turn, and refreshes whichever UI is present.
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
    public sealed class RemoveMIDINote : IEditCommand
    {
        /// <summary>
        /// The list stays in descending order as long as it is filled through the constructor or
        /// Copy.
        /// </summary>
        private List<int> _indexes = new List<int>();

        public RemoveMIDINote()
        {
        }

        public RemoveMIDINote(List<int> p_indexes)
        {
            // Sorting from highest to lowest keeps the remaining indexes valid while removing. For
            // example, input [1, 4, 2] becomes [4, 2, 1], and removing 4 first leaves notes 2 and
            // 1 where they were. A duplicate index is stored twice and causes two removals.
            foreach (var i in p_indexes.OrderByDescending(o => o))
            {
                _indexes.Add(i);
            }
        }

        public override string TypeName => nameof(RemoveMIDINote);

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            _indexes.Clear();
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            RemoveMIDINote t = (RemoveMIDINote)c;
            // Copies the list in the order it is stored, so the descending order set by the
            // constructor carries over.
            foreach (int i in t._indexes)
            {
                _indexes.Add(i);
            }
        }

        public override IEditCommand Clone()
        {
            var newCom = new RemoveMIDINote();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            DALDAREL.GUI.DALDARELWindow w = p_scriptInterface.FindOpenedWindowByType(
                typeof(DALDAREL.GUI.Controls.ControlsWindow));

            EditControls options = p_scriptInterface.Workspace.WEControls;

            MidiDevice2 ctr = null;

            if (w != null)
            {
                ctr = w.WindowContext.SelMIDIDevice;
            }
            else if (p_scriptInterface.NewMainWindow != null)
            {
                ctr = p_scriptInterface.NewMainWindow.WindowContext.SelMIDIDevice;
            }

            // With an empty list, such as after the parameterless constructor or Clear, nothing is
            // removed, but the refresh below still runs.
            foreach (var i in _indexes)
            {
                ctr.RemoveNoteAt(i);
            }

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
