/*
 * Replaces the control change at a stored position in the selected MIDI device with a clone of a
 * stored MidiControlBinding. The device is taken from the open ControlsWindow's selection, or from
 * the new main window's selection when no ControlsWindow exists. Afterwards the ControlsWindow and
 * the shell's dock widgets are refreshed.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMIDIControl : EditAction
{
    private MidiControlBinding _midiCommand;
    /// <summary>
    /// Set to -1 by the parameterless constructor and by Clear. It is passed unchanged to
    /// ReplaceControlChangeAt as the position to overwrite.
    /// </summary>
    private int _controlChangeIndex = -1;
    
    public ChangeMIDIControl()
    {
    }

    public ChangeMIDIControl(int controlChangeIndex, MidiControlBinding midiCommand)
    {
        _controlChangeIndex = controlChangeIndex;
        _midiCommand = midiCommand;
    }
    
    #region Command overrides
    public override string TypeName => "ChangeMIDIControl";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _controlChangeIndex = -1;
        _midiCommand = null;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();

        var cmd = (ChangeMIDIControl) command;
        _controlChangeIndex = cmd._controlChangeIndex;
        // Cloning keeps the copy's binding separate from the source's; a null binding stays null.
        _midiCommand = cmd._midiCommand != null ? cmd._midiCommand.Clone() : null;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMIDIControl();
        toRet.Copy(this);
        return toRet;
    }

    public override void Execute(MainViewModel executor)
    {
        var controlsWindow = executor.FindOpenedWindowOfType(typeof(ControlsWindow));
        
        var midiService = executor.Workspace.WEControls;
        MidiDeviceMapping device = null;
        
        // The ControlsWindow selection is preferred; the new main window is the fallback.
        if (controlsWindow != null)
            device = controlsWindow.WindowContext.SelMIDIDevice;
        else if (executor.NewMainWindow != null)
            device = executor.NewMainWindow.WindowContext.SelMIDIDevice;

        // The device receives a fresh clone, so it does not hold the command's stored binding, and
        // running the command again replaces the entry with another new instance.
        device.ReplaceControlChangeAt(_controlChangeIndex, _midiCommand.Clone());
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
