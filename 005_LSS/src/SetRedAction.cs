/*
 * A control command that sets the live red value and then redraws previews. The value comes from
 * the constructor, from Copy, or from MatchesParameter, which maps parameter 0 from the 0–1 range
 * to 0–255.
 */
using System;
using System.Xml;
using FenbeRa.Xml;

public sealed partial class SetRedAction : CommandBase2
{
    private int red;

    public SetRedAction(int red)
    {
        this.red = red;
    }

    public override string TypeName
    {
        get { return "SetRed"; }
    }

    public override string DisplayName
    {
        get { return "Red"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Control; }
    }

    public override bool MatchesParameter(int parameter, double value)
    {
        if (parameter == 0)
        {
            // Math.Round rounds halves to even, so 0.5 gives 127.5, which rounds to 128; 1.0 gives
            // 255.
            red = (int)Math.Round(value * 255d);
            return true;
        }
        return false;
    }

    public override string GenerateDescription(MainViewModel viewModel)
    {
        return "SetRed";
    }

    public override void Clear()
    {
        red = 0;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();
        // The cast throws if other is a different command type.
        SetRedAction source = (SetRedAction)other;
        red = source.red;
    }

    public override CommandBase2 Clone()
    {
        SetRedAction copy = new SetRedAction();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel viewModel)
    {
        viewModel.LiveSettings.Red = red;
    }

    public override void InvExecute(MainViewModel viewModel)
    {
    }

    public override void ExecuteCore(MainViewModel viewModel)
    {
        // Each window is redrawn only if it exists and is not already redrawing regularly.
        if (viewModel.MainWindow != null && !viewModel.MainWindow.IsRegularRedrawing)
        {
            viewModel.MainWindow.RedrawPreviews();
        }
        if (viewModel.NewMainWindow != null && !viewModel.NewMainWindow.IsRegularRedrawing)
        {
            viewModel.NewMainWindow.RedrawPreviews();
        }
    }

    public override bool Load(XmlLoadFile file, XmlNode node)
    {
        return true;
    }
}
