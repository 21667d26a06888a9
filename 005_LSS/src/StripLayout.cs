/*
 * Builds and holds the preview geometry of one LED strip as PixelGroup2 entries, one per usable
 * segment. Each entry is tagged with a GridCell made of the strip's position in the global strip
 * list and the segment index. Points are placed one per LED or by a count derived from density,
 * spread evenly along the segment. The Update methods overwrite one existing entry, which they
 * find by counting earlier segments the matching Load method would not have skipped. A layout must
 * therefore be loaded with the matching method first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using FenbeRa;

public sealed class StripLayout
{
    /// <summary>
    /// Layout-level flag. It is set only through the constructor, carried by Clone, reset to false
    /// by ReduceToSinglePoints and not compared by AreEqual. Per-group reversal is stored
    /// separately on each PixelGroup2.
    /// </summary>
    bool _isReversed;

    /// <summary>
    /// Reported by Spacing(), compared exactly in AreEqual, and carried unchanged by Clone and
    /// ReduceToSinglePoints.
    /// </summary>
    float _spacing = 1f;

    // point groups used for strip visualization, preview
    List<PixelGroup2> _entries = new List<PixelGroup2>();

    public StripLayout(bool isReversed, float spacing)
    {
        _isReversed = isReversed;
        _spacing = spacing;
    }

    /// <summary>
    /// Returns the live list, not a copy. Clone and ReduceToSinglePoints add to new layouts through
    /// it, and any caller can change this layout the same way.
    /// </summary>
    public List<PixelGroup2> Entries()
    {
        return _entries;
    }

    public int EntryCount()
    {
        return _entries.Count;
    }

    public PixelGroup2 this[int i]
    {
        get
        {
            return _entries[i];
        }
    }

    /// <summary>
    /// Sum of the point counts over all groups. For example, groups of 5, 1 and 3 points give 9.
    /// </summary>
    public int TotalPointCount()
    {
        int sum = 0;

        foreach (PixelGroup2 group in _entries)
        {
            sum += group.GetPoints().Count;
        }

        return sum;
    }

    public bool IsReversed()
    {
        return _isReversed;
    }

    public float Spacing()
    {
        return _spacing;
    }

    /// <summary>
    /// Compares the group count, the spacing with exact float equality, and each group's cell and
    /// reversal flag. X and Y are compared only when comparePositions is set. Colors and the
    /// layout-level _isReversed are never compared. Neither argument may be null.
    /// </summary>
    public static bool AreEqual(StripLayout a, StripLayout b, bool comparePositions)
    {
        if (a.Entries().Count != b.Entries().Count)
            return false;

        if (a.Spacing() != b.Spacing())
            return false;

        for (int groupInd = 0; groupInd < a._entries.Count; groupInd++)
        {
            PixelGroup2 groupA = a[groupInd];
            PixelGroup2 groupB = b[groupInd];

            if (groupA.GetCell() != groupB.GetCell())
                return false;

            if (groupA.GetReversed() != groupB.GetReversed())
                return false;

            if (comparePositions)
            {
                List<Vertex> pointsA = groupA.GetPoints();
                List<Vertex> pointsB = groupB.GetPoints();

                int count = pointsA.Count;

                if (pointsB.Count != count)
                    return false;

                for (int pointInd = 0; pointInd < count; pointInd++)
                {
                    if (pointsA[pointInd].X != pointsB[pointInd].X || pointsA[pointInd].Y != pointsB[pointInd].Y)
                        return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Deep copy: every group is cloned, so changing a point in the copy leaves this layout
    /// untouched.
    /// </summary>
    public StripLayout Clone()
    {
        StripLayout newOne = new StripLayout(_isReversed, _spacing);

        foreach (PixelGroup2 group in _entries)
        {
            newOne.Entries().Add(group.Clone());
        }

        return newOne;
    }

    /// <summary>
    /// Keeps only the first point of each group, for example groups of 5, 0 and 3 points become 2
    /// groups of one point each. Empty groups are dropped, so entry indexes can shift, while each
    /// kept group still carries its original cell and reversal flag from the clone.
    /// </summary>
    public StripLayout ReduceToSinglePoints()
    {
        StripLayout reduced = new StripLayout(false, _spacing);

        foreach (PixelGroup2 group in _entries)
        {
            if (group.GetPoints().Count == 0)
                continue;

            PixelGroup2 single = group.Clone();

            Vertex firstPoint = single.GetPoints()[0];

            single.SetPoints(new List<Vertex>());
            single.GetPoints().Add(firstPoint);

            reduced.Entries().Add(single);
        }

        return reduced;
    }

    public void LoadFromStrip(LedStrip strip)
    {
        // Position of the strip in the global strip list, stored as the first half of every
        // group's GridCell.
        int stripIndex = ApplicationController.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);

        _entries.Clear();

        for (int segInd = 0; segInd < strip.Segments.Count; segInd++)
        {
            Segment segment = strip.Segments[segInd];

            List<Vertex> points = new List<Vertex>();

            // CountLengths runs before the skip test, so the lengths of skipped segments are
            // computed too. It must run before GetRelPos is used below.
            segment.CountLengths();

            // Segments with no LEDs or no points get no group. This is why an entry index can be
            // lower than the segment index that its cell records.
            if (segment.NumOfLEDs == 0 || segment.Points.Count == 0)
                continue;

            if (segment.NumOfLEDs == 1 || segment.Points.Count == 1)
            {
                PointF mainPoint = segment.Points[0].Main;
                points.Add(new Vertex(mainPoint.X, mainPoint.Y));
            }
            else
            {
                // The parameter runs from 0 to 1 inclusive. With 5 LEDs it takes the values 0,
                // 0.25, 0.5, 0.75 and 1, so the first and last LEDs sit on the segment ends. A
                // position that GetRelPos rejects is simply left out.
                for (int ledInd = 0; ledInd < segment.NumOfLEDs; ledInd++)
                {
                    PointF pos;

                    if (segment.GetRelPos((float)ledInd / (float)(segment.NumOfLEDs - 1), out pos))
                        points.Add(new Vertex(pos.X, pos.Y));
                }
            }

            if (points.Count > 0)
            {
                PixelGroup2 group = new PixelGroup2();
                group.SetCell(new GridCell(stripIndex, segInd));
                group.SetReversed(segment.ReverseOrderOnOutput);
                group.SetPoints(points);

                _entries.Add(group);
            }
        }
    }

    /// <summary>
    /// Rebuilds the group of one segment in place. This assumes the layout was filled by
    /// LoadFromStrip from the same strip and that the segment's group exists; otherwise the indexer
    /// assignment throws.
    /// </summary>
    public void UpdateSegment(LedStrip strip, Segment segment)
    {
        int stripIndex = ApplicationController.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
        int segIndex = strip.Segments.IndexOf(segment);

        // position of the segment among the segments that produce a group
        int groupIndex = 0;

        // Counts the earlier segments that LoadFromStrip would have kept. For segments A (usable),
        // B (0 LEDs) and C, updating C gives groupIndex 1.
        foreach (Segment otherSegment in strip.Segments)
        {
            if (otherSegment == segment)
                break;

            if (otherSegment.NumOfLEDs != 0 && otherSegment.Points.Count != 0)
                groupIndex++;
        }

        List<Vertex> points = new List<Vertex>();

        segment.CountLengths();

        // A segment that has become empty returns here and leaves its previous group as it was.
        if (segment.NumOfLEDs == 0 || segment.Points.Count == 0)
            return;

        if (segment.NumOfLEDs == 1 || segment.Points.Count == 1)
        {
            PointF mainPoint = segment.Points[0].Main;
            points.Add(new Vertex(mainPoint.X, mainPoint.Y));
        }
        else
        {
            for (int ledInd = 0; ledInd < segment.NumOfLEDs; ledInd++)
            {
                PointF pos;

                if (segment.GetRelPos((float)ledInd / (float)(segment.NumOfLEDs - 1), out pos))
                    points.Add(new Vertex(pos.X, pos.Y));
            }
        }

        if (points.Count > 0)
        {
            PixelGroup2 group = new PixelGroup2();
            group.SetCell(new GridCell(stripIndex, segIndex));
            group.SetReversed(segment.ReverseOrderOnOutput);
            group.SetPoints(points);

            _entries[groupIndex] = group;
        }
    }

    /// <summary>
    /// Replaces all groups with points spaced by density instead of by LED count. Only segments
    /// without points are skipped, and the groups get no reversal flag.
    /// </summary>
    public void LoadByDensity(LedStrip strip, float density)
    {
        int stripIndex = ApplicationController.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);

        _entries.Clear();

        for (int segInd = 0; segInd < strip.Segments.Count; segInd++)
        {
            Segment segment = strip.Segments[segInd];

            if (segment.Points.Count == 0)
                continue;

            List<Vertex> points = new List<Vertex>();

            float length = (float)segment.CountLengths();

            // Worked example: density 10 with length 0.5 gives 0.1 × 1000 × 0.5 / √2 ≈ 35.36, so
            // 35 points. Math.Round rounds exact halves to the even neighbor.
            int numPoints = (int)Math.Round((double)(density / 100f * 1000f * length / (float)Math.Sqrt(2d)));

            // Zero or one computed point collapses to the segment's first main point, so short
            // segments still show one dot.
            if (numPoints <= 1)
            {
                PointF mainPoint = segment.Points[0].Main;
                points.Add(new Vertex(mainPoint.X, mainPoint.Y));
            }
            else
            {
                for (int pointInd = 0; pointInd < numPoints; pointInd++)
                {
                    PointF pos;

                    if (segment.GetRelPos((float)pointInd / (float)(numPoints - 1), out pos))
                        points.Add(new Vertex(pos.X, pos.Y));
                }
            }

            // The group is added even if GetRelPos rejected every position. This keeps one entry
            // per segment with points, which UpdateSegmentByDensity relies on when it counts.
            PixelGroup2 group = new PixelGroup2();
            group.SetCell(new GridCell(stripIndex, segInd));
            group.SetPoints(points);

            _entries.Add(group);
        }
    }

    public void UpdateSegmentByDensity(LedStrip strip, Segment segment, float density)
    {
        int stripIndex = ApplicationController.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
        int segIndex = strip.Segments.IndexOf(segment);

        // position of the segment among the segments that produce a group
        int groupIndex = 0;

        // Same counting rule as LoadByDensity, where only segments without points are skipped, so
        // the index matches a layout built by that method.
        foreach (Segment otherSegment in strip.Segments)
        {
            if (otherSegment == segment)
                break;

            if (otherSegment.Points.Count != 0)
                groupIndex++;
        }

        List<Vertex> points = new List<Vertex>();

        float length = (float)segment.CountLengths();

        int numPoints = (int)Math.Round((double)(density / 100f * 1000f * length / (float)Math.Sqrt(2d)));

        // Unlike the LED-count update, there is no early return. A segment with no points would
        // fail when Points[0] is read here.
        if (numPoints <= 1)
        {
            PointF mainPoint = segment.Points[0].Main;
            points.Add(new Vertex(mainPoint.X, mainPoint.Y));
        }
        else
        {
            for (int pointInd = 0; pointInd < numPoints; pointInd++)
            {
                PointF pos;

                if (segment.GetRelPos((float)pointInd / (float)(numPoints - 1), out pos))
                    points.Add(new Vertex(pos.X, pos.Y));
            }
        }

        PixelGroup2 group = new PixelGroup2();
        group.SetCell(new GridCell(stripIndex, segIndex));
        group.SetPoints(points);

        _entries[groupIndex] = group;
    }

    // keeps own positions, takes colors and mode from the other layout
    internal void CopyPointsFrom(StripLayout other)
    {
        // Pairs groups and points by position and stops at the shorter side. Own points beyond the
        // other layout's count keep their current colors, and groups past the other layout's count
        // are left untouched.
        for (int groupInd = 0; groupInd < _entries.Count; groupInd++)
        {
            if (groupInd >= other.EntryCount())
                break;

            List<Vertex> ownPoints = _entries[groupInd].GetPoints();
            List<Vertex> otherPoints = other._entries[groupInd].GetPoints();

            int count = ownPoints.Count;

            for (int pointInd = 0; pointInd < count; pointInd++)
            {
                if (pointInd >= otherPoints.Count)
                    break;

                Vertex own = ownPoints[pointInd];
                Vertex src = otherPoints[pointInd];

                // A new Vertex replaces the old one in the list, combining its own X and Y with
                // the source's color channels, alpha and mode.
                ownPoints[pointInd] = new Vertex(own.X, own.Y, src.Red, src.Green, src.Blue, src.Alpha, src.Mode);
            }
        }
    }
}
