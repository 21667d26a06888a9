/*
 * Timed crossfade segment that renders two scene playback states separately. It wraps their two
 * rule lists in one CrossfadeGroup, weighted by the segment's progress.
 */
using System.Collections.Generic;

public sealed class RefadeEffect : TimedSegment
{
    #region Constructors

    public RefadeEffect()
    {
        ResetRange();
    }

    /// <summary>
    /// A fade that starts at start and lasts length (LayerTransitionRenderer's crossfades).
    /// </summary>
    public RefadeEffect(long start, long length)
    {
        SetRange(start, length);
    }

    #endregion

    #region Public Methods

    public override string GetDescription()
    {
        return "Refade";
    }

    public override TimedSegment Clone()
    {
        var copy = new RefadeEffect();
        copy.CopyStartFrom(this);
        return copy;
    }

    public override void CopyStartFrom(TimedSegment source)
    {
        base.CopyStartFrom(source);
    }

    public override void Apply(ref List<RuleBase> rules, List<ScenePlaybackState> states, ClipState clip)
    {
        // states must hold at least two entries. Index 0 is the state being faded from and index 1
        // the state being faded to.
        var from = states[0];
        var to = states[1];
        var progress = GetProgress(states, clip);

        var fromRules = new List<RuleBase>();
        // Each render gets its own CloneState() result instead of the clip itself.
        from.Render(ref fromRules, clip.CloneState());

        var toRules = new List<RuleBase>();
        to.Render(ref toRules, clip.CloneState());

        // Only the crossfade group is appended. Rules already in the list are kept ahead of it.
        rules.Add(new CrossfadeGroup(progress, fromRules, toRules));
    }

    #endregion
}
