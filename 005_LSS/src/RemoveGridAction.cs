/*
 * Removes one mapping grid as an undoable edit. RememberOrigValue must run before InvExecute,
 * because it stores a clone of the grid at ToGridIndex. Undo then inserts a further clone of that
 * copy at the same index, so the stored grid never enters the list itself and undo can repeat.
 * Both directions refresh the shell's active view only when it is a mapping view.
 */
using Avalonia.Collections;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;


/// <summary>
/// Deletes LS mapping grid
/// </summary>
public sealed class RemoveGridAction : IEditCommand
{
  private PlotElement MemGrid;
  /// <summary>
  /// -1 marks that there is no target; the parameterless constructor and Clear both leave it at -1.
  /// </summary>
  private int ToGridIndex = -1;

  public RemoveGridAction() { }
  public RemoveGridAction(int aToGridIndex)
  {
    ToGridIndex = aToGridIndex;
  }

  public override string TypeName => "RemoveGrid";

  public override ActionKind ActionType => ActionKind.Edit;

  public override string GenerateDescription(ActionContext aTarget) => "Remove grid";

  public override void Clear()
  {
    ToGridIndex = -1;
    MemGrid = null;
  }

  public override void Copy(IEditCommand aAction)
  {
    Clear();

    RemoveGridAction action = (RemoveGridAction)aAction;

    ToGridIndex = action.ToGridIndex;
    // The remembered grid is shared with the source command, not cloned.
    MemGrid = action.MemGrid;
  }

  public override IEditCommand Clone()
  {
    RemoveGridAction action = new RemoveGridAction();
    action.Copy(this);
    return action;
  }

  public override void Execute(ActionContext aTarget)
  {
    AvaloniaList<PlotElement> wsGrids  = aTarget.WEGrids.Grids;
    PlotElement wsGrid                 = wsGrids[ToGridIndex];

    aTarget.WEGrids.RemoveGrid(ToGridIndex);

    ShellWindow shellWindow = aTarget.NewShellWindow;

    if(shellWindow != null)
    {
      MappingView mappingView = shellWindow.ActiveView as MappingView;

      if(mappingView != null)
      {
        mappingView.Refresh();
      }
    }
  }

  public override void InvExecute(ActionContext aTarget)
  {
    aTarget.WEGrids.InsertGrid(ToGridIndex, MemGrid.Clone());

    ShellWindow shellWindow = aTarget.NewShellWindow;

    if(shellWindow != null)
    {
      MappingView mappingView = shellWindow.ActiveView as MappingView;

      if(mappingView != null)
      {
        mappingView.Refresh();
      }
    }
  }

  public override void RememberOrigValue(ActionContext aTarget)
  {
    AvaloniaList<PlotElement> wsGrids  = aTarget.WEGrids.Grids;

    MemGrid = wsGrids[ToGridIndex].Clone();
  }
}
