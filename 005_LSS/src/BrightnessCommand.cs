/*
 * Holds one brightness value and, on Execute, writes it to the live settings' BrightnessDbl, while
 * ExecuteCore asks each open main window that isn't already redrawing on a regular basis to redraw
 * its previews.
 */
using FenbeRa.Xml;
using System.Xml;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class BrightnessCommand : CommandBase2
{
    private double mBrightness;

    public BrightnessCommand(double br)
    {
        mBrightness = br;
    }

    public override string TypeName
    {
        get { return "SetBrightness"; }
    }

    public override string DisplayName
    {
        get { return "Brightness"; }
    }

    public override ActionKind ActionType { get { return ActionKind.Control; } }

    /// <summary>
    /// Index 0 is the only parameter accepted; any other index leaves the brightness unchanged and
    /// returns false.
    /// </summary>
    public override bool MatchesParameter(int index, double val)
    {
        if (index == 0)
        {
            mBrightness = val;
            return true;
        }

        return false;
    }

    public override string GenerateDescription(MainViewModel server)
    {
        return "Brightness";
    }

    public override void Clear()
    {
        mBrightness = 0.0;
    }

    /// <summary>
    /// The argument must be a BrightnessCommand, because the cast throws InvalidCastException for
    /// any other command type.
    /// </summary>
    public override void Copy(CommandBase2 action)
    {
        Clear();
        BrightnessCommand action1 = (BrightnessCommand)action;
        mBrightness = action1.mBrightness;
    }

    public override CommandBase2 Clone()
    {
        BrightnessCommand ret = new BrightnessCommand();
        ret.Copy(this);
        return ret;
    }

    public override void Execute(MainViewModel server)
    {
        server.LiveSettings.BrightnessDbl = mBrightness;
    }

    public override void InvExecute(MainViewModel server)
    {
    }

    /// <summary>
    /// Each window reference is checked on its own because either may be null, and a window that
    /// already redraws regularly is skipped.
    /// </summary>
    public override void ExecuteCore(MainViewModel server)
    {
        if (server.MainWindow != null)
        {
            if (!server.MainWindow.IsRegularRedrawing)
            {
                server.MainWindow.RedrawPreviews();
            }
        }

        if (server.NewMainWindow != null)
        {
            if (!server.NewMainWindow.IsRegularRedrawing)
            {
                server.NewMainWindow.RedrawPreviews();
            }
        }
    }

    public override bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
    {
        return true;
    }

}
