/*
 * Renames a selection group, picked by its index in WESelectionGroups.Groups, as an undoable
 * command. RememberOrigValue must run before InvExecute, because it stores the current name into
 * origName. Execute writes newName and InvExecute writes origName back. After either write, the
 * shell's active StripSceneView is refreshed if a shell window exists; otherwise the last opened
 * LSSWindow is redrawn, if there is one.
 */
global using SelectionGroupRenameCommand = SetSelectionGroupName;
using LSS.GUI;
using LSS.GUI.NewDesign.StripSceneWindow;
using LSS.GUI.NewDesign.Shell;

public sealed class SetSelectionGroupName : CommandBase2
{
    public SetSelectionGroupName()
    {
    }

    public SetSelectionGroupName(int groupIndex, string newName)
    {
        this.groupIndex = groupIndex;
        this.newName = newName;
    }

    private int groupIndex;
    private string newName;
    private string origName;

    public override string TypeName => "SetSelectionGroupName";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        // Only the group index is reset here. Copy then overwrites all three fields anyway.
        groupIndex = -1;
    }

    public override void Copy(CommandBase2 c)
    {
        Clear();
        SetSelectionGroupName spc = (SetSelectionGroupName)c;
        this.groupIndex = spc.groupIndex;
        this.newName = spc.newName;
        this.origName = spc.origName;
    }

    public override CommandBase2 Clone()
    {
        SetSelectionGroupName mc = new SetSelectionGroupName();
        mc.Copy(this);
        return mc;
    }

    public override void Execute(MainViewModel viewModel)
    {
        HotkeyStrip g = viewModel.WESelectionGroups.Groups[groupIndex];
        g.Name = newName;
        ShellWindow shellWindow = viewModel.NewShellWindow;
        // When a shell window exists but its active view is not a StripSceneView, nothing is
        // refreshed, because the else branch runs only when there is no shell window.
        if (shellWindow != null)
        {
            StripSceneView ssView = shellWindow.ActiveView as StripSceneView;
            if (ssView != null)
            {
                ssView.Refresh();
            }
        }
        else
        {
            LSSWindow w = viewModel.LastOpenedWindow;
            w?.Redraw();
        }
    }

    public override void InvExecute(MainViewModel viewModel)
    {
        HotkeyStrip g = viewModel.WESelectionGroups.Groups[groupIndex];
        g.Name = origName;
        ShellWindow shellWindow = viewModel.NewShellWindow;
        if (shellWindow != null)
        {
            StripSceneView ssView = shellWindow.ActiveView as StripSceneView;
            if (ssView != null)
            {
                ssView.Refresh();
            }
        }
        else
        {
            LSSWindow w = viewModel.LastOpenedWindow;
            w?.Redraw();
        }
    }

    public override bool CompareProperty(CommandBase2 c)
    {
        // Any rename command matches, whatever group index or names it holds.
        return c.TypeName == TypeName;
    }

    public override void RememberOrigValue(MainViewModel viewModel)
    {
        HotkeyStrip g = viewModel.WESelectionGroups.Groups[groupIndex];
        origName = g.Name;
    }

    public override bool CopyOrigValue(CommandBase2 c)
    {
        // The cast has no CompareProperty check before it, so c must be a SetSelectionGroupName or
        // an InvalidCastException is thrown. On success the method always returns true.
        SetSelectionGroupName spc = (SetSelectionGroupName)c;
        this.origName = spc.origName;
        return true;
    }
}
