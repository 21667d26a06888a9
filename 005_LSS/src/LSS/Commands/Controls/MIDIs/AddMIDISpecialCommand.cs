/*
 * Adds a stored ControlBinding as a special command to the MIDI device selected in the UI, then
 * refreshes the open ControlsWindow and the new main window's shell dock widgets. The selected
 * device comes from the ControlsWindow's context when it is open, and otherwise from the new main
 * window's context.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class AddMIDISpecialCommand : EditAction
{
    private ControlBinding _specialCommand;
    
    public AddMIDISpecialCommand() { }

    public AddMIDISpecialCommand(ControlBinding specialCommand)
    {
        _specialCommand = specialCommand;
    }
    
    #region Command overrides
    public override string TypeName => "AddMIDISpecialCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _specialCommand = null;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
        var addMidiCommand = (AddMIDISpecialCommand) command;
        // Duplicate gives the copy its own binding instead of sharing the source's; a null binding
        // stays null.
        _specialCommand = addMidiCommand._specialCommand != null ? addMidiCommand._specialCommand.Duplicate() : null;
    }
    
    public override EditAction Clone()
    {
        var toRet = new AddMIDISpecialCommand();
        toRet.Copy(this);
        return toRet;
    }

    public override void Execute(MainViewModel executor)
    {
        var controlsWindow = executor.FindOpenedWindowOfType(typeof(ControlsWindow));
        MidiDeviceMapping device = null;
        
        // The ControlsWindow selection wins. The new main window is consulted only when no
        // ControlsWindow is open.
        if (controlsWindow != null)
            device = controlsWindow.WindowContext.SelMIDIDevice;
        else if (executor.NewMainWindow != null)
            device = executor.NewMainWindow.WindowContext.SelMIDIDevice;

        // The binding is duplicated again on each execution, so the device receives a separate
        // instance and the command keeps its own for later runs or clones.
        device.AddSpecialCommand(_specialCommand.Duplicate());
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
