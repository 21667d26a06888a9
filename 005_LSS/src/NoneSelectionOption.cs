/*
 * Zero-length timed segment whose Apply renders only the first playback state in fi.
 */
using System.Collections.Generic;
using FenbeRa.Xml;
using Avalonia;
using SkiaSharp;

public sealed class NoneSelectionOption : TimedSegment
{
    public NoneSelectionOption()
    {
        ResetRange();
    }

    public override string GetTypeName() => "None";
    public override long GetLength() => 0L;

    public override void Apply(ref List<RuleBase> pp, List<ScenePlaybackState> fi, ClipState fp)
    {
        // Render receives its own ClipState object rather than fp. fi must hold at least one
        // state, since fi[0] throws on an empty list.
        ClipState headsCalcData = fp.CloneState();
        fi[0].Render(ref pp, headsCalcData);
    }

    public override TimedSegment Clone()
    {
        NoneSelectionOption op = new NoneSelectionOption();
        op.CopyStartFrom(this);

        return op;
    }

    public override void CopyStartFrom(TimedSegment src)
    {
        base.CopyStartFrom(src);
    }
}
