using System.Collections.Generic;

#nullable disable
/// <summary>
/// Blends two groups of extensions, weighting each group by a percentage.
/// </summary>
public sealed class WeightedBlendNode : ExtensionBase
{
  private double percent;
  private List<ExtensionBase> otherAffected = new List<ExtensionBase>();
  private List<ExtensionBase> curAffected = new List<ExtensionBase>();

  /// <summary>Initializes a new instance of the WeightedBlendNode class</summary>
  /// <param name="percent">The weight of the current group</param>
  /// <param name="otherAffected">The other affected extensions</param>
  /// <param name="curAffected">The currently affected extensions</param>
  public WeightedBlendNode(
    double percent,
    List<ExtensionBase> otherAffected,
    List<ExtensionBase> curAffected)
  {
    this.percent = percent;
    foreach (ExtensionBase extension in otherAffected)
      this.otherAffected.Add(extension);
    foreach (ExtensionBase extension in curAffected)
      this.curAffected.Add(extension);
  }

  public override bool IsDifferential
  {
    get
    {
      // Counts as differential only when both groups are empty, that is when it contributes
      // nothing of its own.
      return this.otherAffected.Count == 0 && this.curAffected.Count == 0;
    }
  }

  /// <summary>
  /// Reads both groups, dims each by its weight and merges them into the target.
  /// Only the group with the larger weight passes on its samples.
  /// </summary>
  /// <param name="toDelta">The strip set to merge into</param>
  /// <param name="actions">The collected samples</param>
  public override void ReadItems(ref LedStripSet toDelta, ref List<BlendSample> actions)
  {
    LedStripSet ldelta1 = new LedStripSet();
    foreach (ExtensionBase extension in this.otherAffected)
    {
      // Only the group with the larger weight adds to actions; at exactly 0.5 the current group
      // wins.
      if (this.percent < 0.5)
      {
        extension.ReadItems(ref ldelta1, ref actions);
      }
      else
      {
        List<BlendSample> ignored = null;
        extension.ReadItems(ref ldelta1, ref ignored);
      }
    }
    LedStripSet ldelta2 = new LedStripSet();
    foreach (ExtensionBase extension in this.curAffected)
    {
      if (0.5 <= this.percent)
      {
        extension.ReadItems(ref ldelta2, ref actions);
      }
      else
      {
        List<BlendSample> ignored = null;
        extension.ReadItems(ref ldelta2, ref ignored);
      }
    }
    // Weights are scaled to 0-255 and truncated, e.g. percent 0.3 gives 178 for the other group
    // and 76 for the current one.
    byte r = (byte) ((1.0 - this.percent) * (double) byte.MaxValue);
    byte g = (byte) (this.percent * (double) byte.MaxValue);
    ldelta1.SetBrightnessAll(r);
    ldelta2.SetBrightnessAll(g);
    // The other group is merged first, then the current group on top.
    toDelta.MergeFrom(ldelta1);
    toDelta.MergeFrom(ldelta2);
  }
}
