/*
 * Undoable edit that sets the antialiasing flag of the text generator on one element of the video
 * scene under edit, addressed by its index in the scene's element list. RememberOrigValue reads
 * the current flag before Execute writes the new one, and InvExecute writes the remembered flag
 * back. Both then refresh the active VideoSceneView in the new shell or, without a new shell, the
 * last opened window. CompareProperty and CopyOrigValue let two commands on the same element share
 * one original value. The global alias makes SetTextAntialiasingAction name this class throughout
 * the project.
 */
global using SetTextAntialiasingAction = SetAntialiasingCommand;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using System;


public sealed class SetAntialiasingCommand : IEditCommand
{
    /// <summary>
    /// Value written by Execute.
    /// </summary>
    private bool Antialiasing;
    /// <summary>
    /// Value seen before the edit, written back by InvExecute.
    /// </summary>
    private bool OrigAntialiasing;
    /// <summary>
    /// Position in VideoSceneForEdit.Elements; -1 until set by the constructor or Copy.
    /// </summary>
    private int ElemIndex;

    #region Constructor(s)

    public SetAntialiasingCommand()
    {
        ElemIndex = -1;
    }

    public SetAntialiasingCommand(int elemInd, bool antialiasing)
    {
        ElemIndex = elemInd;
        Antialiasing = antialiasing;
    }

    #endregion


    #region Properties

    /// <summary>
    /// Returns a short string that can be used to represent the object's type.
    /// For example, MoveSceneObjectAction returns "MoveSceneObject".
    /// </summary>
    public override String TypeName
    {
        get { return "SetIGTextAntialiasing"; }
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
        VideoScene videoScene = executionContext.VideoSceneForEdit;
        SceneElement videoElem = videoScene.Elements[ElemIndex];

        return $"Set antialiasing: {Antialiasing}";
    }


    public override void Clear()
    {
        // Only the index is reset; Copy overwrites both flags right after calling this.
        ElemIndex = -1;
    }


    public override void Copy(IEditCommand action)
    {
        Clear();

        SetAntialiasingCommand ma = (SetAntialiasingCommand)action;
        ElemIndex = ma.ElemIndex;
        Antialiasing = ma.Antialiasing;
        OrigAntialiasing = ma.OrigAntialiasing;
    }

    public override IEditCommand Clone()
    {
        SetAntialiasingCommand ma = new SetAntialiasingCommand();
        ma.Copy(this);
        return ma;
    }

    public override void Execute(ActionContext executionContext)
    {
        VideoScene videoScene = executionContext.VideoSceneForEdit;
        SceneElement videoElem = videoScene.Elements[ElemIndex];
        // The element's generator must be an IGText: as yields null for any other generator, and
        // the assignment below then throws NullReferenceException.
        IGText igText = videoElem.Generator as IGText;

        //  Change antialiasing:
        igText.Antialiasing = Antialiasing;

        LSS.GUI.NewDesign.Shell.ShellWindow? newShellWindow = executionContext.NewShellWindow;
        // With a new shell, only a VideoSceneView active view is refreshed and any other view gets
        // no update; the old window path runs only when there is no new shell.
        if (newShellWindow != null)
        {
            LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView? newShellView =
            (executionContext.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView);

            if (newShellView != null)
            {
                newShellView.Refresh();
            }
        }
        else
        {
            LSS.GUI.LSSWindow? oldWindow = executionContext.LastOpenedWindow;

            //  Update the display
            oldWindow?.UpdateControls();
        }
    }


    public override void InvExecute(ActionContext executionContext)
    {
        VideoScene videoScene = executionContext.VideoSceneForEdit;
        SceneElement videoElem = videoScene.Elements[ElemIndex];
        // Same IGText requirement as Execute, since the remembered flag is written to this
        // generator.
        IGText igText = videoElem.Generator as IGText;

        //  Change antialiasing:
        igText.Antialiasing = OrigAntialiasing;

        LSS.GUI.NewDesign.Shell.ShellWindow? newShellWindow = executionContext.NewShellWindow;
        if (newShellWindow != null)
        {
            LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView? newShellView =
            (executionContext.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView);

            if (newShellView != null)
            {
                newShellView.Refresh();
            }
        }
        else
        {
            LSS.GUI.LSSWindow? oldWindow = executionContext.LastOpenedWindow;

            //  Update the display
            oldWindow?.UpdateControls();
        }
    }


    public override void RememberOrigValue(ActionContext executionContext)
    {
        VideoScene videoScene = executionContext.VideoSceneForEdit;
        SceneElement videoElem = videoScene.Elements[ElemIndex];
        // Must run before Execute, while the generator still holds the value to restore.
        IGText igText = videoElem.Generator as IGText;

        OrigAntialiasing = igText.Antialiasing;
    }

    public override Boolean CopyOrigValue(IEditCommand action)
    {
        // For a command on another element this returns false and leaves OrigAntialiasing
        // unchanged.
        if (!CompareProperty(action))
            return false;

        SetAntialiasingCommand setAntialiasingCommand = action as SetAntialiasingCommand;
        OrigAntialiasing = setAntialiasingCommand.OrigAntialiasing;

        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        if (action.TypeName != this.TypeName)
            return false;

        SetAntialiasingCommand setAntialiasingCommand = action as SetAntialiasingCommand;
        // Same type name and same element index: commands for indexes 2 and 2 match, 2 and 3 do
        // not.
        return (this.ElemIndex == setAntialiasingCommand.ElemIndex);
    }
}
