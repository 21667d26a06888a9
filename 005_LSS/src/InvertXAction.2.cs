using LSS.Data.Scenes.VideoScenes;
using System;

public sealed class InvertXAction : IEditCommand
{
    /// <summary>
    /// This must index an element of VideoSceneForEdit, and it must point to the same element when
    /// undoing as when executing.
    /// </summary>
    private int ElemIndex;

    #region Constructor(s)

    public InvertXAction()
    {
        ElemIndex = -1;
    }

    public InvertXAction(int elemInd)
    {
        ElemIndex = elemInd;
    }

    #endregion


    #region Properties

    /// <summary>
    /// Returns a short string that can be used to represent the object's type.
    /// For example, MoveSceneObjectAction returns "MoveSceneObject".
    /// </summary>
    public override String TypeName
    {
        get { return "InvertXForVideoElement"; }
    }

    /// <summary>
    /// Returns whether the Action is an Edit, Add, Move, etc.
    /// </summary>
    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    #endregion

    public override String GenerateDescription(ActionContext executionContext)
    {
        return "Invert X";
    }


    public override void Clear()
    {
        ElemIndex = -1;
    }


    public override void Copy(IEditCommand action)
    {
        Clear();

        InvertXAction ma = (InvertXAction)action;
        ElemIndex = ma.ElemIndex;
    }

    public override IEditCommand Clone()
    {
        InvertXAction ma = new InvertXAction();
        ma.Copy(this);
        return ma;
    }

    /// <summary>
    /// Flipping is its own inverse, so InvExecute does exactly the same work and no original value
    /// needs to be remembered.
    /// </summary>
    public override void Execute(ActionContext executionContext)
    {
        VideoScene videoScene = executionContext.VideoSceneForEdit;
        // The flag is toggled before the rebuild so that the rebuilt configuration picks up the
        // new value.
        SceneElement videoElem = videoScene.Elements[ElemIndex];

        //  Invert X
        videoElem.InvertX = ! videoElem.InvertX;

        //  If it's a single generator layer instead of a stack that's open, then
        //  we need to rebuild the configuration:
        videoScene.ForceConfigurationRebuild();


        //  Update the display
        if (executionContext.NewShellWindow != null)
        {
            LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView? newShellWindow =
            (executionContext.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView);

            // When the shell's active view is not a video scene view, nothing is refreshed, and
            // LastOpenedWindow is not used in that case either.
            if (newShellWindow != null)
            {
                newShellWindow.Refresh();
            }
        }
        else
        {
            executionContext.LastOpenedWindow?.UpdateControls();
        }

    }


    public override void InvExecute(ActionContext executionContext)
    {
        VideoScene videoScene = executionContext.VideoSceneForEdit;
        SceneElement videoElem = videoScene.Elements[ElemIndex];

        //  Invert X
        videoElem.InvertX = !videoElem.InvertX;

        //  If it's a single generator layer instead of a stack that's open, then
        //  we need to rebuild the configuration:
        videoScene.ForceConfigurationRebuild();

        //  Update the display
        if (executionContext.NewShellWindow != null)
        {
            LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView? newShellWindow =
            (executionContext.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView);

            if (newShellWindow != null)
            {
                newShellWindow.Refresh();
            }
        }
        else
        {
            executionContext.LastOpenedWindow?.UpdateControls();
        }
    }


    /// <summary>
    /// Only the type is compared. Two flips of different elements still match.
    /// </summary>
    public override Boolean CompareProperty(IEditCommand action)
    {
        return (action.TypeName == TypeName);
    }
}
