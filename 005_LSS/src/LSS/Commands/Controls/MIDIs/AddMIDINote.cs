/*
 * Adds a stored MidiControlItem as a note to the MIDI device currently selected in the UI, then
 * refreshes the open ControlsWindow and the new main window's shell dock widgets. The selected
 * device comes from the ControlsWindow's context when that window is open, and otherwise from the
 * new main window's context.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class AddMIDINote : EditAction
{
    private MidiControlItem _midiCommand;
    
    public AddMIDINote() { }

    public AddMIDINote(MidiControlItem midiCommand)
    {
        _midiCommand = midiCommand;
    }
    
    #region Command overrides
    public override string TypeName => "AddMIDINote";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _midiCommand = null;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
        var addMidiCommand = (AddMIDINote) command;
        // The source item is cloned so that the copy and the source do not hold the same
        // MidiControlItem; a null item stays null.
        _midiCommand = addMidiCommand._midiCommand != null ? addMidiCommand._midiCommand.Clone() : null;
    }
    
    public override EditAction Clone()
    {
        var toRet = new AddMIDINote();
        toRet.Copy(this);
        return toRet;
    }

    public override void Execute(MainViewModel executor)
    {
        var controlsWindow = executor.FindOpenedWindowOfType(typeof(ControlsWindow));
        
        var midiService = executor.Workspace.WEControls;
        MidiDeviceMapping device = null;
        
        // The ControlsWindow takes priority. The new main window's selection is used only when no
        // ControlsWindow is open.
        if (controlsWindow != null)
            device = controlsWindow.WindowContext.SelMIDIDevice;
        else if (executor.NewMainWindow != null)
            device = executor.NewMainWindow.WindowContext.SelMIDIDevice;

        // The item is cloned again here, so each execution hands the device the instance returned
        // by Clone rather than the command's stored one.
        device.AddNote(_midiCommand.Clone());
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
