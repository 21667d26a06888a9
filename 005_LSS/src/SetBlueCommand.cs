/*
 * This command writes a stored blue value into the workspace's LiveSettings when executed. In
 * ExecuteCore it asks each open main window that isn't redrawing regularly to redraw its previews.
 * The value starts at 0 and can be set by the constructor, by copying another instance, or from
 * parameter 0 scaled by 255.
 */
global using SetBlueAction = SetBlueCommand;
using System;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class SetBlueCommand : CommandBase2
{
    int newBlue = 0;

    public SetBlueCommand()
    {
    }

    public SetBlueCommand(int newBlue)
    {
        this.newBlue = newBlue;
    }

    // -------          TYPE NAMES          -------
    public override string TypeName => "SetBlue";
    public override string DisplayName => "Blue";
    public override ActionKind ActionType => ActionKind.Control;


    public override bool MatchesParameter(int indx, double value)
    {
        if(indx == 0)
        {
            // The fraction is scaled by 255 and rounded with Math.Round's default half-to-even
            // rule: 0.5 gives 127.5, which becomes 128, and 0.2 gives 51.
            newBlue = (int)Math.Round(value * 255);
            return true;
        }
        return false;
    }

    // -------          GENERATE DESCRIPTION          -------
    public override string GenerateDescription(MainViewModel ws)
    {
        return "SetBlue";
    }

    // -------          CLEAR           -------
    public override void Clear()
    {
        newBlue = 0;
    }

    // -------          COPY           -------
    public override void Copy(CommandBase2 sourceCommand)
    {
        Clear();
        // The cast throws InvalidCastException if the source is another command type.
        SetBlueCommand copyCommand = (SetBlueCommand)sourceCommand;
        newBlue = copyCommand.newBlue;
    }

    #region clone
    // -------          CLONE           -------
    public override CommandBase2 Clone()
    {
        // The clone is built empty and then filled through Copy, so it shares no state with this
        // instance.
        SetBlueCommand command = new();
        command.Copy(this);
        return command;
    }
    #endregion
    #region Executions
    // -------          EXECUTE          -------
    public override void Execute(MainViewModel ws)
    {
        ws.LiveSettings.Blue = newBlue;
    }

    // -------          INV-EXECUTE          -------
    public override void InvExecute(MainViewModel ws)
    {
    }

    // -------          REDRAW           -------
    public override void ExecuteCore(MainViewModel ws)
    {
        // Each main window is checked separately, and a window that redraws regularly is skipped.
        if (ws.MainWindow != null)
            if (!ws.MainWindow.IsRegularRedrawing)
                ws.MainWindow.RedrawPreviews();
        if (ws.NewMainWindow != null)
            if (!ws.NewMainWindow.IsRegularRedrawing)
                ws.NewMainWindow.RedrawPreviews();
    }

    // -------          LOAD           -------
    public override bool Load(FenbeRa.Xml.XmlLoadFile loadFile, System.Xml.XmlNode parent)
    {
        return true;
    }
    #endregion
}
