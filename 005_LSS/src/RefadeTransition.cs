/*
 * Crossfades between two layers: the first fades to black over the first half of the progress,
 * then the second fades up over the second half.
 */
using System.Collections.Generic;

/// <summary>
/// Fades out the first layer, then fades in the second one.
/// </summary>
public sealed class RefadeTransition : TimedSegment
{
    /* Constructor */

    public RefadeTransition()
    {
        ResetRange();
    }

    /* StripAnimation Interface */

    public override string GetLabel() => "Refade2";

    public override TimedSegment Clone()
    {
        RefadeTransition result = new();
        result.CopyStartFrom(this);
        return result;
    }

    public override void CopyStartFrom(TimedSegment animationEffect)
    {
        base.CopyStartFrom(animationEffect);
    }

    public override void Collect(ref List<ExtensionBase> result, List<AnimationTimer> layers, RenderState2 updateContext)
    {
        // Needs at least two layers; only the first two are used.
        AnimationTimer layer1 = layers[0];
        AnimationTimer layer2 = layers[1];

        // For example, progress 0.25 renders layer 1 at (0.5 - 0.25) * 2 * 255 = 127, and progress
        // 0.75 renders layer 2 at 127. At exactly 0.5, layer 2 is drawn at brightness 0.
        double fTime1 = GetProgress(layers, updateContext);
        if (fTime1 < 0.5)
        {
            // The context is cloned so the brightness change does not touch the shared update
            // context.
            RenderState2 ctx1 = updateContext.Clone();
            ctx1.Brightness = (byte)((0.5 - fTime1) * 2 * 255);
            layer1.Render(ref result, ctx1);
        }
        else
        {
            RenderState2 ctx2 = updateContext.Clone();
            ctx2.Brightness = (byte)((fTime1 - 0.5) * 2 * 255);
            layer2.Render(ref result, ctx2);
        }
    }
}
