/*
 * Swaps one special command of the MIDI device selected in the UI for a stored one, then refreshes
 * the views. The command keeps a target index and a special command object. Copy and Clone
 * deep-copy that object through its Clone method. Execute takes the device from an open controls
 * window, or else from the new main window, and replaces the entry at the index with a new clone.
 * It then refreshes the controls window and the active shell view when each is present.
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
    public sealed class ChangeMIDISpecialCommand : IEditCommand
    {
        /// <summary>
        /// -1 marks an unset index, the same value Clear restores.
        /// </summary>
        private int _index = -1;
        private MidiSpecialCommand _specCommand = null;

        public ChangeMIDISpecialCommand()
        {
        }

        /// <summary>
        /// The special command is stored by reference. It is duplicated only in Copy and in
        /// Execute.
        /// </summary>
        public ChangeMIDISpecialCommand(int p_index,
            MidiSpecialCommand p_specCommand)
        {
            _index = p_index;
            _specCommand = p_specCommand;
        }

        public override string TypeName => nameof(ChangeMIDISpecialCommand);

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            _index = -1;
            _specCommand = null;
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            // The cast expects a ChangeMISpecialCommand source and throws InvalidCastException for
            // any other IEditCommand.
            ChangeMIDISpecialCommand t = (ChangeMIDISpecialCommand)c;
            _index = t._index;
            _specCommand = t._specCommand != null ?
                t._specCommand.Clone() : null;
        }

        public override IEditCommand Clone()
        {
            var newCom = new ChangeMIDISpecialCommand();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            DALDAREL.GUI.DALDARELWindow w = p_scriptInterface.FindOpenedWindowByType(
                typeof(DALDAREL.GUI.Controls.ControlsWindow));

            EditControls options = p_scriptInterface.Workspace.WEControls;

            MidiDevice2 ctr = null;

            // The controls window's selection takes precedence over the new main window's
            // selection.
            if (w != null)
            {
                ctr = w.WindowContext.SelMIDIDevice;
            }
            else if (p_scriptInterface.NewMainWindow != null)
            {
                ctr = p_scriptInterface.NewMainWindow.WindowContext.SelMIDIDevice;
            }

            // A fresh clone goes to the device on each run, so the command's own object is never
            // placed inside the device.
            ctr.ReplaceSpecialCommand(_index, _specCommand.Clone());

            // Both refreshes are independent checks, so when both UIs exist, both are refreshed.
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
