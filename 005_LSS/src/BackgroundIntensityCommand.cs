/*
 * Implements an undoable edit of the workspace view's background intensity. Execute writes the
 * stored new value to ed.WEViews.BackgroundIntensity and InvExecute writes back origValue.
 * origValue is filled only by RememberOrigValue, Copy or CopyOrigValue, so it must be captured
 * before the change for the undo to restore it. Both directions repaint the active MappingView of
 * the new shell if there is one, and otherwise redraw the strip editor of an open MappingWindow.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;

public sealed partial class BackgroundIntensityCommand : CommandBase2
{
    /// <summary>
    /// Intensity that Execute applies, set by the constructor or by Copy.
    /// </summary>
    private float value;
    /// <summary>
    /// Intensity in place before the edit; it stays 0 until it is remembered or copied, and
    /// InvExecute would then write 0.
    /// </summary>
    private float origValue;

    public BackgroundIntensityCommand(float newValue) { value = newValue; }

    public override string TypeName { get { return "SetBackgroundIntensity"; } }
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    public override string GenerateDescription(MainViewModel ed) { return "Set background intensity {intesity}"; }
    public override void Clear() { value = 0; origValue = 0; }
    /// <summary>
    /// The cast throws InvalidCastException when the source is another command type.
    /// </summary>
    public override void Copy(CommandBase2 fromCmdIn) { Clear(); BackgroundIntensityCommand fromCmd = (BackgroundIntensityCommand)fromCmdIn; value = fromCmd.value; origValue = fromCmd.origValue; }

    public override CommandBase2 Clone() { BackgroundIntensityCommand cloned = new BackgroundIntensityCommand(); cloned.Copy(this); return cloned; }
    /// <summary>
    /// The intensity is set on either path; only the repaint target differs, and when neither view
    /// nor window is open nothing is redrawn.
    /// </summary>
    public override void Execute(MainViewModel ed)
    {
        ShellWindow sw = ed.NewShellWindow;
        if (sw != null)
        {
            MappingView mv = sw.ActiveView as MappingView;
            if (mv != null)
            {
                ed.WEViews.BackgroundIntensity = value;
                mv.Refresh();
                return;
            }
        }

        ed.WEViews.BackgroundIntensity = value;
        MappingWindow mw = ed.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        if (mw != null)
        {
            mw.StripEditorDockWindow.UC.Redraw();
        }
    }
    public override void InvExecute(MainViewModel ed)
    {
        ShellWindow sw = ed.NewShellWindow;
        if (sw != null)
        {
            MappingView mv = sw.ActiveView as MappingView;
            if (mv != null)
            {
                ed.WEViews.BackgroundIntensity = origValue;
                mv.Refresh();
                return;
            }
        }

        ed.WEViews.BackgroundIntensity = origValue;
        MappingWindow mw = ed.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
        if (mw != null)
        {
            mw.StripEditorDockWindow.UC.Redraw();
        }
    }

    /// <summary>
    /// Matches any command with the same TypeName, whatever its value.
    /// </summary>
    public override bool CompareProperty(CommandBase2 otherIn) { CommandBase2 other = otherIn; return other.TypeName == TypeName; }

    public override void RememberOrigValue(MainViewModel ed) { origValue = ed.WEViews.BackgroundIntensity; }
    /// <summary>
    /// Always returns true; the cast throws for another command type.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 otherIn) { BackgroundIntensityCommand other = (BackgroundIntensityCommand)otherIn; origValue = other.origValue; return true; }
}
