/*
 * Removes one MIDI device by index from the workspace's MIDI control set. Its only state is that
 * index, and Copy and Clone copy it. GenerateDescription reads the device's name for a label such
 * as "Remove MIDI " followed by the name. Execute calls RemoveDeviceAt and does not refresh any
 * window itself.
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
    public sealed class RemoveMIDIDevice : IEditCommand
    {
        /// <summary>
        /// -1 means no device index. Clear resets to it.
        /// </summary>
        private int _index = -1;

        public RemoveMIDIDevice()
        {
        }

        public RemoveMIDIDevice(int p_index)
        {
            _index = p_index;
        }

        public override string TypeName => nameof(RemoveMIDIDevice);

        public override ActionKind ActionType => ActionKind.Edit;

        public override string GenerateDescription(
            ActionContext p_scriptInterface)
        {
            EditControls options = p_scriptInterface.WEControls;
            MidiControlSet device = options.MIDI;
            // The device must still exist at _index, so the description has to be built before
            // Execute removes it. An out-of-range index throws.
            var dev = device.MidiDevices[_index];
            return "Remove MIDI " + dev.Name;
        }

        public override void Clear()
        {
            _index = -1;
        }

        public override void Copy(IEditCommand c)
        {
            Clear();

            // The cast expects a RemoveMIDIDevice, and any other command type throws
            // InvalidCastException.
            RemoveMIDIDevice t = (RemoveMIDIDevice)c;
            _index = t._index;
        }

        public override IEditCommand Clone()
        {
            var newCom = new RemoveMIDIDevice();
            newCom.Copy(this);
            return newCom;
        }

        public override void Execute(ActionContext p_scriptInterface)
        {
            EditControls options = p_scriptInterface.WEControls;

            MidiControlSet ctr = options.MIDI;

            // Devices after _index are not handled here. The removal itself is up to
            // RemoveDeviceAt.
            ctr.RemoveDeviceAt(_index);
        }
    }
}
