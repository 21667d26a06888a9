/*
 * Renames the MIDI device currently selected in the UI to a stored name. The device comes from the
 * open ControlsWindow's context, or from the new main window's context when no ControlsWindow is
 * open. Afterwards the ControlsWindow and the new main window's shell dock widgets are refreshed.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMIDIDevice : EditAction
{
    /// <summary>
    /// Null after the parameterless constructor and an empty string after Clear. Either value is
    /// assigned as it is to DeviceName.
    /// </summary>
    private string _midiDeviceName;

    #region Command overrides
    public ChangeMIDIDevice() { }

    public ChangeMIDIDevice(string midiDeviceName)
    {
        _midiDeviceName = midiDeviceName;
    }

    public override string TypeName => "ChangeMIDIDevice";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _midiDeviceName = "";
    }
    
    public override void Copy(EditAction command)
    {
        Clear();

        var cmd = (ChangeMIDIDevice) command;
        _midiDeviceName = cmd._midiDeviceName;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMIDIDevice();
        toRet.Copy(this);
        return toRet;
    }

    public override void Execute(MainViewModel executor)
    {
        var controlsWindow = executor.FindOpenedWindowOfType(typeof(ControlsWindow));

        _ = executor.Workspace.WEControls;
        MidiDeviceMapping device = null;
        
        // The ControlsWindow selection takes priority over the new main window's.
        if (controlsWindow != null)
            device = controlsWindow.WindowContext.SelMIDIDevice;
        else if (executor.NewMainWindow != null)
            device = executor.NewMainWindow.WindowContext.SelMIDIDevice;

        // The name is set before both refreshes, so the windows show the new name when they
        // update.
        device.DeviceName = _midiDeviceName;
        controlsWindow?.UpdateControls();
        
        var shViewRefr = executor.NewMainWindow;
        
        if (shViewRefr != null)
        {
            var shWindow = shViewRefr.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
            shWindow?.ActiveView?.RefreshAllDockWidgets();
        }
    }
    #endregion
}
