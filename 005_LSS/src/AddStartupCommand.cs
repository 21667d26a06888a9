/*
 * Adds a clone of the held startup command model to the document's startup command list, then
 * refreshes the open controls window and the docked widgets of the shell's active view so they
 * show the new entry. Copy and Clone give each command instance its own clone of the model.
 */
using LSS.GUI;
using LSS.GUI.Canvas;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Windows;
using FenbeRa;

public sealed partial class AddStartupCommand : IEditCommand
{
    /// <summary>
    /// Model to be added; Clear sets it to null, and Execute clones it, so it must be non-null when
    /// Execute runs.
    /// </summary>
    StartupCommandModel startupCommand;

    public AddStartupCommand(StartupCommandModel startupCommand)
    {
        this.startupCommand = startupCommand;
    }

    #region Properties

    public override string TypeName { get { return "AddStartupCommand"; } }

    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    #endregion

    #region Methods

    public override void Clear()
    {
        startupCommand = null;
    }

    public override void Copy(IEditCommand command)
    {
        Clear();

        // The cast throws InvalidCastException if command is a different command type.
        AddStartupCommand asComm = (AddStartupCommand)command;
        startupCommand = (asComm.startupCommand != null) ? asComm.startupCommand.Clone() : null;
    }

    public override IEditCommand Clone()
    {
        AddStartupCommand asComm = new AddStartupCommand();
        asComm.Copy(this);
        return asComm;
    }

    public override void Execute(ActionContext union)
    {
        union.WEStartupCommands.Add(startupCommand.Clone());

        // The controls window is refreshed only when one is open.
        LSSWindow window = union.FindOpenedWindowByType(typeof(ControlsWindow));
        if (window != null)
            window.UpdateControls();

        // Each link in the chain may be null; with no shell owner window or active view, the dock
        // widget refresh is skipped.
        var nmw = union.NewMainWindow;
        
        (nmw?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
    }

    #endregion
}
