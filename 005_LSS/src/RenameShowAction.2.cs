/*
 * Two undoable edit commands. RenameShowAction changes a show's name by its index in the workspace
 * show list, and RememberOrigValue must run first so that InvExecute can restore the earlier name.
 * Both directions refresh the show controls on whichever main windows exist. Certain exact names
 * also trigger diagnostic switches on the action context before the rename. RepeatModeAction
 * builds a CompositeCommand on first use and forwards every execute, undo and remember call to it.
 * That command pauses and resumes playback around the repeat change when a player is running.
 */
global using RepeatShowAction = RepeatModeAction;
using System;
using LSS;
using FenbeRa.Xml;
using System.Xml;
using LSS.GUI;
using LSS.GUI.NewDesign;
using LSS.GUI.Timelines;
using ReactiveUI;

public sealed class RenameShowAction : IEditCommand
{
    #region Constructor
    public RenameShowAction()
    {
    }

    /// <summary>
    /// showIndex indexes ctx.Workspace.WEShows.Shows, so it must still be valid when the action
    /// runs.
    /// </summary>
    public RenameShowAction(int showIndex, string newName)
    {
        m_ShowIndex = showIndex;
        m_NewName = newName;
    }
    #endregion

    #region Properties
    // Operation type.
    public override string TypeName
    {
        get { return "RenameShow"; }
    }
    // Operation action type.
    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }
    #endregion

    #region Public methods
    // Generates a human-readable representation of the operation.
    public override string GenerateDescription(ActionContext ctx)
    {
        return "Rename " + m_NewName;
    }

    // Clears this operation.
    public override void Clear()
    {
        m_NewName = "";
        m_OriginalName = "";
        // An index of -1 means a cleared action; running it then would fail on the list index.
        m_ShowIndex = -1;
    }

    // Makes this instance clonned from the source one.
    public override void Copy(IEditCommand source)
    {
        Clear();
        // The direct cast throws InvalidCastException if the source is another command type.
        RenameShowAction actionSource = (RenameShowAction)source;
        m_NewName = actionSource.m_NewName;
        m_OriginalName = actionSource.m_OriginalName;
        m_ShowIndex = actionSource.m_ShowIndex;
    }

    // Makes the copy of this instance.
    public override IEditCommand Clone()
    {
        RenameShowAction clonedAction = new RenameShowAction();
        clonedAction.Copy(this);
        return clonedAction;
    }

    // Performs the operation in direct direction.
    public override void Execute(ActionContext ctx)
    {
        // Comparisons are on the lowercased name. A matching phrase still goes on to become the
        // show's name below, since no branch returns early.
        if (m_NewName.ToLower() == "crash please"
            || m_NewName.ToLower() == "please crash")
        {
            LSS.ExceptionHandler.LSSUnhandledExceptionHandler.TestCrash();
        }

        if (m_NewName.ToLower() == "/debug on")
        {
            ctx.DebugPresenterTiming = true;
        }

        if (m_NewName.ToLower() == "/debug off")
        {
            ctx.DebugPresenterTiming = false;
        }

        if (m_NewName.ToLower() == "/newdesign on")
        {
            ctx.UseNewDesign = true;
        }

        if (m_NewName.ToLower() == "/newdesign off")
        {
            ctx.UseNewDesign = false;
        }


        // The name is applied before the UI refresh, so the tabs and controls read the new value.
        Show show = ctx.Workspace.WEShows.Shows[m_ShowIndex];
        show.Name = this.m_NewName;
        if (ctx.MainWindow != null)
            if (ctx.MainWindow.ShowsUC != null)
                ctx.MainWindow.ShowsUC.UpdateShowTabs();

        if (ctx.NewMainWindow != null)
            if (ctx.NewMainWindow.ShowsUC != null)
                ctx.NewMainWindow.ShowsUC.UpdateControls();
    }

    // Performs the operation in inverted direction.
    public override void InvExecute(ActionContext ctx)
    {
        // Restores whatever RememberOrigValue stored; without that call the name becomes null.
        Show show = ctx.Workspace.WEShows.Shows[m_ShowIndex];
        show.Name = this.m_OriginalName;
        if (ctx.MainWindow != null)
            if (ctx.MainWindow.ShowsUC != null)
                ctx.MainWindow.ShowsUC.UpdateShowTabs();

        if (ctx.NewMainWindow != null)
            if (ctx.NewMainWindow.ShowsUC != null)
                ctx.NewMainWindow.ShowsUC.UpdateControls();
    }

    // Stores original value.
    public override void RememberOrigValue(ActionContext ctx)
    {
        Show show = ctx.Workspace.WEShows.Shows[m_ShowIndex];
        m_OriginalName = show.Name;
    }
    #endregion

    private string m_OriginalName;
    private string m_NewName;
    private int m_ShowIndex;
}

