/*
 * Completes MIDI learn for one control change by writing a captured channel address onto it and
 * updating the learning controller. The command carries the control change's index and the
 * address. Copy and Clone duplicate the address. Execute looks up the control change on the device
 * selected in the controls window, falling back to the new main window. It assigns the address and
 * then either removes this control change from the learning targets or ends learning altogether.
 * ExecuteCore only refreshes the controls window and the active shell view.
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
    public sealed class LearnMIDIControlChange : IEditCommand
    {
        /// <summary>
        /// -1 means no control change index. Clear resets to it.
        /// </summary>
        private int _controlIndex = -1;
        private ChannelAddress _address = null;

        public LearnMIDIControlChange()
        {
        }

        /// <summary>
        /// p_deviceAddress is kept by reference. Only Copy duplicates it.
        /// </summary>
        public LearnMIDIControlChange(int p_index,
            ChannelAddress p_deviceAddress)
        {
            _controlIndex = p_index;
            _address = p_deviceAddress;
        }

        public override string TypeName => nameof(LearnMIDIControlChange);

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            _controlIndex = -1;
            _address = null;
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            // Throws InvalidCastException if c is not a LearnMIDIControlChange.
            LearnMIDIControlChange t = (LearnMIDIControlChange)c;
            _controlIndex = t._controlIndex;
            _address = t._address != null ?
                t._address.Duplicate() : null;
        }

        public override IEditCommand Clone()
        {
            var newCom = new LearnMIDIControlChange();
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

            // The index must be valid in the selected device's ControlChanges list.
            MidiControlChange m = ctr.ControlChanges[_controlIndex];
            // The stored address object itself is assigned, not a duplicate.
            m.Address = _address;

            LearningMidiController mIDIControl = p_scriptInterface.AppController.ControlMachine.GetControl(typeof(LearningMidiController))
                    as LearningMidiController;

            // With more than one control change still learning, only this one is dropped, and
            // learning continues for the rest. For example, a count of 3 removes m and leaves 2. A
            // count of 1 or 0 calls ClearLearning instead.
            if (mIDIControl.LearningControlChanges.Count > 1)
                mIDIControl.RemoveLearningControlTarget(m);
            else
                mIDIControl.ClearLearning();
        }

        /// <summary>
        /// Refreshes both UIs without touching any data, so the new address appears in the controls
        /// window and in the docked widgets.
        /// </summary>
        public override void ExecuteCore(ActionContext p_scriptInterface)
        {
            DALDAREL.GUI.DALDARELWindow w = p_scriptInterface.FindOpenedWindowByType(
                typeof(DALDAREL.GUI.Controls.ControlsWindow));
            if (w != null)
            {
                w.UpdateControls();
            }
            if (p_scriptInterface.NewMainWindow != null)
            {
                (p_scriptInterface.NewMainWindow.OwnerWindow as DALDAREL.GUI.NewDesign.Shell.ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
