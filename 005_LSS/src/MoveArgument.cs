/*
 * Undoable edit that moves one Ethernet output from one position to another in the selected
 * mapping. Before each move it sums the LED counts of the output's strips and requests a blackout
 * over that count. It then moves the output, waits 450 ms on the rendering machine and refreshes
 * an active MappingView. InvExecute works out the output's current position and its target from
 * the two stored indices. The MoveOutputCommand alias names this class across the whole project.
 */
global using MoveOutputCommand = MoveArgument;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class MoveArgument : IEditCommand
{
	public override string TypeName => "MoveMEOutput";
	public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Both indices are -1 until the constructor or Copy sets them. Execute and GenerateDescription
    /// index Outputs with them directly, so they must be in range.
    /// </summary>
    int _oldIndex = -1;
    int _newIndex = -1;

    public MoveArgument()
	{
        
	}

    public MoveArgument(int oldIndex, int newIndex)
	{
        _oldIndex = oldIndex;
        _newIndex = newIndex;
    }

    public override string GenerateDescription( ActionContext d )
    {
        EthernetMapping etc = d.SelectedMapping.Ethernet;
        EthernetOutput2 oldOutput = etc.Outputs[_oldIndex];
        return "Move " + oldOutput.Title;
    }

    public override void Clear()
	{
        _oldIndex = -1;
        _newIndex = -1;
    }

	public override void Copy( IEditCommand otherM )
	{
		Clear();
		MoveArgument ma = (MoveArgument)otherM;

        _oldIndex = ma._oldIndex;
        _newIndex = ma._newIndex;
    }

	public override IEditCommand Clone()
	{ 
		MoveArgument ma = new MoveArgument();
		ma.Copy( this );
		return ma;
	}
	public override void Execute( ActionContext d )
	{
        EthernetMapping mapping = d.SelectedMapping.Ethernet;
        int size = 0;
        EthernetOutput2 oldOutput = mapping.Outputs[_oldIndex];
        foreach (OutputStrip abstractStrip in oldOutput.Strips)
        {
            size += abstractStrip.LEDsCount;

        }
        // The blackout request gets the old index, 0 and the total LED count; for example, strips
        // of 60 and 90 LEDs give a size of 150.
        mapping.AddBlackoutRequest(_oldIndex,0,size);
        mapping.MoveOutput(oldOutput, _newIndex); 

        //wait some time to render changes
        d.RenderingMachine.WaitMiliseconds(450);

        // mapping changed!
        {  
            ShellWindow nsw = d.NewShellWindow;
            if (nsw != null) {
                if (nsw.ActiveView is MappingView mappingView) {
                    mappingView.Refresh();
                }
            }
        }
    }

    public override void InvExecute( ActionContext d ) 
	{
        
        EthernetMapping mapping = d.SelectedMapping.Ethernet;
        // Example: a move from 1 to 4 gives oldIdx 3 and newIdx 1, and a move from 4 to 1 gives
        // oldIdx 1 and newIdx 5.
        int oldIdx = _oldIndex < _newIndex ? _newIndex-1 : _newIndex;
        int newIdx = oldIdx < _oldIndex ? _oldIndex+1: _oldIndex;
        EthernetOutput2 _oldOutput;
        int size = 0;
        _oldOutput = mapping.Outputs[oldIdx];
        foreach (OutputStrip abstractStrip in _oldOutput.Strips)
        {
            size += abstractStrip.LEDsCount;

        }
        mapping.AddBlackoutRequest(oldIdx,0,size);
        mapping.MoveOutput(_oldOutput, newIdx);

        //wait some time to render changes
        d.RenderingMachine.WaitMiliseconds(450);
        // mapping changed!
        {
            
            ShellWindow nsw = d.NewShellWindow; 
            if (nsw != null) {
                if (nsw.ActiveView is MappingView mappingView) {
                    mappingView.Refresh();
                }
            }
            
        }
	}

    public override bool CompareProperty( IEditCommand otherM )
	{ 
        // Always false, so this command never matches another command.
        return false;
    }
}
