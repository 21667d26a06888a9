/*
 * Undoable command that replaces the selected strip segments (grid cells) with a fixed list and
 * restores the earlier list on undo. Execute and InvExecute take the same path with different
 * lists. They store the selection on the context and raise change notifications for the addresses
 * and the first segment. They then refresh the new shell's MappingView, or else the opened mapping
 * window and its strip editor. RememberOrigValue snapshots the current selection.
 */
global using SelectStripSegmentAction = SelectSegmentCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using ReactiveUI;

public sealed class SelectSegmentCommand : IEditCommand
{
  List<GridCell> _SelAddresses = new List<GridCell>();

  List<GridCell> _OrigAddresses = new List<GridCell>();

  public SelectSegmentCommand()
  {
  }

  /// <summary>
  /// Only this constructor filters out GridCell.Invalid(). Passing it yields an empty list, which
  /// Execute applies as clearing the selection and GenerateDescription calls unselecting.
  /// </summary>
  public SelectSegmentCommand(GridCell address)
  {
    if (address != GridCell.Invalid())
    {
      _SelAddresses.Add(address);
    }
  }

  public SelectSegmentCommand(GridCell addr1, GridCell addr2)
  {
    _SelAddresses.Add(addr1);
    _SelAddresses.Add(addr2);
  }

  public SelectSegmentCommand(GridCell addr1, GridCell addr2, GridCell addr3)
  {
    _SelAddresses.Add(addr1);
    _SelAddresses.Add(addr2);
    _SelAddresses.Add(addr3);
  }

  public SelectSegmentCommand(GridCell addr1, GridCell addr2, GridCell addr3, GridCell addr4)
  {
    _SelAddresses.Add(addr1);
    _SelAddresses.Add(addr2);
    _SelAddresses.Add(addr3);
    _SelAddresses.Add(addr4);
  }

  /// <summary>
  /// Addresses are copied into the command's own list, so later changes to the caller's list do not
  /// affect the command.
  /// </summary>
  public SelectSegmentCommand(List<GridCell> addresses)
  {
    foreach(var address in addresses)
    {
      _SelAddresses.Add(address);
    }
  }

  public override string TypeName => "SelectStripSegment";
  public override ActionKind ActionType => ActionKind.Select;

  public override string GenerateDescription(ActionContext proj)
  {
    return (_SelAddresses.Count == 0)? "Unselect segment" : "Select segment";
  }
  
  public override void Clear()
  {
    _SelAddresses.Clear();
    _OrigAddresses.Clear();
  }

  public override void Copy(IEditCommand action)
  {
    Clear();
    
    // The direct cast throws InvalidCastException if action is any other command type.
    var segSelAction = (SelectSegmentCommand) action;
    foreach (GridCell addr2 in segSelAction._SelAddresses)
    {
      _SelAddresses.Add(addr2);
    }

    foreach (GridCell addr2 in segSelAction._OrigAddresses)
    {
      _OrigAddresses.Add(addr2);
    }
  }

  public override IEditCommand Clone()
  {
    SelectSegmentCommand a = new SelectSegmentCommand();
    a.Copy(this);
    return a;
  }

  public override void Execute(ActionContext proj)
  {
    var shell = proj.NewShellWindow;

    if (shell != null)
    {
      var mappingView = shell.ActiveView as MappingView;
      if (mappingView != null)
      {
        proj.SetSelectedSegments(_SelAddresses);
        proj.RaisePropertyChanged(nameof(proj.SelSegAddresses));
        proj.RaisePropertyChanged(nameof(proj.SelFirstSegment));

        // When the first cell's row is among the context's selected strip indexes, the view's
        // selected strip row moves to the row holding that strip. If none matches, FirstOrDefault
        // gives the default value.
        if (_SelAddresses.Count >= 1)
        {
          var selAddress = _SelAddresses[0];
          
          if (proj.SelStripIndexes.Contains(selAddress.Row))
          {
            mappingView.Workspace.SelectedStripRow = mappingView.Workspace.StripRows.FirstOrDefault(x => x.Strip == proj.Workspace.GetStrip(selAddress.Row));
          }
        }

        mappingView.Refresh();
        return;
      }
    }

    // This path is taken when there is no shell or its active view is not a MappingView. The
    // selection is applied the same way, then the window's controls are updated and its strip
    // editor redrawn.
    var mappingWindow = proj.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
    var stripEditor = mappingWindow.StripEditorDockWindow.UC;
    proj.SetSelectedSegments(_SelAddresses);
    proj.RaisePropertyChanged(nameof(proj.SelSegAddresses));
    proj.RaisePropertyChanged(nameof(proj.SelFirstSegment));

    mappingWindow.UpdateControls();
    stripEditor.Redraw();
  }

  public override void InvExecute(ActionContext proj)
  {
    var shell = proj.NewShellWindow;

    if (shell != null)
    {
      var mappingView = shell.ActiveView as MappingView;
      if (mappingView != null)
      {
        proj.SetSelectedSegments(_OrigAddresses);
        proj.RaisePropertyChanged(nameof(proj.SelSegAddresses));
        proj.RaisePropertyChanged(nameof(proj.SelFirstSegment));

        // Undo applies the same row rule, using the first original address.
        if (_OrigAddresses.Count >= 1)
        {
          var selAddress = _OrigAddresses[0];
          
          if (proj.SelStripIndexes.Contains(selAddress.Row))
          {
            mappingView.Workspace.SelectedStripRow = mappingView.Workspace.StripRows.FirstOrDefault(x => x.Strip == proj.Workspace.GetStrip(selAddress.Row));
          }
        }

        mappingView.Refresh();
        return;
      }
    }

    var mappingWindow = proj.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;
    var stripEditor = mappingWindow.StripEditorDockWindow.UC;
    proj.SetSelectedSegments(_OrigAddresses);
    proj.RaisePropertyChanged(nameof(proj.SelSegAddresses));
    proj.RaisePropertyChanged(nameof(proj.SelFirstSegment));

    mappingWindow.UpdateControls();
    stripEditor.Redraw();
  }

  public override void RememberOrigValue(ActionContext proj)
  {
    var shell = proj.NewShellWindow;
    if (shell == null || !(shell.ActiveView is MappingView))
    {
      var mappingWindow = proj.FindOpenedWindowByType(typeof(MappingWindow)) as MappingWindow;

      var stripEditor = mappingWindow.StripEditorDockWindow.UC;
    }

    _OrigAddresses.Clear();

    // The copy is made element by element so the snapshot stays separate from the context's live
    // selection list.
    foreach(var address in proj.SelSegAddresses)
      _OrigAddresses.Add(address);
  }

  public override bool CopyOrigValue(IEditCommand action)
  {
    if (!CompareProperty(action))
      return false;

    var selStripAction = action as SelectSegmentCommand;
    _OrigAddresses.Clear();
    foreach(var address in selStripAction._OrigAddresses)
      _OrigAddresses.Add(address);

    return true;
  }

  /// <summary>
  /// CopyOrigValue relies on this TypeName-only check before its as-cast.
  /// </summary>
  public override bool CompareProperty(IEditCommand action)
  {
    return action.TypeName == this.TypeName;
  }
}
