/*
 * Undoable edit that overwrites Bezier curve points addressed by SortKey entries. keys and points
 * are parallel lists: entry i of points is written to point keyIndex of the curve chosen by
 * keys[i].groupIndex and keys[i].animIndex. RememberOrigValue, or CopyOrigValue from a matching
 * action, must fill origPoints before InvExecute. InvExecute writes those saved points back the
 * same way Execute writes the new ones. Both directions refresh each touched strip once, then
 * redraw whichever mapping editor is open.
 */
using System.Collections.Generic;
using FenbeRa.Bezier;

public sealed class ChangePointPropertyAction : CommandBase2
{
  /// <summary>
  /// Targets of the edit; index i here pairs with index i in points and origPoints.
  /// </summary>
  private List<SortKey> keys = new List<SortKey>();

  private List<FenbeRa.Bezier.BezierPt> points = new List<FenbeRa.Bezier.BezierPt>();

  /// <summary>
  /// Points captured before the edit; this list stays empty until RememberOrigValue, CopyOrigValue
  /// or Copy fills it.
  /// </summary>
  private List<FenbeRa.Bezier.BezierPt> origPoints = new List<FenbeRa.Bezier.BezierPt>();

  public ChangePointPropertyAction()
  {
  }

  public ChangePointPropertyAction(SortKey key, FenbeRa.Bezier.BezierPt point)
  {
    points
    .Add(point);

    keys
    .Add(key);
  }

  /// <summary>
  /// Entries are copied one by one into this action's own lists, so later changes to keyList or
  /// pointList do not affect it. Pairing is by position, and Execute reads points[i] for every
  /// index of keys, so pointList needs at least as many entries as keyList.
  /// </summary>
  public ChangePointPropertyAction(
    System.Collections.Generic.List<SortKey> keyList,
    System.Collections.Generic.List<FenbeRa.Bezier.BezierPt> pointList,
    string description = "")
  {
    foreach (SortKey key in keyList)
    {
      keys.Add(key);
    }

    foreach (FenbeRa.Bezier.BezierPt point in pointList)
    {
      points.Add(point);
    }

    description5 = description;
  }

  /// <summary>
  /// Each key and its value are added in the same loop step, which keeps the two lists aligned in
  /// the dictionary's enumeration order.
  /// </summary>
  public ChangePointPropertyAction(
    System.Collections.Generic.Dictionary<SortKey, FenbeRa.Bezier.BezierPt> pointsByKey,
    string description = "")
  {
    foreach (SortKey key in pointsByKey.Keys)
    {
      keys.Add(key);

      points
      .Add(pointsByKey[key]);
    }

    description5 = description;
  }

  public override string TypeName => "ChangePointProperty";

  public override ActionKind ActionType => ActionKind.Edit;

  public override string GenerateDescription(MainViewModel context) => description5;

  public override void Clear()
  {
    keys.Clear();
    points.Clear();
    origPoints.Clear();
  }

  /// <summary>
  /// The direct cast throws if source is another command type, because this method does not check
  /// TypeName first. Clear runs first, so the copy replaces the current entries rather than
  /// appending to them.
  /// </summary>
  public override void Copy(CommandBase2 source)
  {
    Clear();

    ChangePointPropertyAction other = (ChangePointPropertyAction)source;

    foreach (SortKey key in other
       .keys)
    {
      keys.Add(key);
    }

    foreach (FenbeRa.Bezier.BezierPt point in other
       .points)
    {
      points.Add(point);
    }

    foreach (FenbeRa.Bezier.BezierPt point in other
       .origPoints)
    {
      origPoints.Add(point);
    }
  }

  public override CommandBase2 Clone()
  {
    ChangePointPropertyAction copy =
                            new ChangePointPropertyAction();

    copy.Copy(this);

    return copy;
  }