public sealed partial class RepeatModeAction : IEditCommand
{
    public RepeatModeAction()
    {
    }

    public RepeatModeAction(SetRepeatAction.RepeatKind showRepeatMode)
    {
        this.m_ShowRepeatMode = showRepeatMode;
    }

    public override string TypeName
    {
        get { return "EnableShowRepeat"; }
    }

    public override string DisplayName
    {
        get { return "Repeat"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Control; }
    }

    /// <summary>
    /// Changing the mode drops the cached operation, so the next call rebuilds it with the new
    /// mode.
    /// </summary>
    public SetRepeatAction.RepeatKind RepeatMode 
    {
        get { return m_ShowRepeatMode; }
        set
        {
            if (m_ShowRepeatMode == value)
                return;

            m_ShowRepeatMode = value;
            this.RaisePropertyChanged("RepeatMode");
            this.RaisePropertyChanged("RepeatModeReadonly");
            m_Operation = null;
        }
    }

    public SetRepeatAction.RepeatKind RepeatModeReadonly
    {
        get { return m_ShowRepeatMode; }
    }

    /// <summary>
    /// Only an oldValue of 1 maps to a result, the current mode as an int; every other value gives
    /// -1.
    /// </summary>
    public override int FindIndex(int oldValue)
    {
        switch (oldValue)
        {
            case 1: return (int)m_ShowRepeatMode;
            default: return -1;
        }
    }

    public override bool TestOption(int version, int value)
    {
        if (version == 1)
        {
            RepeatMode = (SetRepeatAction.RepeatKind)value;
            // Also reset here because the setter returns early when the value is unchanged.
            m_Operation = null;
            return true;
        }

        return false;
    }

    // Generates a human-readable representation of the operation.
    public override string GenerateDescription(ActionContext ctx)
    {
        switch(m_ShowRepeatMode)
        {
            case SetRepeatAction.RepeatKind.Off:
                return "Repeat Off";
            case SetRepeatAction.RepeatKind.On:
                return "Repeat On";
            case SetRepeatAction.RepeatKind.Switch:
                return "Repeat Switch";
            default:
                // Values outside the three known kinds, such as a loaded integer 7, give an empty
                // description.
                return "";
        }
    }

    // Clears this operation.
    public override void Clear()
    {
        // Only the mode is reset; an already built operation is kept.
        m_ShowRepeatMode = SetRepeatAction.RepeatKind.Off;
    }

    // Makes this instance clonned from the source one.
    public override void Copy(IEditCommand source)
    {
        Clear();
        RepeatModeAction sa = (RepeatModeAction)source;
        // The cached operation is not copied, so a clone builds its own on first use.
        m_ShowRepeatMode = sa.m_ShowRepeatMode;
    }

    // Makes the copy of this instance.
    public override IEditCommand Clone()
    {
        RepeatModeAction clone = new RepeatModeAction();
        clone.Copy(this);
        return clone;
    }

    // Performs the operation in direct direction.
    public override void Execute(ActionContext ctx)
    {
        // Execute, InvExecute, RememberOrigValue and ExecuteCore all share one lazily built
        // composite, so values remembered by it are available to the later undo.
        if (m_Operation == null)
            FillOperation(ctx);

        m_Operation.Execute(ctx);
    }

