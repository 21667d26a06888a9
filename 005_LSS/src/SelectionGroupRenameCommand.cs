/*
 * Renames one selection group, keeps the old name for undo, and then redraws the user interface.
 * RememberOrigValue saves the current name, and Execute and InvExecute set the new name or the
 * saved one at iGroupIndex. CompareProperty and CopyOrigValue let one instance match another of
 * the same type and take that instance's saved old name.
 */
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.StripSceneWindow;

#nullable disable
/// <summary>
/// Action item that renames a specific selection group to a specified name.
/// </summary>
public sealed class SelectionGroupRenameCommand : IEditCommand
{
  private int iGroupIndex;
  private string sGroupName;
  private string oldGroupName;

  public override string TypeName => "SetSelectionGroupName";

  public override ActionKind ActionType => ActionKind.Edit;

  /// <summary>
  /// Clear only resets the index to -1 and leaves both names as they are.
  /// </summary>
  public override void Clear() => this.iGroupIndex = -1;

  public override void Copy(IEditCommand otherItem)
  {
    this.Clear();
    SelectionGroupRenameCommand selectionGroupName = (SelectionGroupRenameCommand) otherItem;
    this.iGroupIndex = selectionGroupName.iGroupIndex;
    this.sGroupName = selectionGroupName.sGroupName;
    this.oldGroupName = selectionGroupName.oldGroupName;
  }

  public override IEditCommand Clone()
  {
    SelectionGroupRenameCommand selectionGroupName = new SelectionGroupRenameCommand();
    selectionGroupName.Copy(this);
    return selectionGroupName;
  }

  public override void Execute(ActionContext iContext)
  {
    SelectionGroup group = iContext.WESelectionGroups.Groups[this.iGroupIndex];
    group.Name = this.sGroupName;
    // If a new-design shell window exists, only a StripSceneView that is the active view gets
    // refreshed. If not, the last opened window is redrawn, when there is one.
    ShellWindow newShellWindow = iContext.NewShellWindow;
    if (newShellWindow != null)
    {
      if (newShellWindow.ActiveView is StripSceneView activeView)
        activeView.Refresh();
    }
    else
    {
      LSS.GUI.LSSWindow lastOpenedWindow = iContext.LastOpenedWindow;
      if (lastOpenedWindow == null)
        return;
      lastOpenedWindow.Redraw();
    }
  }

  public override void InvExecute(ActionContext iContext)
  {
    SelectionGroup group = iContext.WESelectionGroups.Groups[this.iGroupIndex];
    group.Name = this.oldGroupName;
    ShellWindow newShellWindow = iContext.NewShellWindow;
    if (newShellWindow != null)
    {
      if (newShellWindow.ActiveView is StripSceneView activeView)
        activeView.Refresh();
    }
    else
    {
      LSS.GUI.LSSWindow lastOpenedWindow = iContext.LastOpenedWindow;
      if (lastOpenedWindow == null)
        return;
      lastOpenedWindow.Redraw();
    }
  }

  /// <summary>
  /// Two instances match on TypeName alone, even when they point at different group indexes.
  /// </summary>
  public override bool CompareProperty(IEditCommand otherItem)
  {
    return otherItem.TypeName == this.TypeName;
  }

  public override void RememberOrigValue(ActionContext iContext)
  {
    SelectionGroup group = iContext.WESelectionGroups.Groups[this.iGroupIndex];
    this.oldGroupName = group.Name;
  }

  /// <summary>
  /// This takes the other command's saved old name, so this command's undo puts back the name that
  /// the other command saved, not the one saved here.
  /// </summary>
  public override bool CopyOrigValue(IEditCommand oldItem)
  {
    this.oldGroupName = ((SelectionGroupRenameCommand) oldItem).oldGroupName;
    return true;
  }
}
