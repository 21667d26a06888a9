global using SetShowRepeatAction = SetRepeatAction;
public sealed partial class SetRepeatAction : IEditCommand
{
    private RepeatKind mRepeatMode;

    public SetRepeatAction()
    {
        mRepeatMode = RepeatKind.Off;
    }

    public SetRepeatAction(RepeatKind repeatMode)
    {
        mRepeatMode = repeatMode;
    }

    public override string TypeName => "SetShowRepeat";

    public override ActionKind ActionType => ActionKind.Control;

    public RepeatKind RepeatMode
    {
        get
        {
            return mRepeatMode;
        }
    }

    public override string GenerateDescription(ActionContext editor)
    {
        if (mRepeatMode == RepeatKind.RT_Off)
        {
            return "Repeat Off";
        }

        if (mRepeatMode == RepeatKind.RT_On)
        {
            return "Repeat On";
        }

        if (mRepeatMode == RepeatKind.RT_Toggle)
        {
            return "Repeat Switch";
        }

        // Empty text for any repeat kind other than the three handled.
        return "";
    }

    public override void Clear()
    {
        mRepeatMode = RepeatKind.RT_Off;
    }

    /// <summary>
    /// Throws InvalidCastException if given a different command type.
    /// </summary>
    public override void Copy(IEditCommand actionParameter)
    {
        Clear();
        SetRepeatAction setShowRepeatParameter = (SetRepeatAction)actionParameter;
        mRepeatMode = setShowRepeatParameter.mRepeatMode;
    }

    public override IEditCommand Clone()
    {
        SetRepeatAction setShowRepeatParameter = new SetRepeatAction();
        setShowRepeatParameter.Copy(this);
        return setShowRepeatParameter;
    }

    public override void Execute(ActionContext editor)
    {
        if (mRepeatMode == RepeatKind.RT_Off)
        {
            editor.GlobalRepeat = false;
        }
        else if (mRepeatMode == RepeatKind.RT_On)
        {
            editor.GlobalRepeat = true;
        }
        else if (mRepeatMode == RepeatKind.RT_Toggle)
        {
            // Toggle depends on the current flag, so running it twice restores the original value.
            editor.GlobalRepeat = !editor.GlobalRepeat;
        }

        // The player, when present, is kept in step with the editor flag.
        if (editor.Player != null)
        {
            editor.Player.Repeat = editor.GlobalRepeat;
        }
    }

    /// <summary>
    /// Does nothing when no show is selected or its timeline has no control.
    /// </summary>
    public override void ExecuteCore(ActionContext editor)
    {
        Show selectedShow = editor.SelectedShow;
        if (selectedShow == null)
        {
            return;
        }

        LSS.GUI.MainWindow.TimelineUC timelineUC = editor.GetTimelineControl(selectedShow.Timeline);
        if (timelineUC != null)
        {
            timelineUC.UpdateButtons();
            timelineUC.UpdatePlayerControls();
            timelineUC.Redraw();
        }
    }

    /// <summary>
    /// Off, On or Switch (toggle) of the global show repeat; saved as its int (RepeatModeAction),
    /// so the values stand in that order. The other names are those the callers use.
    /// </summary>
    public enum RepeatKind
    {
        Off,
        On,
        Switch,
        RT_Off = Off,
        RT_On = On,
        RT_Toggle = Switch,
        SwitchOff = Off,
        SwitchOn = On,
        Toggle = Switch,
        Once = Off,
        Repeat = On,
        // The timeline's repeat button toggles (written by area start).
        LOOP = Switch,
    }

    /// <summary>
    /// The same three settings under the name the show commands (ShowControl, McpCommands) give
    /// them; a SetRepeatAction made from one holds the RepeatKind of the same value.
    /// </summary>
    public enum RepeatSetting
    {
        Off = RepeatKind.Off,
        On = RepeatKind.On,
        Switch = RepeatKind.Switch,
        SwitchOff = Off,
        SwitchOn = On
    }

    public SetRepeatAction(RepeatSetting repeatMode) : this((RepeatKind)repeatMode)
    {
    }
}
