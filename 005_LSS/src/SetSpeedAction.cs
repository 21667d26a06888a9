/*
 * Sets the live animation speed as a command. MatchesParameter takes the value from parameter slot
 * 0 and scales it by 1000, and Execute writes it to LiveSettings.AnimationSpeedPerc. ExecuteCore
 * then redraws the previews of whichever main windows exist and are not already redrawing
 * regularly.
 */
#region GUI

#region Plugins

public sealed partial class SetSpeedAction : CommandBase2
{
    /// <summary>
    /// Value written to LiveSettings.AnimationSpeedPerc by Execute.
    /// </summary>
    private int OnTextDuration;

    public SetSpeedAction(int onTextDuration)
    {
        this.OnTextDuration = onTextDuration;
    }

    public override string TypeName => "SetSpeed";

    public override string DisplayName => "Speed";

    public override ActionKind ActionType => ActionKind.Control;

    public override bool MatchesParameter(int index, double val)
    {
        if (index == 0)
        {
            // Example: val 1.25 becomes 1250, and val 0.0004 rounds to 0; any index other than 0
            // is rejected and leaves the value unchanged.
            OnTextDuration = (int)System.Math.Round(val * 1000);

            return true;
        }

        return false;
    }

    public override string GenerateDescription(MainViewModel MasterController)
    {
        return "Speed";
    }

    public override void Clear()
    {
        OnTextDuration = 0;
    }

    public override void Copy(CommandBase2 Obj)
    {
        Clear();

        // Obj must be a SetSpeedAction, otherwise this cast throws InvalidCastException.
        var loOnText = (SetSpeedAction)Obj;

        this.OnTextDuration = loOnText.OnTextDuration;
    }

    public override CommandBase2 Clone()
    {
        var Res = new SetSpeedAction();

        Res.Copy(this);

        return Res;
    }

    public override void Execute(MainViewModel loMasterController)
    {
        loMasterController.LiveSettings.AnimationSpeedPerc = this.OnTextDuration;
    }

    public override void InvExecute(MainViewModel loMasterController)
    {
    }

    public override void ExecuteCore(MainViewModel loMasterController)
    {
        // Each window is redrawn only when it exists and is not in regular redrawing mode.
        if (loMasterController.MainWindow != null && !loMasterController.MainWindow.IsRegularRedrawing)
            loMasterController.MainWindow.RedrawPreviews();

        if (loMasterController.NewMainWindow != null && !loMasterController.NewMainWindow.IsRegularRedrawing)
            loMasterController.NewMainWindow.RedrawPreviews();
    }

    public override bool Load(FenbeRa.Xml.XmlLoadFile Info, System.Xml.XmlNode Node)
    {
        return true;
    }
}

#endregion

#endregion
