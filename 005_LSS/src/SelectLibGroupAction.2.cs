/*
 * Command that stores the selected library group index in the action context, then refreshes
 * whatever UI is available: the shell's active view if there is a shell window, otherwise the last
 * opened window.
 */
using LSS.GUI.NewDesign.Shell;

public sealed class SelectLibGroupAction : IEditCommand
{
    #region Private Data
    /// <summary>
    /// -1 after the parameterless constructor and after Clear.
    /// </summary>
    int newLibGroupIndex = -1;
    #endregion // Private Data

    #region Constructor

    public SelectLibGroupAction() { }

    public SelectLibGroupAction(int newLibGroupIndex)
    {
        this.newLibGroupIndex = newLibGroupIndex;
    }

    #endregion // Constructor

    #region BaseAction methods

    public override string TypeName
    {
        get { return "SelectLibGroup"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.EditLibrary; }
    }

    public override void Clear()
    {
        newLibGroupIndex = -1;
    }

    public override void Copy(IEditCommand srcAction)
    {
        Clear();

        SelectLibGroupAction copyAction = (SelectLibGroupAction)srcAction;

        this.newLibGroupIndex = copyAction.newLibGroupIndex;
    }

    public override IEditCommand Clone()
    {
        SelectLibGroupAction newAction = new SelectLibGroupAction();
        newAction.Copy(this);
        return newAction;
    }

    public override void Execute(ActionContext context)
    {
        // The context is updated before any refresh so that the refreshed UI reads the new index.
        context.SelLibGroupIndex = newLibGroupIndex;


        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            shellWindow.ActiveView?.Refresh();
        }
        else
        {
            // in case we are UpdatingFromActions
            LSS.GUI.LSSWindow window = context.LastOpenedWindow;
            // With neither a shell window nor an open window, only the index changes.
            if (window != null)
            {
                window.UpdateControls();
            }
        }
    }
    #endregion // BaseAction methods
}
