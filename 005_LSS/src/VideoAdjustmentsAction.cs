/// <summary>
/// Undoable edit of the ColorAdjustments addressed by an ElementAddress. RememberOrigValue clones
/// the target's current values, Execute copies the new values into the target, and InvExecute
/// copies the saved values back. The target is resolved again through Workspace.ResolveVideoTarget
/// on every call rather than kept. After each change, the active VideoSceneView is refreshed when
/// the new shell exists; when there is no shell, the last opened legacy window updates its
/// controls.
/// </summary>
public sealed class VideoAdjustmentsAction : CommandBase2
{
    /// <summary>
    /// Selects which adjustment set is edited; it is also the value CompareProperty matches on.
    /// </summary>
    ElementAddress m_AdjustMethod = ElementAddress.Unset;
    ColorAdjustments m_VideoAdjust = null;
    ColorAdjustments m_OrigVideoAdjust = null;

    public VideoAdjustmentsAction() { }
    public VideoAdjustmentsAction(ElementAddress adjustMethod, ColorAdjustments videoAdjust)
    {
        m_AdjustMethod = adjustMethod;
        // The reference is stored as given; cloning happens only in Copy.
        m_VideoAdjust = videoAdjust;
    }
    public override string TypeName
    { get { return "SetVideoAdjustments"; } }

    public override ActionKind ActionType
    { get { return ActionKind.Edit; } }

    public override string GenerateDescription(MainViewModel aeDatabase)
    {
        return "Change video adjustments";
    }

    public override void Clear()
    {
        m_AdjustMethod = ElementAddress.Unset;
        m_VideoAdjust = null;
        m_OrigVideoAdjust = null;
    }

    public override void Copy(CommandBase2 aeAction)
    {
        Clear();
        VideoAdjustmentsAction sva = aeAction as VideoAdjustmentsAction;
        m_AdjustMethod = sva.m_AdjustMethod;
        m_VideoAdjust = sva.m_VideoAdjust.Clone();
        m_OrigVideoAdjust = sva.m_OrigVideoAdjust.Clone();
    }

    public override CommandBase2 Clone()
    {
        VideoAdjustmentsAction ret = new VideoAdjustmentsAction();
        ret.Copy(this);
        return ret;
    }

    public override void Execute(MainViewModel aeDatabase)
    {
        ColorAdjustments adj = aeDatabase.Workspace.ResolveVideoTarget(m_AdjustMethod);
        adj.CopyFrom(m_VideoAdjust);
        var shellWindow = aeDatabase.NewShellWindow;
        // When the shell exists but a different view is active, nothing is refreshed, because the
        // legacy window is updated only when there is no shell.
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView videoSceneView)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            LSS.GUI.LSSWindow wnd = aeDatabase.LastOpenedWindow;
            if (wnd != null) wnd.UpdateControls();
        }
    }

    public override void InvExecute(MainViewModel aeDatabase)
    {
        ColorAdjustments adj = aeDatabase.Workspace.ResolveVideoTarget(m_AdjustMethod);
        adj.CopyFrom(m_OrigVideoAdjust);
        var shellWindow = aeDatabase.NewShellWindow;
        if (shellWindow != null)
        {
            if (shellWindow.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView videoSceneView)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            LSS.GUI.LSSWindow wnd = aeDatabase.LastOpenedWindow;
            if (wnd != null) wnd.UpdateControls();
        }
    }

    public override void RememberOrigValue(MainViewModel aeDatabase)
    {
        ColorAdjustments adj = aeDatabase.Workspace.ResolveVideoTarget(m_AdjustMethod);
        // The snapshot is a clone rather than the resolved object itself, because Execute later
        // writes the new values into that same object.
        m_OrigVideoAdjust = adj.Clone();
    }

    public override bool CopyOrigValue(CommandBase2 action)
    {
        if (!CompareProperty(action)) return false;
        VideoAdjustmentsAction sva = action as VideoAdjustmentsAction;
        m_OrigVideoAdjust = sva.m_OrigVideoAdjust.Clone();
        return true;
    }

    public override bool CompareProperty(CommandBase2 action)
    {
        // Actions match only when both the type and the edited address are equal, so CopyOrigValue
        // passes snapshots only between edits of the same adjustment set.
        if (action.TypeName != this.TypeName) return false;
        VideoAdjustmentsAction sva = action as VideoAdjustmentsAction;
        return sva.m_AdjustMethod == m_AdjustMethod;
    }
}
