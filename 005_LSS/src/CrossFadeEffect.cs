/*
 * Cross-fades two scene states by rendering only one at a time: before the halfway point the first
 * renders with a layerOrder falling from 255 to 0, and from halfway on the second renders with one
 * rising from 0 to 255.
 */
using System.Collections.Generic;

public sealed class CrossFadeEffect : TimedSegment
{
    public CrossFadeEffect()
    {
        ResetRange();
    }

    public override string GetDescription() => "Refade2";

    public override TimedSegment Clone()
    {
        var clone = new CrossFadeEffect();
        clone.CopyStartFrom(this);
        return clone;
    }

    public override void CopyStartFrom(TimedSegment other)
    {
        base.CopyStartFrom(other);
    }

    public override void Apply(ref List<RuleBase> rules, List<ScenePlaybackState> states, ClipState clipState)
    {
        var first  = states[0];
        var second = states[1];

        double progress = GetProgress(states, clipState);

        if (progress < 0.5)
        {
            var firstState = clipState.CloneState();
            // Progress 0.25 gives (0.5-0.25)*2*255 = 127.5, stored as 127; states needs at least
            // two entries, and cloning leaves the shared clipState unchanged.
            firstState.layerOrder = (byte)((0.5 - progress) * 2d * 255d);
            first.Render(ref rules, firstState);
            return;
        }

        var secondState = clipState.CloneState();
        secondState.layerOrder = (byte)((progress - 0.5) * 2d * 255d);
        second.Render(ref rules, secondState);
    }
}
