/*
 * Undoable edit command that appends a fixed list of Bezier points to the end of one strip's point
 * list, registered under the alias and type name AddStripPoints. Execute remembers how many points
 * the strip had, appends clones of the stored points, rebuilds the mapping and invalidates the
 * preview renderer. InvExecute trims the strip back to the remembered count and does the same
 * refresh. The redraw goes to the shell window's active mapping view when there is one, and
 * otherwise to the strip editor of the opened mapping window.
 */
global using AddStripPointsCommand = SetBezierPointsCommand;
using System;
using System.Collections.Generic;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Bezier;
using MappingView = LSS.GUI.NewDesign.Mapping.MappingView;

public sealed class SetBezierPointsCommand : IEditCommand
{
  /// <summary>
  /// Point count of the strip just before the last Execute; it stays 0 until then and is the count
  /// InvExecute trims back to.
  /// </summary>
  private int fOldPoints;
  private GridCell fStripId = GridCell.Invalid();
  private List<BezierPt> fPts = new List<BezierPt>();

  public SetBezierPointsCommand()
    : base()
  {
  }

  public SetBezierPointsCommand( GridCell aStripId, BezierPt aPt1 )
    : base()
  {
    this.fStripId = aStripId;
    this.fPts.Add( aPt1 );
  }

  public SetBezierPointsCommand( GridCell aStripId, BezierPt aPt1, BezierPt aPt2 )
    : base()
  {
    this.fStripId = aStripId;
    this.fPts.Add( aPt1 );
    this.fPts.Add( aPt2 );
  }

  public SetBezierPointsCommand( GridCell aStripId, BezierPt aPt1, BezierPt aPt2, BezierPt aPt3 )
    : base()
  {
    this.fStripId = aStripId;
    this.fPts.Add( aPt1 );
    this.fPts.Add( aPt2 );
    this.fPts.Add( aPt3 );
  }

  public SetBezierPointsCommand( GridCell aStripId, BezierPt aPt1, BezierPt aPt2, BezierPt aPt3, BezierPt aPt4 )
    : base()
  {
    this.fStripId = aStripId;
    this.fPts.Add( aPt1 );
    this.fPts.Add( aPt2 );
    this.fPts.Add( aPt3 );
    this.fPts.Add( aPt4 );
  }

  public SetBezierPointsCommand( GridCell aStripId, BezierPt aPt1, BezierPt aPt2, BezierPt aPt3, BezierPt aPt4, BezierPt aPt5 )
    : base()
  {
    this.fStripId = aStripId;
    this.fPts.Add( aPt1 );
    this.fPts.Add( aPt2 );
    this.fPts.Add( aPt3 );
    this.fPts.Add( aPt4 );
    this.fPts.Add( aPt5 );
  }

  /// <summary>
  /// The list is copied into the command, but the points in it are still the caller's objects until
  /// Copy or Execute clones them.
  /// </summary>
  public SetBezierPointsCommand( GridCell aStripId, List<BezierPt> pts )
    : base()
  {
    this.fStripId = aStripId;
    foreach( BezierPt p in pts )
    {
      this.fPts.Add( p );
    }
  }

  #region ImplementationOfActionMembers

  public override string TypeName
  {
    get { return "AddStripPoints"; }
  }

  public override ActionKind ActionType
  {
    get { return ActionKind.Edit; }
  }

  public override string GenerateDescription( ActionContext aContext )
  {
    return "Add strip points";
  }

  /// <summary>
  /// Clears all data members of the instance
  /// </summary>
  public override void Clear()
  {
    this.fPts.Clear();
    this.fOldPoints = 0;
    this.fStripId = GridCell.Invalid();
  }

  /// <summary>
  /// Copies all data members of the source into the instance
  /// </summary>
  /// <param name="aSource"></param>
  public override void Copy( IEditCommand aSource )
  {
    this.Clear();
    SetBezierPointsCommand source = ( SetBezierPointsCommand )aSource;
    this.fStripId = source.fStripId;
    foreach( BezierPt p in source.fPts )
    {
      // Points are cloned so the copy shares no point objects with the source, and the remembered
      // count comes along so a copied command can still undo.
      this.fPts.Add( p.Clone() );
    }
    this.fOldPoints = source.fOldPoints;
  }

  /// <summary>
  /// Creates a new instance and copies all data members of "this" into the new instance
  /// </summary>
  /// <returns></returns>
  public override IEditCommand Clone()
  {
    SetBezierPointsCommand result = new SetBezierPointsCommand();
    result.Copy( this );
    return result;
  }

  public override void Execute( ActionContext context )
  {
    ShellWindow shell = context.NewShellWindow;
    MappingView view = shell != null ? shell.ActiveView as MappingView : null;
    if( view != null )
    {
      LedStrip mapping = context.Workspace.GetMapping( this.fStripId.Row );
      Segment strip = context.Workspace.GetStrip( this.fStripId );

      // The count is taken before appending: with 4 points on the strip and 2 stored here, the
      // strip ends with 6 and undo returns it to 4.
      this.fOldPoints = strip.Points.Count;
      foreach( BezierPt p in this.fPts )
      {
        strip.Points.Add( p.Clone() );
      }

      // The mapping is looked up by the strip cell's Row and rebuilt after the points change, and
      // the renderer is invalidated before the view is refreshed.
      mapping.Rebuild();

      context.PreviewRenderer.InvalidateMapping();

      view.Refresh();
    }
    else
    {
      // When no mapping view is active, the opened mapping window's strip editor is redrawn
      // instead.
      StripEditorUC strip_editor_uc = ( context.FindOpenedWindowByType( typeof( MappingWindow ) ) as MappingWindow ).StripEditorDockWindow.UC;

      LedStrip mapping = context.Workspace.GetMapping( this.fStripId.Row );
      Segment strip = context.Workspace.GetStrip( this.fStripId );

      this.fOldPoints = strip.Points.Count;
      foreach( BezierPt p in this.fPts )
      {
        strip.Points.Add( p.Clone() );
      }

      mapping.Rebuild();

      context.PreviewRenderer.InvalidateMapping();

      strip_editor_uc.Redraw();
    }
  }

  public override void InvExecute( ActionContext context )
  {
    ShellWindow shell = context.NewShellWindow;
    MappingView view = shell != null ? shell.ActiveView as MappingView : null;
    if( view != null )
    {
      LedStrip mapping = context.Workspace.GetMapping( this.fStripId.Row );
      Segment strip = context.Workspace.GetStrip( this.fStripId );

      // Removes points from the end until the remembered count is reached; if the strip already
      // has that many points or fewer, nothing is removed.
      while( this.fOldPoints < strip.Points.Count )
      {
        strip.Points.RemoveAt( strip.Points.Count - 1 );
      }

      mapping.Rebuild();

      context.PreviewRenderer.InvalidateMapping();

      view.Refresh();
    }
    else
    {
      StripEditorUC strip_editor_uc = ( context.FindOpenedWindowByType( typeof( MappingWindow ) ) as MappingWindow ).StripEditorDockWindow.UC;

      LedStrip mapping = context.Workspace.GetMapping( this.fStripId.Row );
      Segment strip = context.Workspace.GetStrip( this.fStripId );

      while( this.fOldPoints < strip.Points.Count )
      {
        strip.Points.RemoveAt( strip.Points.Count - 1 );
      }

      mapping.Rebuild();

      context.PreviewRenderer.InvalidateMapping();

      strip_editor_uc.Redraw();
    }
  }
  #endregion ImplementationOfActionMembers
}
