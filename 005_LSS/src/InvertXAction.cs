/*
 * Undoable toggle of the InvertX flag on one element of the video scene being edited, chosen by
 * its index in Elements. Execute and InvExecute do the same thing: flip the flag, force the
 * scene's configuration rebuild and refresh the UI. Undo therefore needs no stored original value,
 * and applying the action twice returns to the starting state.
 */
global using ChangeInvertXESCommand = InvertXAction;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class InvertXAction : CommandBase2
{
    /// <summary>
    /// Index into VideoSceneForEdit.Elements. It is -1 after Clear, so the constructor or Copy must
    /// set it before Execute or InvExecute runs.
    /// </summary>
    private int ind = -1;

    public InvertXAction() { }

    public InvertXAction(int ind)
    {
        this.ind = ind;
    }

    public override string TypeName => "InvertXForVideoElement";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel context)
    {
        return "Invert X";
    }

    public override void Clear()
    {
        ind = -1;
    }

    public override void Copy(CommandBase2 context)
    {
        Clear();

        InvertXAction data = (InvertXAction)context;

        ind = data.ind;
    }

    public override CommandBase2 Clone()
    {
        InvertXAction context = new InvertXAction();

        context.Copy(this);

        return context;
    }

    public override void Execute(MainViewModel context)
    {
        VideoScene sc = context.VideoSceneForEdit;

        SceneElement elementSpot = sc.Elements[ind];

        elementSpot.InvertX = !elementSpot.InvertX;

        sc.ForceConfigurationRebuild();

        ShellWindow window = context.NewShellWindow;

        // With a shell window, only a VideoSceneView that is its active view gets refreshed. The
        // older window is updated only when there is no shell window at all.
        if (window != null)
        {
            if (window.ActiveView is VideoSceneView videoSceneView)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            LSS.GUI.LSSWindow oldWindow = context.LastOpenedWindow;
            if (oldWindow != null)
            {
                oldWindow.UpdateControls();
            }
        }
    }

    public override void InvExecute(MainViewModel context)
    {
        VideoScene sc = context.VideoSceneForEdit;

        SceneElement elementSpot = sc.Elements[ind];

        elementSpot.InvertX = !elementSpot.InvertX;

        sc.ForceConfigurationRebuild();

        ShellWindow window = context.NewShellWindow;

        if (window != null)
        {
            if (window.ActiveView is VideoSceneView videoSceneView)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            LSS.GUI.LSSWindow oldWindow = context.LastOpenedWindow;
            if (oldWindow != null)
            {
                oldWindow.UpdateControls();
            }
        }
    }

    public override bool CompareProperty(CommandBase2 context)
    {
        CommandBase2 data = context;

        // Matches any action with the same TypeName, even one for another element index.
        if(data.TypeName == this.TypeName)
            return true;

        return false;
    }
}
