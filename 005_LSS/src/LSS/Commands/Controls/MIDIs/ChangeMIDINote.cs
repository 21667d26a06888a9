/*
 * Replaces the note at a stored position in the selected MIDI device with a clone of a stored
 * MidiControlItem. The device comes from the open ControlsWindow's selection, or from the new main
 * window's selection when no ControlsWindow exists. Then the ControlsWindow and the shell's dock
 * widgets are refreshed.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMIDINote : EditAction
{
    private MidiControlItem _midiCommand;
    /// <summary>
    /// Set to -1 by the parameterless constructor and by Clear. ReplaceNoteAt receives it unchanged
    /// as the position to overwrite.
    /// </summary>
    private int _noteIndex = -1;

    public ChangeMIDINote()
    {
    }

    public ChangeMIDINote(int midiDeviceIndex, int noteIndex, MidiControlItem midiCommand)
    {
        _noteIndex = noteIndex;
        _midiCommand = midiCommand;
    }
    
    #region Command overrides
    public override string TypeName => "ChangeMIDINote";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _noteIndex = -1;
        _midiCommand = null;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();

        var cmd = (ChangeMIDINote) command;
        _noteIndex = cmd._noteIndex;
        // Cloning keeps the copy's item separate from the source's; a null item stays null.
        _midiCommand = cmd._midiCommand != null ? cmd._midiCommand.Clone() : null;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMIDINote();
        toRet.Copy(this);
        return toRet;
    }

    public override void Execute(MainViewModel executor)
    {
        var controlsWindow = executor.FindOpenedWindowOfType(typeof(ControlsWindow));

        _ = executor.Workspace.WEControls;
        MidiDeviceMapping device = null;
        
        // The ControlsWindow's selection is preferred, with the new main window as the fallback.
        if (controlsWindow != null)
            device = controlsWindow.WindowContext.SelMIDIDevice;
        else if (executor.NewMainWindow != null)
            device = executor.NewMainWindow.WindowContext.SelMIDIDevice;

        // Each execution hands the device a fresh clone, so the stored item is not the instance
        // placed in the device's notes.
        device.ReplaceNoteAt(_noteIndex, _midiCommand.Clone());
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
