/*
 * Undoable edit that sets DurationMs on the text image generator of one element, picked by index,
 * in the video scene being edited. RememberOrigValue reads the current duration first so
 * InvExecute can write it back, and Execute writes the new one. After either write, the video
 * scene view is refreshed when it is the shell window's active view. When there is no shell
 * window, the last opened window updates its controls instead.
 */
global using SetTextDurationAction = SetIgTextDurationEdit;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using FenbeRa.Xml;

public sealed class SetIgTextDurationEdit : CommandBase2
{
    /// <summary>
    /// -1 in each field marks a value not yet set.
    /// </summary>
    private int m_ElementIndex = -1;
    private long m_NewDuration = -1;
    private long m_OriginalDuration = -1;

    public SetIgTextDurationEdit() { }

    public SetIgTextDurationEdit(int elemIndex, long duration)
    {
        this.m_ElementIndex = elemIndex;
        this.m_NewDuration = duration;
    }

    public override string TypeName
    {
        get { return "SetIGTextDuration"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel state)
    {
        VideoScene videoScene = state.VideoSceneForEdit;
        // The discarded lookup still throws when the index is out of range; the text shows the
        // recorded original duration, which is -1 until one has been recorded.
        _ = videoScene.Elements[m_ElementIndex];
        return $"Set duration: {m_OriginalDuration}";
    }
    public override void Clear()
    {
        // Only the index is reset; Copy then overwrites all three fields.
        this.m_ElementIndex = -1; 
    }

    public override void Copy(CommandBase2 command)
    {
        Clear();

        SetIgTextDurationEdit src = (SetIgTextDurationEdit)command;
        m_ElementIndex = src.m_ElementIndex;
        m_NewDuration = src.m_NewDuration;
        m_OriginalDuration = src.m_OriginalDuration;            
    }

    public override CommandBase2 Clone()
    {
        SetIgTextDurationEdit cmd = new SetIgTextDurationEdit();
        cmd.Copy(this);
        return cmd;
    }

    public override void Execute(MainViewModel state)
    {
        VideoScene videoScene = state.VideoSceneForEdit;
        // The element's generator must be an IGText; otherwise the as-cast yields null and the
        // assignment throws NullReferenceException.
        IGText igText = videoScene.Elements[m_ElementIndex].IG as IGText;
        igText.DurationMs = m_NewDuration;

        ShellWindow shellWindow = state.NewShellWindow;
        // With a shell window whose active view is something else, nothing is refreshed.
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is VideoSceneView view)
            {
                view.Refresh();
            }
        }
        else
        {
            var lastOpenedWindow = state.LastOpenedWindow;
            if (lastOpenedWindow != null)
            {
                lastOpenedWindow.UpdateControls();
            }
        }
    }

    public override void InvExecute(MainViewModel state)
    {
        VideoScene videoScene = state.VideoSceneForEdit;
        IGText igText = videoScene.Elements[m_ElementIndex].IG as IGText;
        igText.DurationMs = m_OriginalDuration;

        ShellWindow shellWindow = state.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is VideoSceneView view)
            {
                view.Refresh();
            }
        }
        else
        {
            var lastOpenedWindow = state.LastOpenedWindow;
            if (lastOpenedWindow != null)
            {
                lastOpenedWindow.UpdateControls();
            }
        }
    }

    public override void RememberOrigValue(MainViewModel state)
    {
        VideoScene videoScene = state.VideoSceneForEdit;
        IGText igText = videoScene.Elements[m_ElementIndex].IG as IGText;
        m_OriginalDuration = igText.DurationMs;
    }

    public override bool CopyOrigValue(CommandBase2 command)
    {
        // On a mismatch nothing is copied, and false tells the caller.
        if (!CompareProperty(command))
            return false;

        SetIgTextDurationEdit cmp = command as SetIgTextDurationEdit;
        m_OriginalDuration = cmp.m_OriginalDuration;

        return true;
    }

    public override bool CompareProperty(CommandBase2 command)
    {
        if (command.TypeName != TypeName)
            return false;

        SetIgTextDurationEdit cmd = command as SetIgTextDurationEdit;
        // Two duration edits match only on the same element, e.g. index 3 and 3 but not 3 and 4.
        return m_ElementIndex == cmd.m_ElementIndex;
    }
}