  /// <summary>
  /// The new-design MappingView takes precedence: if it is the active view, the points are applied
  /// there and the method returns. Otherwise the older MappingWindow is used if it is open. With
  /// neither open, no point is changed.
  /// </summary>
  public override void Execute(MainViewModel context)
  {
    LSS.GUI.NewDesign.Mapping.MappingView mappingView =
        context.NewShellWindow?.ActiveView
        as LSS.GUI.NewDesign.Mapping.MappingView;

    if (mappingView != null)
    {
      bool useCases = false;

      Dictionary<LedBezierCurve, LedStrip> changedCurves =
        new Dictionary<LedBezierCurve, LedStrip>();

      for (int i = 0; i < keys.Count; ++i)
      {
        SortKey key
          = keys[i];

        FenbeRa.Bezier.BezierPt point
          = points[i];

        LedStrip strip
          = context.Workspace.GetStrip(key.groupIndex);

        LedBezierCurve curve =
          context.Workspace.GetCurve(new BezierPointRef(key.groupIndex, key.animIndex));

        // useCases becomes true once any written point has a different Type from the one it
        // replaces, and the view's controls are updated only in that case.
        if (curve.Points[key.keyIndex].Type != point.Type)
        {
          useCases = true;
        }

        curve.Points[key.keyIndex] =
          point.Clone();

        // Deduplicates curves. For example, three keys on one curve and one key on another give
        // two RefreshForCurve calls, not four; the strip stored is the one found for the first key
        // on that curve.
        if (!changedCurves.ContainsKey(curve))
        {
          changedCurves.Add(curve, strip);
        }
      }

      // Strips are refreshed only after all points are written, so each is rebuilt from its
      // curve's final state.
      foreach (var changedCurve in changedCurves.Keys)
      {
        LedStrip changedStrip =
          changedCurves[changedCurve];

        changedStrip.RefreshForCurve(changedCurve);
      }

      if (useCases)
      {
        mappingView.UpdateControls();
      }

      // Preview invalidation and the redraw run on every call, even when no Type changed.
      context.PreviewRenderer.Invalidate();
      mappingView.RedrawEditor();

      return;
    }

    LSS.GUI.Mapping.MappingWindow mappingWindow
      = context.FindOpenedWindowOfType(
          typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;

    // Same steps as the MappingView branch, except that the redraw goes to the strip editor docked
    // in the window.
    if (mappingWindow != null)
    {
      LSS.GUI.Mapping.StripEditorUC stripEditor
        = mappingWindow.StripEditorDockWindow.UC;

      bool useCases = false;

      Dictionary<LedBezierCurve, LedStrip> changedCurves =
        new Dictionary<LedBezierCurve, LedStrip>();

      for (int i = 0; i < keys.Count; ++i)
      {
        SortKey key
          = keys[i];

        FenbeRa.Bezier.BezierPt point
          = points[i];

        LedStrip strip
          = context.Workspace.GetStrip(key.groupIndex);

        LedBezierCurve curve =
          context.Workspace.GetCurve(new BezierPointRef(key.groupIndex, key.animIndex));

        if (curve.Points[key.keyIndex].Type != point.Type)
        {
          useCases = true;
        }

        curve.Points[key.keyIndex] =
          point.Clone();

        if (!changedCurves.ContainsKey(curve))
        {
          changedCurves.Add(curve, strip);
        }
      }

      foreach (var changedCurve in changedCurves.Keys)
      {
        LedStrip changedStrip =
          changedCurves[changedCurve];

        changedStrip.RefreshForCurve(changedCurve);
      }

      if (useCases)
      {
        mappingWindow.UpdateControls();
      }

      context.PreviewRenderer.Invalidate();

      stripEditor.Redraw();

      return;
    }
  }

  /// <summary>
  /// Mirror of Execute that writes origPoints instead of points. origPoints must hold one entry per
  /// key, so RememberOrigValue or CopyOrigValue has to run first; otherwise indexing origPoints
  /// throws.
  /// </summary>
  public override void InvExecute(MainViewModel context)
  {
    LSS.GUI.NewDesign.Mapping.MappingView mappingView =
      context.NewShellWindow?.ActiveView
        as LSS.GUI.NewDesign.Mapping.MappingView;

    if (mappingView != null)
    {
      bool useCases = false;

      Dictionary<LedBezierCurve, LedStrip> changedCurves =
        new Dictionary<LedBezierCurve, LedStrip>();

      for (int i = 0; i < keys.Count; ++i)
      {
        SortKey key
          = keys[i];

        FenbeRa.Bezier.BezierPt point
          = origPoints[i];

        LedStrip strip
          = context.Workspace.GetStrip(key.groupIndex);

        LedBezierCurve curve =
          context.Workspace.GetCurve(new BezierPointRef(key.groupIndex, key.animIndex));

        if (curve.Points[key.keyIndex].Type != point.Type)
        {
          useCases = true;
        }

        curve.Points[key.keyIndex] =
          point.Clone();

        if (!changedCurves.ContainsKey(curve))
        {
          changedCurves.Add(curve, strip);
        }
      }

      foreach (var changedCurve in changedCurves.Keys)
      {
        LedStrip changedStrip =
          changedCurves[changedCurve];

        changedStrip.RefreshForCurve(changedCurve);
      }

      if (useCases)
      {
        mappingView.UpdateControls();
      }

      context.PreviewRenderer.Invalidate();
      mappingView.RedrawEditor();

      return;
    }

    LSS.GUI.Mapping.MappingWindow mappingWindow
      = context.FindOpenedWindowOfType(
          typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;

    if (mappingWindow != null)
    {
      LSS.GUI.Mapping.StripEditorUC stripEditor
        = mappingWindow.StripEditorDockWindow.UC;

      bool useCases = false;

      Dictionary<LedBezierCurve, LedStrip> changedCurves =
        new Dictionary<LedBezierCurve, LedStrip>();

      for (int i = 0; i < keys.Count; ++i)
      {
        SortKey key
          = keys[i];

        FenbeRa.Bezier.BezierPt point
          = origPoints[i];

        LedStrip strip
          = context.Workspace.GetStrip(key.groupIndex);

        LedBezierCurve curve =
          context.Workspace.GetCurve(new BezierPointRef(key.groupIndex, key.animIndex));

        if (curve.Points[key.keyIndex].Type != point.Type)
        {
          useCases = true;
        }

        curve.Points[key.keyIndex] =
          point.Clone();

        if (!changedCurves.ContainsKey(curve))
        {
          changedCurves.Add(curve, strip);
        }
      }

      foreach (var changedCurve in changedCurves.Keys)
      {
        LedStrip changedStrip =
          changedCurves[changedCurve];

        changedStrip.RefreshForCurve(changedCurve);
      }

      if (useCases)
      {
        mappingWindow.UpdateControls();
      }

      context.PreviewRenderer.Invalidate();

      stripEditor.Redraw();

      return;
    }
  }

  /// <summary>
  /// Replaces any earlier capture with clones of the current curve points, read in key order so
  /// that origPoints lines up with keys.
  /// </summary>
  public override void RememberOrigValue(MainViewModel context)
  {
    origPoints.Clear();

    for (int i = 0; i < keys.Count; ++i)
    {
      SortKey key =
        keys[i];

      LedBezierCurve curve =
        context.Workspace.GetCurve(new BezierPointRef(key.groupIndex, key.animIndex));

      FenbeRa.Bezier.BezierPt point
        = curve.Points[key.keyIndex];

      origPoints.Add(point.Clone());
    }
  }

  /// <summary>
  /// Copies only when CompareProperty matches, so the original points always come from an action
  /// addressing the same keys in the same order. Otherwise it returns false and leaves origPoints
  /// untouched.
  /// </summary>
  public override bool CopyOrigValue(CommandBase2 source)
  {
    if (!CompareProperty(source))
      return false;

    ChangePointPropertyAction other =
     (ChangePointPropertyAction)source;

    origPoints.Clear();

    foreach (FenbeRa.Bezier.BezierPt point in other
       .origPoints)
    {
      origPoints.Add(point);
    }

    return true;
  }

  /// <summary>
  /// Two actions match when their TypeName is equal and their key lists have the same length with
  /// equal keys at each position; the new point values are not compared. For example, keys A,B and
  /// keys B,A do not match.
  /// </summary>
  public override bool CompareProperty(CommandBase2 command)
  {
    if (command.TypeName != TypeName)
      return false;

    ChangePointPropertyAction other =
      (ChangePointPropertyAction)command;

    if (keys.Count != other.keys.Count)
      return false;

    for (int i = 0; i < keys.Count; ++i)
    {
      if (keys[i] != other.keys[i])
        return false;
    }

    return true;
  }
}
