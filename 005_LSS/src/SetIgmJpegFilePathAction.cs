/*
 * Undoable command that replaces the file path of an MJPEG image generator belonging to one
 * element of a video scene. The element is found by a scene address and an element index.
 * RememberOrigValue reads the current path, Execute writes the new one, and InvExecute writes the
 * remembered one back. After each change the video scene view is refreshed if it is active; with
 * no shell window, the last opened window updates its controls instead and, when it is the main
 * window, previews the scene.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetIgmJpegFilePathAction : IEditCommand
{
    /// <summary>
    /// Scene address passed to Workspace.GetScene; together with elemInd it locates the generator.
    /// </summary>
    SceneAddress sceneType;
    int elemInd;
    string newFilePath;
    string origFilePath;

    public override string TypeName
    {
        get { return "SetIGMjpegFilePath"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(ActionContext context)
    {
        return "Open video: " + newFilePath;
    }

    public override void Clear()
    {
        // Only the element address is reset here; the two paths are kept until Copy overwrites
        // them.
        elemInd = -1;
        sceneType = SceneAddress.Unknown;
    }

    public override void Copy(IEditCommand srcAction)
    {
        Clear();

        SetIgmJpegFilePathAction copyAction = (SetIgmJpegFilePathAction)srcAction;

        sceneType = copyAction.sceneType;
        elemInd = copyAction.elemInd;
        newFilePath = copyAction.newFilePath;
        origFilePath = copyAction.origFilePath;
    }

    public override IEditCommand Clone()
    {
        SetIgmJpegFilePathAction newAction = new SetIgmJpegFilePathAction();
        newAction.Copy(this);
        return newAction;
    }

    public override void Execute(ActionContext context)
    {
        // The scene must be a video scene and the element's generator an MJPEG generator.
        // Otherwise the as casts give null and the next member access throws
        // NullReferenceException.
        VideoScene scene = context.Workspace.GetScene(sceneType) as VideoScene;
        MjpegImageGenerator ig = scene.Elements[elemInd].IG as MjpegImageGenerator;
        ig.FilePath = newFilePath;

        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            VideoSceneView videoSceneView = shellWindow.ActiveView as VideoSceneView;
            if (videoSceneView != null)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            // in case we are UpdatingFromActions
            LSS.GUI.LSSWindow window = context.LastOpenedWindow;
            if (window != null)
            {
                window.UpdateControls();
                if (window is LSS.GUI.MainWindow.MainWindow)
                {
                    // The preview is requested only for the main window; any other window just
                    // updates its controls.
                    window.OnScenePreview(sceneType);
                }
            }
        }
    }

    public override void InvExecute(ActionContext context)
    {
        VideoScene scene = context.Workspace.GetScene(sceneType) as VideoScene;
        MjpegImageGenerator ig = scene.Elements[elemInd].IG as MjpegImageGenerator;
        ig.FilePath = origFilePath;

        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            VideoSceneView videoSceneView = shellWindow.ActiveView as VideoSceneView;
            if (videoSceneView != null)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            // in case we are UpdatingFromActions
            LSS.GUI.LSSWindow window = context.LastOpenedWindow;
            if (window != null)
            {
                window.UpdateControls();
                if (window is LSS.GUI.MainWindow.MainWindow)
                {
                    window.OnScenePreview(sceneType);
                }
            }
        }
    }

    public override void RememberOrigValue(ActionContext context)
    {
        VideoScene scene = context.Workspace.GetScene(sceneType) as VideoScene;
        MjpegImageGenerator ig = scene.Elements[elemInd].IG as MjpegImageGenerator;
        // Must run before Execute so that the stored path is the one the element had before the
        // change.
        origFilePath = ig.FilePath;
    }

    public override bool CopyOrigValue(IEditCommand action)
    {
        if (!CompareProperty(action))
            return false;

        SetIgmJpegFilePathAction srcAction = action as SetIgmJpegFilePathAction;
        origFilePath = srcAction.origFilePath;
        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        if (action.TypeName != TypeName)
            return false;

        SetIgmJpegFilePathAction testAction = action as SetIgmJpegFilePathAction;
        // Matches on element index only. The scene address and paths are not compared, so elements
        // with the same index in different scenes count as the same.
        return this.elemInd == testAction.elemInd;
    }
}
