/*
 * Finishes a MIDI learn step for one note. It writes a learned ChannelNumber address onto the note
 * at a stored index of the selected device, then updates the MidiLearner machine. While more than
 * one note is waiting, only this note leaves learning; otherwise all learning is cleared. Window
 * refreshes happen in the ExecuteCore override rather than in Execute.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class LearnMIDINote : EditAction
{
    private ChannelNumber _midiAddress;
    /// <summary>
    /// Set to -1 by the parameterless constructor and by Clear. It is used directly to index the
    /// device's Notes.
    /// </summary>
    private int _noteIndex = -1;
    
    public LearnMIDINote()
    {
    }
    
    public LearnMIDINote(int noteIndex, ChannelNumber midiAddress)
    {
        _noteIndex = noteIndex;
        _midiAddress = midiAddress;
    }
    
    #region Command overrides
    public override string TypeName => "LearnMIDINote";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _noteIndex = -1;
        _midiAddress = null;
    }

    public override void Copy(EditAction command)
    {
        Clear();

        var cmd = (LearnMIDINote) command;
        _noteIndex = cmd._noteIndex;
        // ChannelNumber.Copy keeps the copy's address separate from the source's; a null address
        // stays null.
        _midiAddress = cmd._midiAddress != null ? cmd._midiAddress.Copy() : null;
    }
    
    public override EditAction Clone()
    {
        var toRet = new LearnMIDINote();
        toRet.Copy(this);
        return toRet;
    }

    public override void Execute(MainViewModel executor)
    {
        var controlsWindow = executor.FindOpenedWindowOfType(typeof(ControlsWindow));
        
        _ = executor.Workspace.WEControls;
        MidiDeviceMapping device = null;
        
        // The ControlsWindow selection is preferred, with the new main window's selection as the
        // fallback.
        if (controlsWindow != null)
            device = controlsWindow.WindowContext.SelMIDIDevice;
        else if (executor.NewMainWindow != null)
            device = executor.NewMainWindow.WindowContext.SelMIDIDevice;
        
        var midiCmd = device.Notes[_noteIndex];
        // The stored address object itself goes onto the note, not a copy of it.
        midiCmd.Address = _midiAddress;
        
        var machine = executor.AppController.ControlMachine.GetMachine(typeof(MidiLearner));
        var midcMachine = machine as MidiLearner;

        // The check counts LearningNotes. With two notes pending, only midiCmd is removed and one
        // stays; with one or none, ClearLearning stops learning altogether.
        if (midcMachine.LearningNotes.Count > 1)
        {
            midcMachine.RemoveLearning(midiCmd);
            // do not flush the learning controls yet
        }
        else
        {
            midcMachine.ClearLearning();
        }
    }

    /// <summary>
    /// Refreshes the open ControlsWindow and the new main window's shell dock widgets, each only if
    /// present, so the learned note address becomes visible.
    /// </summary>
    public override void ExecuteCore(MainViewModel executor)
    {
        var controlsWindow = executor.FindOpenedWindowOfType(typeof(ControlsWindow));
        controlsWindow?.UpdateControls();

        var newWindow = executor.NewMainWindow;

        if (newWindow != null)
        {
            var shWindow = newWindow.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
            shWindow?.ActiveView?.RefreshAllDockWidgets();
        }
    }
    #endregion
}
