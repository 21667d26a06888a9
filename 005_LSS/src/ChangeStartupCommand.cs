/*
 * Edit command that overwrites one entry of the startup command list with a stored command. It
 * then refreshes the controls window and the shell's active view.
 */
global using StartupCommandUpdate = ChangeStartupCommand;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Shell;

public sealed class ChangeStartupCommand : CommandBase2
{
    #region Constants and fields

    private CommandEntry command;
    /// <summary>
    /// -1 marks an unset slot. Clear restores this value.
    /// </summary>
    private int index = -1;

    #endregion

    #region Constructors

    public ChangeStartupCommand()
    {
    }

    public ChangeStartupCommand(int index, CommandEntry command)
    {
        this.index = index;
        this.command = command;
    }

    #endregion

    #region Public Properties

    public override string TypeName => "ChangeStartupCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    #endregion

    #region Public Methods

    public override void Clear()
    {
        index = -1;
        command = null;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();
        var source = (ChangeStartupCommand)other;
        index = source.index;
        // The entry is duplicated so a clone does not share the command object with its source. A
        // null command stays null.
        command = source.command?.Duplicate();
    }

    public override CommandBase2 Clone()
    {
        var copy = new ChangeStartupCommand();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel model)
    {
        // CopyFrom writes into the entry already at index rather than replacing it in the list.
        // The index must lie within the list's range.
        model.WEStartupCommands.Commands[index].CopyFrom(command);

        var controlsWindow = model.FindOpenedWindowOfType(typeof(ControlsWindow));
        controlsWindow?.UpdateControls();

        var mainView = model.NewMainWindow;
        // Only the active view is refreshed, and only when the new main window's owner is a
        // ShellWindow.
        if (mainView != null)
            (mainView.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
    }

    #endregion
}
