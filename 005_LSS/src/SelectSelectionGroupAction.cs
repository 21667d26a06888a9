/*
 * Undoable command that selects a selection group by index, where -1 means no group.
 * RememberOrigValue records the context's current index before Execute writes the new one, and
 * InvExecute writes the recorded index back. Both then refresh the strip scene view if it is the
 * active view, or update the last opened window when there is no shell window. CompareProperty
 * treats any two of these commands as matching, which lets CopyOrigValue take over another
 * command's recorded original.
 */
using LSS.Data;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.StripSceneWindow;

public sealed class SelectSelectionGroupAction : IEditCommand
{
    #region Private Data

    /// <summary>
    /// Target index, where -1 stands for unselecting.
    /// </summary>
    int newSelGroupIndex = -1;
    /// <summary>
    /// Index captured by RememberOrigValue and restored by InvExecute; it stays -1 until captured.
    /// </summary>
    int origSelGroupIndex = -1;

    #endregion // Private Data

    #region Constructor

    public SelectSelectionGroupAction() { }

    public SelectSelectionGroupAction(int newSelGroupIndex)
    {
        this.newSelGroupIndex = newSelGroupIndex;
    }

    #endregion // Constructor

    #region BaseAction methods

    public override string TypeName
    {
        get { return "SelectSelectionGroup"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    public override string GenerateDescription(ActionContext context)
    {
        // For -1 no group is looked up. Any other value must be a valid index into Groups, because
        // it is used directly to fetch the group's name.
        if (newSelGroupIndex == -1)
        {
            return "Unselect selection group";
        }
        else
        {
            WESelectionGroups selGroups = context.WESelectionGroups;
            SelectionGroup selGroup = selGroups.Groups[newSelGroupIndex];
            return "Select selection group " + selGroup.Name;
        }
    }

    public override void Clear()
    {
        newSelGroupIndex = -1;
        origSelGroupIndex = -1;
    }

    public override void Copy(IEditCommand srcAction)
    {
        Clear();

        SelectSelectionGroupAction copyAction = srcAction as SelectSelectionGroupAction;

        newSelGroupIndex = copyAction.newSelGroupIndex;
        origSelGroupIndex = copyAction.origSelGroupIndex;
    }

    public override IEditCommand Clone()
    {
        SelectSelectionGroupAction newAction = new SelectSelectionGroupAction();
        newAction.Copy(this);
        return newAction;
    }

    public override void Execute(ActionContext context)
    {
        context.SelSelectionGroupIndex = newSelGroupIndex;

        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            StripSceneView stripSceneView = shellWindow.ActiveView as StripSceneView;
            // If there is a shell window but its active view is not a strip scene view, nothing is
            // refreshed.
            if (stripSceneView != null)
            {
                stripSceneView.Refresh();
            }
        }
        else
        {
            // in case we are UpdatingFromActions
            LSS.GUI.LSSWindow window = context.LastOpenedWindow;
            if (window != null)
            {
                window.UpdateControls();
            }
        }
    }

    public override void InvExecute(ActionContext context)
    {
        // Restores whatever RememberOrigValue captured, which is -1 if it was never called.
        context.SelSelectionGroupIndex = origSelGroupIndex;

        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            StripSceneView stripSceneView = shellWindow.ActiveView as StripSceneView;
            if (stripSceneView != null)
            {
                stripSceneView.Refresh();
            }
        }
        else
        {
            // in case we are UpdatingFromActions
            LSS.GUI.LSSWindow window = context.LastOpenedWindow;
            if (window != null)
            {
                window.UpdateControls();
            }
        }
    }

    public override void RememberOrigValue(ActionContext context)
    {
        origSelGroupIndex = context.SelSelectionGroupIndex;
    }

    public override bool CopyOrigValue(IEditCommand action)
    {
        // Only a command with the same type name is accepted. This command's original index is
        // then replaced by the source's.
        if (!CompareProperty(action))
            return false;

        SelectSelectionGroupAction srcAction = action as SelectSelectionGroupAction;
        origSelGroupIndex = srcAction.origSelGroupIndex;
        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        // Compares type names only, so the group indices of the two commands play no part.
        return action.TypeName == TypeName;
    }

    #endregion // BaseAction methods
}
