/*
 * Undoable edit that sets the duration of the strip scene held in MainViewModel.StripSceneForEdit.
 * RememberOrigValue stores the current duration before Execute writes the new one, and InvExecute
 * writes the stored value back. CopyOrigValue lets this action take over the stored value of
 * another duration action.
 */
global using SetSceneDurationCommand = StripSceneDurationAction;
using LSS.Data;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.StripSceneWindow;
using System.Linq;

public sealed partial class StripSceneDurationAction : CommandBase2
{
    /// <summary>
    /// New duration in milliseconds; origDuration holds the value that undo restores.
    /// </summary>
    private long duration;
    private long origDuration;
    public StripSceneDurationAction()
    {
    }

    public StripSceneDurationAction(long duration)
    {
        this.duration = duration;
    }

    public override string TypeName => "SetStripSceneDuration";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel viewModel)
    {
        return $"Set duration {this.duration} ms";
    }

    public override void Clear()
    {
        this.duration = 0;
        this.origDuration = 0;
    }
    public override void Copy(CommandBase2 from)
    {
        Clear();
        StripSceneDurationAction action = from as StripSceneDurationAction;
        this.duration = action.duration;
        this.origDuration = action.origDuration;
    }

    public override CommandBase2 Clone()
    {
        StripSceneDurationAction action = new StripSceneDurationAction();
        action.Copy(this);
        return action;
    }

    public override void Execute(MainViewModel ff)
    {
        ff.StripSceneForEdit.Duration = this.duration;

        // With a new shell window, only a StripSceneView that is the active view gets refreshed;
        // the legacy UpdateControls call runs only when there is no new shell window at all.
        if (ff.NewShellWindow is ShellWindow sw)
        {
            if (sw.ActiveView is StripSceneView stripSceneForm1)
            {
                stripSceneForm1.Refresh();
                return;
            }
        }
        else
        {
            // legacy branch
            ff.LastOpenedWindow?.UpdateControls();
        }
    }

    public override void InvExecute(MainViewModel ff)
    {
        ff.StripSceneForEdit.Duration = this.origDuration;
        
        if (ff.NewShellWindow is ShellWindow sw)
        {
            if (sw.ActiveView is StripSceneView stripSceneForm1)
            {
                stripSceneForm1.Refresh();
                return;
            }
        }
        else
        {
            // legacy branch
            ff.LastOpenedWindow?.UpdateControls();
        }
    }

    public override void RememberOrigValue(MainViewModel f)
    {
        this.origDuration = f.StripSceneForEdit.Duration;
    }

    /// <summary>
    /// Returns false for actions of another TypeName. Otherwise this action undoes to the other
    /// action's original duration: if the other action remembered 1000 ms, undoing this one sets
    /// 1000 ms even if this one remembered 2000 ms.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        if(!CompareProperty(action))
            return false;

        StripSceneDurationAction sssa = action as StripSceneDurationAction;
        this.origDuration = sssa.origDuration;

        return true;
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        return action.TypeName == this.TypeName;
    }
}
