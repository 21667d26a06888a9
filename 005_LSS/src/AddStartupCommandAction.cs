/*
 * Undoable edit that adds one startup command to the workspace and then refreshes the windows that
 * show it. The two global aliases let other code name this class AddStartupCommand or
 * ListChangedAddAction.
 */
global using AddStartupCommand = AddStartupCommandAction;
global using ListChangedAddAction = AddStartupCommandAction;
using LSS.GUI.NewDesign.MainWindow;

public sealed partial class AddStartupCommandAction : CommandBase2
{
    #region Constructors & destructors

    public AddStartupCommandAction() { }

    public AddStartupCommandAction(CommandEntry newCommand)
    {
        _newStartupCommand = newCommand;
    }

    #endregion

    #region Properties

    public override string TypeName => "AddStartupCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    #endregion

    #region Methods

    public override void Clear()
    {
        _newStartupCommand = null;
    }

    public override void Copy(CommandBase2 src)
    {
        Clear();

        var srcAction = (AddStartupCommandAction)src;

        // Keeps a Duplicate of the source's command, or null when the source has none.
        _newStartupCommand = srcAction._newStartupCommand != null ? srcAction._newStartupCommand.Duplicate() : null;
    }

    public override CommandBase2 Clone()
    {
        var ret = new AddStartupCommandAction();

        ret.Copy(this);

        return ret;
    }

    public override void Execute(MainViewModel ws)
    {
        // Inserts a Duplicate, so the stored command never becomes the workspace's own instance
        // and each Execute adds a fresh one. A command must have been given through the
        // constructor or Copy.
        ws.WEStartupCommands.AddStartupCommand(_newStartupCommand.Duplicate());

        //Update windows

        var controlsWindow = ws.FindOpenedWindowOfType(typeof(LSS.GUI.Controls.ControlsWindow));

        controlsWindow?.UpdateControls();

        var mainWin = ws.NewMainWindow;
        // Dock widgets refresh only when the main window exists and its owner is a ShellWindow
        // with an active view.
        var sw = mainWin?.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;

        if (mainWin != null)
            sw?.ActiveView?.RefreshAllDockWidgets();
    }

    #endregion

    #region Private data memebers

    private CommandEntry _newStartupCommand;

    #endregion
}
