/*
 * Zero-length segment described as "None"; it passes a clone of the state to the first timer's
 * Render and adds no work of its own.
 */
global using NoneSelectionOption = NoneSelection;
#nullable disable
using System.Collections.Generic;

public sealed class NoneSelection : TimedSegment
{
    public NoneSelection()
    {
        this.ResetRange();
    }

    public override string GetDescription() => "None";

    public override long GetLength() => 0L;

    public override void Apply(ref List<ExtensionBase> items, List<AnimationTimer> timers, RenderState2 state)
    {
        RenderState2 stateCopy = state.Clone();
        // timers needs at least one entry; an empty list throws ArgumentOutOfRangeException.
        timers[0].Render(ref items, stateCopy);
    }

    public override TimedSegment Clone()
    {
        NoneSelection copy = new NoneSelection();
        copy.CopyStartFrom(this);
        return copy;
    }

    public override void CopyStartFrom(TimedSegment source)
    {
        base.CopyStartFrom(source);
    }
}
