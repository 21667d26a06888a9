/*
 * Undoable command that sets the file path of an MJPEG image generator inside one element of a
 * video scene, addressed by scene key and element position. RememberOrigValue stores the current
 * path so InvExecute can restore it, and CopyOrigValue can take that stored path over from a
 * matching command instead. Execute and InvExecute differ only in which path they write; both then
 * refresh either the new shell's video scene view or the last opened classic window. The short
 * constructor resolves the scene key from the scene currently open for editing.
 */
global using SetIgmJpegFilePathAction = SetMjpegFilePathAction;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetMjpegFilePathAction : CommandBase2
{
    #region Properties
    public override string TypeName
    {
        get { return "SetIGMjpegFilePath"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public SetMjpegFilePathAction()
    {
    }

    /// <summary>
    /// Sets the file of the MJPEG element at the position in the video scene at the address.
    /// </summary>
    public SetMjpegFilePathAction(SceneKey scene, int elementPosition, string filePath)
    {
        vsGuid = scene;
        this.elementPosition = elementPosition;
        strFilePath = filePath;
    }

    /// <summary>
    /// The same in the video scene being edited (the element views' form).
    /// </summary>
    public SetMjpegFilePathAction(int elementPosition, string filePath)
        : this(ApplicationHost.GetInstance().Context.Workspace.GetSceneAddress(ApplicationHost.GetInstance().Context.VideoSceneForEdit), elementPosition, filePath)
    {
    }

    /// <summary>
    /// Target of the command: the scene key and an index into that scene's Elements list; the path
    /// fields hold the value to set and the one undo restores.
    /// </summary>
    private SceneKey vsGuid;
    private int elementPosition;
    private string strFilePath = null;

    /// <summary>
    /// Filled by RememberOrigValue or taken over by CopyOrigValue; InvExecute writes it back to the
    /// generator.
    /// </summary>
    private string strOrigFilePath = null;
    #endregion

    public override string GenerateDescription(MainViewModel engine)
    {
        return "Open video: " + strFilePath;
    }

    #region Copy / Clone / Clear 
    /// <summary>
    /// Resets only the target; both paths keep their values until Copy overwrites them.
    /// </summary>
    public override void Clear()
    {
        elementPosition = -1;
        vsGuid = SceneKey.Unset;
    }

    public override void Copy(CommandBase2 a)
    {
        Clear();

        SetMjpegFilePathAction aa = (SetMjpegFilePathAction)a;
        vsGuid = aa.vsGuid;
        elementPosition = aa.elementPosition;
        strFilePath = aa.strFilePath;

        strOrigFilePath = aa.strOrigFilePath;
    }

    public override CommandBase2 Clone()
    {
        SetMjpegFilePathAction a = new SetMjpegFilePathAction();
        a.Copy(this);

        return a;
    }
    #endregion

    #region Execution / InvExecution
    public override void Execute(MainViewModel engine)
    {
        // Find the target video scene
        Workspace w = engine.Workspace;
        VideoScene vs = w.Find(vsGuid) as VideoScene;
        // The scene must be a VideoScene and the element's generator an IGMjpeg; otherwise the as
        // casts give null and the dereference that follows throws.
        IGMjpeg ig = vs.Elements[elementPosition].IG as IGMjpeg;

        ig.FilePath = strFilePath;

        // With the new shell open, only its active view is refreshed and only when it shows a
        // video scene; otherwise the last opened classic window updates its controls, and a
        // MainWindow also previews the scene again.
        ShellWindow wnd = engine.NewShellWindow;
        if (wnd != null)
        {
            if (wnd.ActiveView is VideoSceneView vsv)
            {
                vsv.Refresh();
            }
        }
        else
        {
            LSSWindow main_wnd = engine.LastOpenedWindow;
            if (main_wnd != null)
            {
                main_wnd.UpdateControls();
                if (main_wnd is MainWindow)
                    main_wnd.OnScenePreview(vsGuid);
            }
        }
    }

    /// <summary>
    /// Mirrors Execute but writes the remembered original path, followed by the same window
    /// refresh.
    /// </summary>
    public override void InvExecute(MainViewModel engine)
    {
        // Find the target video scene
        Workspace w = engine.Workspace;
        VideoScene vs = w.Find(vsGuid) as VideoScene;
        IGMjpeg ig = vs.Elements[elementPosition].IG as IGMjpeg;

        ig.FilePath = strOrigFilePath;

        ShellWindow wnd = engine.NewShellWindow;
        if (wnd != null)
        {
            if (wnd.ActiveView is VideoSceneView vsv)
            {
                vsv.Refresh();
            }
        }
        else
        {
            LSSWindow main_wnd = engine.LastOpenedWindow;
            if (main_wnd != null)
            {
                main_wnd.UpdateControls();
                if (main_wnd is MainWindow)
                    main_wnd.OnScenePreview(vsGuid);
            }
        }
    }
    #endregion

    #region Orig Value
    public override void RememberOrigValue(MainViewModel engine)
    {
        Workspace w = engine.Workspace;
        VideoScene vs = w.Find(vsGuid) as VideoScene;
        IGMjpeg ig = vs.Elements[elementPosition].IG as IGMjpeg;

        strOrigFilePath = ig.FilePath;
    }

    /// <summary>
    /// Takes the original path from a matching command and reports whether it did; when they do not
    /// match, this command is left unchanged and false is returned.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 a)
    {
        if (!CompareProperty(a))
            return false;

        SetMjpegFilePathAction b = a as SetMjpegFilePathAction;
        strOrigFilePath = b.strOrigFilePath;

        return true;
    }

    /// <summary>
    /// Only the type name and element position are compared, so commands on different scenes or
    /// with different paths still count as matching.
    /// </summary>
    public override bool CompareProperty(CommandBase2 a)
    {
        if (a.TypeName != TypeName)
            return false;

        SetMjpegFilePathAction b = a as SetMjpegFilePathAction;
        return this.elementPosition == b.elementPosition;
    }
    #endregion
}
