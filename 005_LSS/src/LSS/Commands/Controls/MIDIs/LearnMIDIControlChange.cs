/*
 * Finishes a MIDI learn step for one control change. It writes a learned ChannelNumber address
 * onto the control change at a stored index of the selected device, then updates the MidiLearner
 * machine. While more than one control change is waiting, only this one is removed from learning;
 * otherwise learning is cleared entirely. Execute makes the state change, and the ExecuteCore
 * override does the window refreshes.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MIDIs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class LearnMIDIControlChange : EditAction
{
    private ChannelNumber _midiAddress;
    /// <summary>
    /// Set to -1 by the parameterless constructor and by Clear. It is used directly to index the
    /// device's ControlChanges.
    /// </summary>
    private int _controlChangeIndex = -1;
    
    public LearnMIDIControlChange()
    {
    }
    
    public LearnMIDIControlChange(int controlChangeIndex, ChannelNumber midiAddress)
    {
        _controlChangeIndex = controlChangeIndex;
        _midiAddress = midiAddress;
    }
    
    #region Command overrides
    public override string TypeName => "LearnMIDIControlChange";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
       _controlChangeIndex = -1;
       _midiAddress = null;
    }

    public override void Copy(EditAction command)
    {
        Clear();

        var cmd = (LearnMIDIControlChange) command;
        _controlChangeIndex = cmd._controlChangeIndex;
        // ChannelNumber.Copy gives the copy its own address; a null address stays null.
        _midiAddress = cmd._midiAddress != null ? cmd._midiAddress.Copy() : null;
    }
    
    public override EditAction Clone()
    {
        var toRet = new LearnMIDIControlChange();
        toRet.Copy(this);
        return toRet;
    }

    public override void Execute(MainViewModel executor)
    {
        var controlsWindow = executor.FindOpenedWindowOfType(typeof(ControlsWindow));
        
        _ = executor.Workspace.WEControls;
        MidiDeviceMapping device = null;
        
        // The device is taken from the ControlsWindow selection when that window is open, and
        // otherwise from the new main window's.
        if (controlsWindow != null)
            device = controlsWindow.WindowContext.SelMIDIDevice;
        else if (executor.NewMainWindow != null)
            device = executor.NewMainWindow.WindowContext.SelMIDIDevice;
        
        var cc = device.ControlChanges[_controlChangeIndex];
        // The stored address instance is assigned as it is, unlike the replace commands, which
        // clone before handing an object to the device.
        cc.Address = _midiAddress;

        var machine = executor.AppController.ControlMachine.GetMachine(typeof(MidiLearner));
        var midcMachine = machine as MidiLearner;

        // A count above one means other control changes are still pending. With three pending,
        // only cc is removed and two stay. With one or none pending, ClearLearning ends learning
        // altogether.
        if (midcMachine.LearningControlChanges.Count > 1)
        {
            midcMachine.RemoveLearning(cc);
            // do not flush the learning controls yet
        }
        else
        {
            midcMachine.ClearLearning();
        }
    }

    /// <summary>
    /// Refreshes the open ControlsWindow and the new main window's shell dock widgets, each only if
    /// present, so the learned address shows up.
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
