/// <summary>
/// Action that sets the global repeat setting of the player
/// </summary>
public sealed partial class SetShowRepeatAction : CommandBase2
{
    /// <summary>
    /// One of Off, On or Switch; Execute reads it to decide how GlobalRepeat changes.
    /// </summary>
    private RepeatSetting mode;

    public SetShowRepeatAction(RepeatSetting mode)
    {
        this.mode = mode;
    }

    public override string TypeName => "SetShowRepeat";
    public override ActionKind ActionType => ActionKind.Control;

    public RepeatSetting RepeatMode => mode;

    public override string GenerateDescription(MainViewModel eeModel)
    {
        // Any RepeatSetting value other than these three gives an empty description.
        return mode == RepeatSetting.Off ? "Repeat Off" : mode == RepeatSetting.On ? "Repeat On" : mode == RepeatSetting.Switch ? "Repeat Switch" : "";
    }

    public override void Clear()
    {
        // Clear falls back to Off, which Copy then overwrites with the source action's mode.
        mode = RepeatSetting.Off;
    }

    public override void Copy(CommandBase2 copyFrom)
    {
        Clear();

        var other = (SetShowRepeatAction)copyFrom;
        mode = other.mode;

    }

    public override CommandBase2 Clone()
    {
        var newCopy = new SetShowRepeatAction();

        newCopy.Copy(this);

        return newCopy;
    }

    public override void Execute(MainViewModel eeModel)
    {
        // Off and On set the flag directly, while Switch inverts it; for example, Switch turns a
        // GlobalRepeat of true into false.
        if (mode == RepeatSetting.Off)
        {
            eeModel.GlobalRepeat = false;
        }
        else if (mode == RepeatSetting.On)
        {
            eeModel.GlobalRepeat = true;
        }
        else if (mode == RepeatSetting.Switch)
        {
            // toggle mode
            eeModel.GlobalRepeat = !eeModel.GlobalRepeat;
        }

        // The player takes the resulting global flag so that the two stay in step; without a
        // player only the flag changes.
        if (eeModel.Player != null)
        {
            eeModel.Player.Repeat = eeModel.GlobalRepeat;
        }
    }

    /// <summary>
    /// Only refreshes the main window's timeline for the selected show, and does nothing when no
    /// show is selected or no timeline is found.
    /// </summary>
    public override void ExecuteCore(MainViewModel eeModel)
    {
        var show = eeModel.SelectedShow;

        if (show == null)
        {
            return;
        }

        var timeline = eeModel.GetMainWindowTimeline(show.Timeline);

        if (timeline != null)
        {
            timeline.UpdateButtons();
            timeline.UpdatePlayerControls();
            timeline.Redraw();
        }
    }
}
