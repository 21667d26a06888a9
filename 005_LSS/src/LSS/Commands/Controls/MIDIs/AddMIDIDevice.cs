/*
 * Appends a new MidiDeviceMapping, marked active, to the MIDI service. The command has no state,
 * so Clear and Copy have nothing to transfer.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class AddMIDIDevice : EditAction
{
    #region Command overrides
    public override string TypeName => "AddMIDIDevice";

    public override ActionKind ActionType => ActionKind.Edit;
    
    public override string GenerateDescription(MainViewModel executor)
    {
        return "Add MIDI";
    }

    public override void Clear()
    {
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
    }
    
    public override EditAction Clone()
    {
        var toRet = new AddMIDIDevice();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        // A new mapping is created on each execution, so running the same command twice adds two
        // devices.
        var newDevice = new MidiDeviceMapping();
        newDevice.IsActive = true;
        executor.WEControls.MIDI.AddMidiDevice(newDevice);
    }
    #endregion
}