    // Performs the operation in inverted direction.
    public override void InvExecute(ActionContext ctx)
    {
        if (m_Operation == null)
            FillOperation(ctx);

        m_Operation.InvExecute(ctx);
    }

    // Stores original value.
    public override void RememberOrigValue(ActionContext ctx)
    {
        if (m_Operation == null)
            FillOperation(ctx);

        m_Operation.RememberOrigValue(ctx);
    }

    public override void ExecuteCore(ActionContext ctx)
    {
        if (m_Operation == null)
            FillOperation(ctx);

        m_Operation.ExecuteCore(ctx);
    }

    /// <summary>
    /// With no player, or a stopped one, the composite only sets the repeat mode. With a playing
    /// player it stops the show, sets the mode and then restarts from the captured position.
    /// </summary>
    private void FillOperation(ActionContext ctx)
    {
        TimelinePlayer player = ctx.Player;
        if (player == null)
        {
            m_Operation = new CompositeCommand(
                        new SetRepeatAction(m_ShowRepeatMode),
                        true, "");
        }
        else
        {
            // Clone current position.
            if (player.IsPlaying)
            {
                long newPosition = 0;
                // Exact type checks; any other player type, including subclasses, restarts from
                // position 0.
                if (player.GetType() == typeof(ClockPlayer))
                {
                    newPosition = ctx.RenderingContext.GetFrameQueue().GetPosition();
                    // Negative queue positions are clamped to 0 before being used as the restart
                    // time.
                    if (newPosition < 0)
                        newPosition = 0;
                }
                else if (player.GetType() == typeof(MusicPlayer))
                {
                    newPosition = ctx.RenderingContext.GetFrameQueue().GetPosition();
                    if (newPosition < 0)
                        newPosition = 0;
                }
                else if (player.GetType() == typeof(MTCPlayer))
                {
                    MTCPlayer mtcPlayer = (MTCPlayer)player;
                    FrameQueue frameQueue = ctx.RenderingContext.GetFrameQueue();
                    // An MTC player that is not allowed to play restarts from 0 instead of the
                    // queue position.
                    newPosition = mtcPlayer.IsAllowedPlaying ? frameQueue.GetPosition() : 0;
                }

                m_Operation = new CompositeCommand(
                            new StopShowAction(0, true)
                            , new SetRepeatAction(m_ShowRepeatMode)
                            , new StartTimeAction(newPosition, false, StartTimeAction.RepeatSetting.Milliseconds)
                            , true
                            , ""
                            );
            }
            else
            {
                m_Operation = new CompositeCommand(
                            new SetRepeatAction(m_ShowRepeatMode)
                            , true, "");
            }
        }
    }

    public override void Save(FenbeRa.Xml.XmlSaveFile save, XmlElement elem)
    {
        int mode = (int)m_ShowRepeatMode;
        XmlUtils.AppendElement(save.XmlDoc, elem, "RepeatMode", mode.ToString());
    }

    public override bool Load(FenbeRa.Xml.XmlLoadFile lf, XmlNode node)
    {
        int integerMode = 0;
        int mode = 0;
        foreach (XmlNode curNode in node.ChildNodes)
        {
            XmlNode curChildNode = curNode;
            // Integers 0..int.MaxValue are accepted and cast without checking that they name a
            // defined kind. If several RepeatMode elements exist, the last one wins.
            if (XmlUtils.TryToLoadInt(curChildNode, "RepeatMode", 0, int.MaxValue, ref integerMode))
            {
                SetRepeatAction.RepeatKind storedMode = (SetRepeatAction.RepeatKind)integerMode;
                m_ShowRepeatMode = storedMode;
                mode++;
            }
        }

        // Loading succeeds only if at least one RepeatMode element was read; otherwise the mode
        // stays as it was.
        return (mode >= 1);
    }

    private SetRepeatAction.RepeatKind m_ShowRepeatMode;
    /// <summary>
    /// Null until first use and after each mode change; rebuilt by FillOperation.
    /// </summary>
    private CompositeCommand m_Operation;
}
