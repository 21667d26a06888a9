/*
 * Undoable edit that sets one glow size on a list of LED strips by index, then pushes the
 * visualization config to the preview renderer and refreshes the mapping view if it is the active
 * view. Undo needs RememberOrigValue to have stored each strip's glow before Execute, and
 * InvExecute restores exactly those stored values. Copy, Clone and CopyOrigValue carry that
 * snapshot between instances, and CompareProperty matches commands that target the same set of
 * strips.
 */
using Avalonia.Collections;
using LSS.Data.Controls;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;

public sealed class SetGlowSizeCommand : CommandBase2
{
  private float newGlow = 0;
  private List<int> _stripIndexes = new List<int>();
  private Dictionary<int, float> _stripIndex2OldGlow = new Dictionary<int, float>();

  public SetGlowSizeCommand()
  {
  }

  /// <summary>
  /// The indexes are copied into this command's own list, so later changes to the caller's list do
  /// not alter it.
  /// </summary>
  public SetGlowSizeCommand(IList<int> stripIndexes, float newGlowSize)
  {
    foreach (int index in stripIndexes)
      _stripIndexes.Add(index);
    this.newGlow = newGlowSize;
  }

  public SetGlowSizeCommand(IAvaloniaReadOnlyList<int> stripIndexes, float newGlowSize)
  {
    foreach (int index in stripIndexes)
      _stripIndexes.Add(index);
    this.newGlow = newGlowSize;
  }

  public override string TypeName => "SetGlowSize";

  public override ActionKind ActionType => ActionKind.Edit;

  public override string GenerateDescription (MainViewModel context)
  {
    return $"Set glow size {newGlow}";
  }

  public override void Clear()
  {
    _stripIndexes.Clear();
    newGlow = 0;
    _stripIndex2OldGlow.Clear();
  }

  public override void Copy(CommandBase2 org)
  {
    // Clearing first makes Copy replace, not add to, the current indexes and snapshot; the cast
    // requires org to be a SetGlowSizeCommand.
    Clear();
    SetGlowSizeCommand other = (SetGlowSizeCommand)org;
    foreach (int index in other._stripIndexes)
      _stripIndexes.Add(index);
    newGlow = other.newGlow;

    foreach (var kvp in other._stripIndex2OldGlow)
    {
      _stripIndex2OldGlow.Add(kvp.Key, kvp.Value);
    }
  }

  public override CommandBase2 Clone()
  {
    SetGlowSizeCommand org = new SetGlowSizeCommand();
    org.Copy(this);
    return org;
  }

  public override void Execute(MainViewModel context)
  {
    var strips = context.WEStrips.LEDStrips;
    foreach(int index in _stripIndexes)
    {
      LedStrip strip = strips[index];
      strip.GlowSize = newGlow;
    }
    
    context.PreviewRenderer.SendVisualizationConfig();
    var window = context.NewShellWindow;
    if (window != null)
    {
      if (window.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mapView)
        mapView.Refresh();
    }
  }

  public override void InvExecute(MainViewModel context)
  {
    var strips = context.WEStrips.LEDStrips;
    // Only strips captured by RememberOrigValue are restored; with an empty snapshot nothing
    // changes, but the config is still resent and the view refreshed.
    foreach (var kvp in _stripIndex2OldGlow)
    {
      int index = kvp.Key;
      float oldGlow = kvp.Value;
      LedStrip strip = strips[index];
      strip.GlowSize = oldGlow;
    }

    context.PreviewRenderer.SendVisualizationConfig();
    var window = context.NewShellWindow;
    if (window != null)
    {
      if (window.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mapView)
        mapView.Refresh();
    }
  }

  public override bool CompareProperty(CommandBase2 org)
  {
    // The type name is checked before the cast. Equal counts plus containment both ways compare
    // the indexes as sets and ignore the glow size, so [1,2] matches [2,1] whatever value either
    // sets.
    if (org.TypeName != this.TypeName)
      return false;

    SetGlowSizeCommand other = (SetGlowSizeCommand)org;

    if (other._stripIndexes.Count != this._stripIndexes.Count)
      return false;

    foreach (int index in other._stripIndexes)
    {
      if (!this._stripIndexes.Contains(index))
        return false;
    }
    foreach (int index in this._stripIndexes)
    {
      if (!other._stripIndexes.Contains(index))
        return false;
    }

    return true;
  }

  public override void RememberOrigValue(MainViewModel context)
  {
    // Indexes must be distinct, since adding the same key to the dictionary twice throws.
    _stripIndex2OldGlow.Clear();
    var strips = context.WEStrips.LEDStrips;
    foreach (int index in _stripIndexes)
    {
      LedStrip strip = strips[index];
      _stripIndex2OldGlow.Add(index, strip.GlowSize);
    }
  }

  public override bool CopyOrigValue(CommandBase2 org)
  {
    SetGlowSizeCommand other = (SetGlowSizeCommand)org;

    _stripIndex2OldGlow.Clear();
    foreach (var kvp in other._stripIndex2OldGlow)
    {
      _stripIndex2OldGlow.Add(kvp.Key, kvp.Value);
    }

    return true;
  }
}
