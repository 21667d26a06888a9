/*
 * Command that sets the green level in the live settings and redraws previews after it runs.
 */
global using GreenCommand = SetGreenAction;
using System;

public sealed partial class SetGreenAction : IEditCommand
{
    private int value;


    public SetGreenAction()
    {
    }

    public SetGreenAction(int value)
    {
        this.value = value;
    }

    public override string TypeName => "SetGreen";

    public override string DisplayName => "Green";

    public override ActionKind ActionType => ActionKind.Control;

    /// <summary>
    /// Option 0 scales a fraction to the range 0 to 255 using Math.Round's round-half-to-even, so
    /// 0.5 gives 127.5 and then 128. Any other index changes nothing and returns false.
    /// </summary>
    public override bool TestOption(int index, double value)
    {
        bool done = false;
        switch (index)
        {
            case 0:
                this.value = (int) Math.Round(value * 255);
                return done = true;
        }

        return false;
    }


    public override string GenerateDescription(ActionContext prj)
    {
        return "SetGreen";
    }

    public override void Clear()
    {
        value = 0;
    }

    public override void Copy(IEditCommand from)
    {
        Clear();
        SetGreenAction t = (SetGreenAction) from;
        value = t.value;
    }

    public override IEditCommand Clone()
    {
        SetGreenAction t = new ();
        t.Copy(this);
        return t;
    }

    public override void Execute(ActionContext prj)
    {
        prj.LiveSettings.Green = value;
    }

    /// <summary>
    /// Leaves the live green level unchanged, so undoing this command has no effect.
    /// </summary>
    public override void InvExecute(ActionContext prj)
    {
    }

    /// <summary>
    /// Redraws each main window that isn't already redrawing on its own schedule; null windows are
    /// skipped.
    /// </summary>
    public override void ExecuteCore(ActionContext prj)
    {
        if (prj.MainWindow != null)
        {
            if (!prj.MainWindow.IsRegularRedrawing)
            {
                prj.MainWindow.RedrawPreviews();
            }
        }

        if ((prj.NewMainWindow != null) && (!prj.NewMainWindow.IsRegularRedrawing))
        {
            prj.NewMainWindow.RedrawPreviews();
        }
    }

    /// <summary>
    /// Reads nothing from the node and reports success, so the value keeps whatever it held before.
    /// </summary>
    public override bool Load(FenbeRa.Xml.XmlLoadFile reader, System.Xml.XmlNode node)
    {
        return true;
    }
}
