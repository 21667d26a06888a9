/*
 * Control command for the live green level: MatchesParameter stores a 0..1 input scaled to 0..255,
 * Execute writes it to LiveSettings.Green, and ExecuteCore asks each main window present to redraw
 * its previews.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Xml;
using LSS.Commands;
using LSS.Data;
using FenbeRa.Xml;
using LSS.GUI.Renderer;
using LSS.GUI.Mapping;

public sealed class GreenCommand : CommandBase2
{
    /// <summary>
    /// Green level on a 0..255 scale, written to LiveSettings by Execute; Clear resets it to 0.
    /// </summary>
    int _green;

    #region Constructors
    public GreenCommand(int value = 0)
    {
        _green = value;
    }
    #endregion//Constructors

    public override string TypeName => "SetGreen";
    public override string DisplayName => "Green";

    public override ActionKind ActionType => ActionKind.Control;

    #region Overrides
    public override bool MatchesParameter(int index, double value)
    {
        if(index == 0)
        {
            // Accepts any value at index 0 and scales it by 255 with Math.Round: 128 / 255 gives
            // 128 and 1.0 gives 255. Other indexes return false and leave the level unchanged.
            _green = (int)Math.Round(value * 255);
            return true;
        }

        return false;
    }

    public override string GenerateDescription(MainViewModel control)
    {
        return "SetGreen";
    }

    public override void Clear()
    {
        _green = 0;
    }

    public override void Copy(CommandBase2 value)
    {
        Clear();

        GreenCommand from = (GreenCommand)value;
        _green = from._green;
    }

    public override CommandBase2 Clone()
    {
        GreenCommand newControl = new GreenCommand();
        newControl.Copy(this);

        return newControl;
    }

    public override void Execute(MainViewModel control)
    {
        control.LiveSettings.Green = _green;
    }

    public override void InvExecute(MainViewModel control)
    {

    }

    public override void ExecuteCore(MainViewModel control)
    {
        // Each window is redrawn only if it exists and does not already redraw regularly on its
        // own.
        if (control.MainWindow != null)
           if (!control.MainWindow.IsRegularRedrawing)
             control.MainWindow.RedrawPreviews();
        if (control.NewMainWindow != null)
           if (!control.NewMainWindow.IsRegularRedrawing)
             control.NewMainWindow.RedrawPreviews();
    }

    public override bool Load(XmlLoadFile xmlFile, XmlNode parentNode)
    {
        return true;
    }

    #endregion//Overrides
}
