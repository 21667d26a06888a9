/*
 * Undoable edit that sets the edited video scene's duration, described in milliseconds.
 * RememberOrigValue captures the current duration before Execute so InvExecute can write it back.
 * Both directions then refresh either the shell's active video scene view or, without a shell, the
 * last opened window. CopyOrigValue lets a matching command take over another one's saved
 * original.
 */
using FenbeRa.Xml;
using LSS.GUI.NewDesign.Shell;

[ByteMarker(1)][ByteTag(0)]
public sealed partial class VideoSceneDurationAction : CommandBase2
{
    long m_val;
    /// <summary>
    /// The saved original is 0 until RememberOrigValue or CopyOrigValue fills it.
    /// </summary>
    long m_origVal;

    public VideoSceneDurationAction()
    {
    }

    public VideoSceneDurationAction (long val)
    {
        m_val = val;
    }

    public override string TypeName => "SetVideoSceneDuration";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel env)
    {
        return $"Set duration {m_val} ms";
    }

    public override void Clear()
    {
        m_val = 0;
        m_origVal = 0;
    }

    public override void Copy(CommandBase2 src)
    {
        Clear();

        // src must be a VideoSceneDurationAction: with `as`, any other type gives null and the
        // next line throws.
        VideoSceneDurationAction spCloneSrc = src as VideoSceneDurationAction;

        m_val = spCloneSrc.m_val;
        m_origVal = spCloneSrc.m_origVal;
    }

    public override CommandBase2 Clone()
    {
        VideoSceneDurationAction retVal = new VideoSceneDurationAction();

        retVal.Copy(this);

        return retVal;
    }

    public override void Execute(MainViewModel env)
    {
        // Execute does not save the old value itself. With duration 5000 and m_val 8000,
        // RememberOrigValue stores 5000, Execute sets 8000 and InvExecute restores 5000. Without
        // RememberOrigValue, InvExecute would set 0.
        env.VideoSceneForEdit.Duration = m_val;
        ShellWindow newShellWindow = env.NewShellWindow;

        if (newShellWindow != null)
        {
            // With a shell open, a different active view is not refreshed, and the last opened
            // window is skipped as well.
            if (newShellWindow.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView)
            {
                LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView activeView = newShellWindow.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
                activeView.Refresh();
            }
            return;
        }

        LSS.GUI.LSSWindow lastOpenedWindow = env.LastOpenedWindow;

        if (lastOpenedWindow != null)
            lastOpenedWindow.UpdateControls();
    }

    public override void InvExecute(MainViewModel env)
    {
        // Restores the value saved by RememberOrigValue or CopyOrigValue.
        env.VideoSceneForEdit.Duration = m_origVal;
        ShellWindow newShellWindow = env.NewShellWindow;

        if (newShellWindow != null)
        {
            if (newShellWindow.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView)
            {
                LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView activeView = newShellWindow.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
                activeView.Refresh();
            }
            return;
        }

        LSS.GUI.LSSWindow lastOpenedWindow = env.LastOpenedWindow;

        if (lastOpenedWindow != null)
            lastOpenedWindow.UpdateControls();
    }

    public override void RememberOrigValue(MainViewModel env)
    {
        m_origVal = env.VideoSceneForEdit.Duration;
    }

    public override bool CopyOrigValue(CommandBase2 src)
    {
        // On a mismatch the method returns false and leaves this command's saved original
        // unchanged.
        if (!CompareProperty(src))
            return false;

        VideoSceneDurationAction spCloneSrc = src as VideoSceneDurationAction;

        m_origVal = spCloneSrc.m_origVal;
        return true;
    }

    public override bool CompareProperty(CommandBase2 src)
    {
        // Only TypeName is compared, so any two VideoSceneDurationAction instances match, whatever
        // their target durations.
        return src.TypeName == TypeName;
    }
}
