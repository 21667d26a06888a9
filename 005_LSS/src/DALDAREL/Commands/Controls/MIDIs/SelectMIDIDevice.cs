/*
 * Selects a MIDI device by index in the open UI, and index -1 clears the selection. The index is
 * exposed through MIDIIndex, with change notifications, and through a one-based MIDIIndexPlusOne.
 * FindIndex and TestOption read and write it as sub-parameter 0. GenerateDescription builds a
 * label from the device's name, or "Unselect MIDI" for -1. Execute writes the index into the last
 * opened window's context and the new main window's context and refreshes each of them.
 */
using DALDAREL.Control.Objects;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DALDAREL.Data.Media;
using Newtonsoft.Json;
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
using DALDAREL.GUI;
using DALDAREL.GUI.NewDesign.MainWindow;
using DALDAREL.GUI.NewDesign.Shell;
using DALDAREL.Commands.Base;
using DALDAREL.Data.Controls;

namespace DALDAREL.Commands.Controls.MIDIs
{
    public sealed class SelectMIDIDevice : IEditCommand
    {
        /// <summary>
        /// -1 means no device is selected. Clear and the parameterless constructor leave it there.
        /// </summary>
        private int _midiIndex = -1;

        public SelectMIDIDevice()
        {
        }

        public SelectMIDIDevice(int p_midiIndex)
        {
            _midiIndex = p_midiIndex;
        }

        public override string TypeName => nameof(SelectMIDIDevice);

        public override string DisplayName => "Select MIDI device";

        public override ActionKind ActionType => ActionKind.Select;

        public int MIDIIndex
        {
            get
            {
                return _midiIndex;
            }
            set
            {
                // An unchanged value returns early, so no change notifications are raised.
                if (_midiIndex == value)
                    return;
                else
                {
                    _midiIndex = value;
                    this.RaisePropertyChanged(nameof(MIDIIndex));
                    // MIDIIndexPlusOne is derived from the index, so it is notified together with
                    // MIDIIndex.
                    this.RaisePropertyChanged(nameof(MIDIIndexPlusOne));
                }
            }
        }

        /// <summary>
        /// One-based form of the index. For example, index 0 gives 1, and the unselected value -1
        /// gives 0.
        /// </summary>
        public int MIDIIndexPlusOne => _midiIndex + 1;

        public override int FindIndex(int index)
        {
            // Only sub-parameter 0 exists, and it maps to the device index. Every other
            // sub-parameter reports -1.
            return index == 0 ? _midiIndex : -1;
        }

        public override bool TestOption(int subParam, int value)
        {
            // Sub-parameter 0 writes through MIDIIndex, so the change notifications fire. Any
            // other sub-parameter is rejected with false.
            if (subParam == 0)
            {
                MIDIIndex = value;
                return true;
            }

            return false;
        }

        public override string GenerateDescription(
            ActionContext p_scriptInterface)
        {
            if (_midiIndex == -1)
            {
                return "Unselect MIDI";
            }

            EditControls options = p_scriptInterface.WEControls;
            MidiControlSet device = options.MIDI;
            // Any index other than -1 must be a valid position in MidiDevices, or the lookup
            // throws.
            var dev = device.MidiDevices[_midiIndex];
            return "Select MIDI for " + dev.Name;
        }

        public override void Clear()
        {
            _midiIndex = -1;
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            SelectMIDIDevice t = (SelectMIDIDevice)c;
            _midiIndex = t._midiIndex;
        }

        public override IEditCommand Clone()
        {
            var newCom = new SelectMIDIDevice();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            EditControls controlsOptions = p_scriptInterface.WEControls;

            MidiControlSet ctrMIDI = controlsOptions.MIDI;

            // This uses LastOpenedWindow rather than searching for the controls window. The two
            // UIs are updated independently, so both change when both exist.
            if (p_scriptInterface.LastOpenedWindow != null)
            {
                p_scriptInterface.LastOpenedWindow.WindowContext.SelMIDIDeviceIndex = _midiIndex;
                p_scriptInterface.LastOpenedWindow.UpdateControls();
            }
            if (p_scriptInterface.NewMainWindow != null)
            {
                p_scriptInterface.NewMainWindow.WindowContext.SelMIDIDeviceIndex = _midiIndex;
                (p_scriptInterface.NewMainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
            }
        }
    }
}
