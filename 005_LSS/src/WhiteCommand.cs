/*
 * Control command that writes a white level into the live settings. TestOption maps a value from 0
 * to 1 onto 0 to 255. ExecuteCore redraws previews on either main window unless that window
 * already redraws regularly.
 */
global using SetWhiteAction = WhiteCommand;
/// <summary>
/// Set white
/// </summary>
public sealed partial class WhiteCommand : IEditCommand
{
    /// <summary>
    /// Level written to LiveSettings.White; Clear sets it to 0.
    /// </summary>
    private int White;

    #region Properties

    public override string TypeName => "SetWhite";

    public override string DisplayName => "White";

    public override ActionKind ActionType => ActionKind.Control;

    #endregion

    #region Construction

    public WhiteCommand()
    {
    }

    public WhiteCommand(int a)
    {
        White = a;
    }

    #endregion

    #region Methods

    public override bool TestOption(int index, double a)
    {
        if (index == 0)
        {
            // The value is rounded without clamping: 0.5 gives 128 and 1.0 gives 255, while inputs
            // outside 0 to 1 fall outside 0 to 255.
            White = (int)System.Math.Round(a * 255.0);
            return true;
        }

        // Only option 0 is recognised; any other index leaves the level unchanged.
        return false;
    }

    public override string GenerateDescription(ActionContext context)
    {
        return "SetWhite";
    }

    public override void Clear()
    {
        White = 0;
    }

    public override void Copy(IEditCommand act)
    {
        Clear();

        WhiteCommand source = (WhiteCommand)act;

        White = source.White;
    }

    public override IEditCommand Clone()
    {
        WhiteCommand newAction = new WhiteCommand();

        newAction.Copy(this);

        return newAction;
    }

    public override void Execute(ActionContext processData)
    {
        processData.LiveSettings.White = White;
    }

    public override void InvExecute(ActionContext processData)
    {
    }

    public override void ExecuteCore(ActionContext conf)
    {
        // Each window is checked on its own, so both redraw when both exist and neither redraws
        // regularly.
        if (conf.MainWindow != null && !conf.MainWindow.IsRegularRedrawing)
            conf.MainWindow.RedrawPreviews();

        if (conf.NewMainWindow != null && !conf.NewMainWindow.IsRegularRedrawing)
            conf.NewMainWindow.RedrawPreviews();
    }

    public override bool Load(FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode ie)
    {
        return true;
    }

    #endregion
}
