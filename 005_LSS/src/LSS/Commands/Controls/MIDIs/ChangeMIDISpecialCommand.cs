/*
 * Replaces the special command at a stored position in the selected MIDI device with a duplicate
 * of a stored ControlBinding. The device comes from the open ControlsWindow's selection, or from
 * the new main window's selection when no ControlsWindow is open. Afterwards the ControlsWindow
 * and the new main window's shell dock widgets are refreshed.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMIDISpecialCommand : EditAction
{
    private ControlBinding _specialCommand;
    /// <summary>
    /// Set to -1 by the parameterless constructor and by Clear. It is passed unchanged to
    /// ReplaceSpecialCommandAt as the position to overwrite.
    /// </summary>
    private int _specialCommandIndex = -1;

    public ChangeMIDISpecialCommand()
    {
    }

    public ChangeMIDISpecialCommand(int specialCommandIndex, ControlBinding specialCommand)
    {
        _specialCommandIndex = specialCommandIndex;
        _specialCommand = specialCommand;
    }
    
    #region Command overrides
    public override string TypeName => "ChangeMIDISpecialCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _specialCommandIndex = -1;
        _specialCommand = null;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();

        var cmd = (ChangeMIDISpecialCommand) command;
        _specialCommandIndex = cmd._specialCommandIndex;
        // Duplicate gives the copy its own binding rather than the source's instance; a null
        // binding stays null.
        _specialCommand = cmd._specialCommand != null ? cmd._specialCommand.Duplicate() : null;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMIDISpecialCommand();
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

        // The device receives a new duplicate on every execution, so the command's stored binding
        // is not the one placed in the device and can be reused by later runs or clones.
        device.ReplaceSpecialCommandAt(_specialCommandIndex, _specialCommand.Duplicate());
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
