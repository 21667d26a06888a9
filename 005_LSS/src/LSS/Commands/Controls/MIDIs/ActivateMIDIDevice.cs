/*
 * Turns one MIDI device mapping on or off. The device is chosen by its position in the MIDI
 * service's MidiDevices collection, and the flag decides the direction and the description text.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ActivateMIDIDevice : EditAction
{
    /// <summary>
    /// Set to -1 by both the parameterless constructor and Clear. Execute uses it directly as the
    /// collection index.
    /// </summary>
    private int _deviceIndex = -1;
    private bool _activate;
    
    public ActivateMIDIDevice()
    {
    }
    
    public ActivateMIDIDevice(int deviceIndex, bool activate)
    {
        _deviceIndex = deviceIndex;
        _activate = activate;
    }
    
    #region Command overrides
    public override string TypeName => "ActivateMIDIDevice";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// The text depends only on the flag, not on which device index is addressed.
    /// </summary>
    public override string GenerateDescription(MainViewModel executor)
    {
        return _activate ? "Activate MIDI Device" : "Deactivate MIDI Device";
    }

    public override void Clear()
    {
        _deviceIndex = -1;
        _activate = false;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();

        var amc = (ActivateMIDIDevice) command;

        _deviceIndex = amc._deviceIndex;
        _activate = amc._activate;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ActivateMIDIDevice();
        toRet.Copy(this);
        return toRet;
    }

    public override void Execute(MainViewModel executor)
    {
        var midiService = executor.WEControls.MIDI;
        // Unlike the other MIDI commands here, this one takes the device from the stored index
        // rather than from a window's selected device, and no window is refreshed afterwards.
        var midiDevice = midiService.MidiDevices[_deviceIndex];
        midiDevice.IsActive = _activate;
    }
    #endregion
}
