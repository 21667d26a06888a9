/*
 * Holds a single brightness value and writes it to the live settings of the action context when
 * executed, then refreshes the previews of whichever main windows exist. The value comes from the
 * constructor or from TestOption with parameter index 0, and Clone duplicates it through Copy.
 */
global using BrightnessCommand = BrightnessAction;
using FenbeRa.Xml;
using System.Xml;

public sealed partial class BrightnessAction : IEditCommand
{
    private double brightness;

    public BrightnessAction() { }

    public BrightnessAction(double brightnessDbl)
    {
        brightness = brightnessDbl;
    }

    public override string TypeName
    {
        get
        {
            return "SetBrightness";
        }
    }

    public override string DisplayName => "Brightness";

    public override ActionKind ActionType => ActionKind.Control;

    /// <summary>
    /// Only parameter index 0 is recognised: it overwrites the stored brightness and returns true.
    /// Any other index leaves the value unchanged and returns false.
    /// </summary>
    public override bool TestOption(int paramIdx, double value)
    {
        if (paramIdx == 0)
        {
            brightness = value;
            return true;
        }

        return false;
    }

    public override string GenerateDescription(ActionContext context)
    {
        return "Brightness";
    }

    public override void Clear()
    {
        brightness = 0.0;
    }

    /// <summary>
    /// The cast throws InvalidCastException when the other command is not a BrightnessAction.
    /// </summary>
    public override void Copy(IEditCommand _othr)
    {
        Clear();

        BrightnessAction other = (BrightnessAction)_othr;

        brightness = other.brightness;
    }

    public override IEditCommand Clone()
    {
        BrightnessAction copy = new BrightnessAction();
        copy.Copy(this);

        return copy;
    }

    public override void Execute(ActionContext namespace_Rendering_Context)
    {
        namespace_Rendering_Context.LiveSettings.BrightnessDbl = brightness;
    }

    public override void InvExecute(ActionContext namespace_Rendering_Context)
    {
    }

    /// <summary>
    /// A redraw is requested only from windows whose IsRegularRedrawing flag is false. The old and
    /// new main windows are checked independently, so both can be redrawn in one call.
    /// </summary>
    public override void ExecuteCore(ActionContext namespace_Rendering_Context)
    {
        if (namespace_Rendering_Context.MainWindow != null)
        {
            if (!namespace_Rendering_Context.MainWindow.IsRegularRedrawing)
            {
                namespace_Rendering_Context.MainWindow.RedrawPreviews();
            }
        }

        if (namespace_Rendering_Context.NewMainWindow != null)
        {
            if (!namespace_Rendering_Context.NewMainWindow.IsRegularRedrawing)
            {
                namespace_Rendering_Context.NewMainWindow.RedrawPreviews();
            }
        }
    }

    public override bool Load(XmlLoadFile fileX, XmlNode nodeX)
    {
        return true;
    }
}
