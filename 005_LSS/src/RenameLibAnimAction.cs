/*
 * Sets a new name on the animation entry at one library grid cell, with row selecting the group
 * and column the entry in it. Afterwards it refreshes the shell window's active view if there is
 * one, and otherwise redraws the last opened window.
 */
global using RenameAnimationCommand = RenameLibAnimAction;
using LSS;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using FenbeRa.Xml;

[ByteMarker( 1 )]
[ByteTag( 0 )]
public sealed class RenameLibAnimAction : CommandBase2
{
  GridCell2 cell;
  string newName;
  public RenameLibAnimAction()
  {
  }

  public RenameLibAnimAction(GridCell2 cell, string newName)
  {
    this.cell = cell;
    this.newName = newName;
  }

  public override string TypeName => "SetLibAnimName";
  public override ActionKind ActionType => ActionKind.EditLibrary;

  /// <summary>
  /// Resets only the cell; newName keeps its value.
  /// </summary>
  public override void Clear()
  {
    cell.Reset();
  }

  /// <summary>
  /// The cast throws if other is not a RenameLibAnimAction. Both the cell and the new name are
  /// taken over.
  /// </summary>
  public override void Copy(CommandBase2 other)
  {
    Clear();
    RenameLibAnimAction source = (RenameLibAnimAction)(object)other;

    cell = source.cell;
    newName = source.newName;
  }

  public override CommandBase2 Clone()
  {
    RenameLibAnimAction r = new RenameLibAnimAction();
    r.Copy(this);
    return r;
  }

  /// <summary>
  /// Group and entry indices come straight from the cell with no range check here, so a stale cell
  /// fails on the list lookup.
  /// </summary>
  public override void Execute(MainViewModel viewModel)
  {
    AnimationLibrary2 library = viewModel.Library;
    EffectGroup group = library.Groups[cell.row];
    StripSceneEntry animation = group.Animations[cell.column];
    animation.Name = newName;
    ShellWindow newShellWindow = viewModel.NewShellWindow;

    if ( newShellWindow != null )
    {
      newShellWindow.ActiveView?.Refresh();
      return;
    }

    LSSWindow lastOpenedWindow = viewModel.LastOpenedWindow;

    if ( lastOpenedWindow != null )
      lastOpenedWindow.Redraw();
  }
}
