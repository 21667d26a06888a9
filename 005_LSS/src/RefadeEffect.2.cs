/*
 * Transition segment labelled Refade. It renders its first and second images into separate effect
 * lists, each with its own clone of the render state. It then adds a WeightedBlendNode that blends
 * the two lists by the segment's current progress.
 */
using System.Collections.Generic;
using LSS.Data.Scenes.VideoScenes;

public sealed class RefadeEffect : TimedSegment
{
  public RefadeEffect()
  {
    ResetRange();
  }

  public override string GetLabel()
  {
    return "Refade";
  }
  
  public override TimedSegment Clone()
  {
    var tran = new RefadeEffect();
    tran.CopyStartFrom(this);
    return tran;
  }

  public override void CopyStartFrom(TimedSegment tran)
  {
    base.CopyStartFrom(tran);
  }

  public override void Collect(ref List<ExtensionBase> lstImageEffects, List<AnimationTimer> images, RenderState2 rc)
  {
    // At least two images are expected: index 0 is blended from and index 1 blended to.
    var fromImage = images[0];
    var toImage = images[1];

    var angle = GetProgress(images, rc);

    List<ExtensionBase> fromImageSos = new();
    var fromContext = rc.Clone();
    fromImage.Render(ref fromImageSos, fromContext);

    List<ExtensionBase> toImageSos = new();
    var toContext = rc.Clone();
    toImage.Render(ref toImageSos, toContext);

    lstImageEffects.Add(new WeightedBlendNode(angle, fromImageSos, toImageSos));
  }
}
