/*
 * Stores a keyframed time-graph curve as an ordered list of keys. Each key holds a center point,
 * left and right Bezier handles, and a flag that says whether the segment to the next key is
 * curved. Every edit to keys, handles or flags rebuilds pointsForFastBezier, a table of 101
 * sampled points for each curved segment, and evaluation interpolates linearly between those
 * samples. To read a value, GetValueAt maps an outside time into local curve time using start_x,
 * end_x and the end outside type; GetPointByT then finds the segment that holds it. In cumulative
 * mode, GetDisplayValue also checks which way the curve runs on each side of the point and may
 * nudge whole values down. The global alias lets the name TimeGraph refer to this class across the
 * project.
 */
global using TimeGraph = TimeGraphCurve;
using System;
using System.Collections.Generic;
using System.Xml;
using Avalonia;
using LSS.Data.Timelines;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class TimeGraphCurve : TimeGraphChannel
{
    /// <summary>
    /// When true, GetDisplayValue takes the direction-aware path that can return a whole value
    /// minus 1e-9; when false it returns the plain interpolated value.
    /// </summary>
    bool isCumulative;

    bool isAllowedY;

    /// <summary>
    /// Keys in list order; evaluation walks them front to back and expects Center.X to rise from
    /// one key to the next. Segment i runs from key i to key i+1, and its curve flag and handles
    /// are stored on key i.
    /// </summary>
    List<CurveHandles> points = new List<CurveHandles>();

    /// <summary>
    /// Sample cache kept in step with points by SetDefaultPointForFastBezier. A straight segment's
    /// entry is null and a curved one holds BEZ_N_GRAPH points. A curved last key gets no entry
    /// because it has no following segment.
    /// </summary>
    List<Point[]> pointsForFastBezier = new List<Point[]>();

    /// <summary>
    /// Local time is (T - start_x) / end_x, so start_x shifts the curve in time. It is read and
    /// written through GetScale and SetMinimum.
    /// </summary>
    double start_x = 1;

    /// <summary>
    /// Used both as the time after which outside behaviour applies and as the period length that T
    /// is divided by. It is read and written through GetCenter and SetMaximum.
    /// </summary>
    double end_x = 1;

    /// <summary>
    /// min_y is exposed through GetStep and SetRange; max_y through GetOffset and SetLength;
    /// preview_y_step through GetRange and SetStep; preview_y_range through GetLength and
    /// SetCenter. CopyFrom depends on these same pairings.
    /// </summary>
    double min_y = 1;
    double max_y = 1;
    double preview_y_step = 1;
    double preview_y_range = 1;

    TimeGraphOutsideType type_start = TimeGraphOutsideType.Repeat;

    /// <summary>
    /// Decides what GetValueAt does past end_x. type_start is stored, copied and saved, but the
    /// evaluation code here reads only type_end.
    /// </summary>
    TimeGraphOutsideType type_end = TimeGraphOutsideType.Repeat;

    /// <summary>
    /// 101 samples give 100 chords per curved segment, so the Bezier parameter moves in steps of
    /// 0.01.
    /// </summary>
    static int BEZ_N_GRAPH = 101;

    public TimeGraphCurve()
    {
        // Starts with the two default keys (0,0) and (1,1) that ResetState inserts. Clone builds
        // on this constructor and then replaces everything through CopyFrom.
        ResetState();
    }

    public TimeGraphCurve(string channelName, string displayName, Effect effect, bool cumulative, double minY = -1000000, double maxY = 1000000, double stepY = 0.01, double previewRangeY = 100, bool allowedY = true)
    {
        ResetState(channelName, displayName, effect);
        isCumulative = cumulative;
        min_y = minY;
        max_y = maxY;
        preview_y_step = stepY;
        preview_y_range = previewRangeY;
        isAllowedY = allowedY;
        // ResetState has already inserted (0,0) and (1,1); clearing them here leaves exactly the
        // keys this constructor adds.
        ClearPoints();
        AddPoint(0, 0);
        AddPoint(1, 1);
    }

    public TimeGraphCurve(string channelName, string displayName, Effect effect, Point first, bool cumulative, double minY = -1000000, double maxY = 1000000, double stepY = 0.01, double previewRangeY = 100, bool allowedY = true)
    {
        ResetState(channelName, displayName, effect);
        type_start = TimeGraphOutsideType.Repeat;
        type_end = TimeGraphOutsideType.Repeat;
        isCumulative = cumulative;
        min_y = minY;
        max_y = maxY;
        preview_y_step = stepY;
        preview_y_range = previewRangeY;
        isAllowedY = allowedY;
        ClearPoints();
        AddPoint(first.X, first.Y);
    }

    public TimeGraphCurve(string channelName, string displayName, Effect effect, Point first, Point second, bool cumulative, double minY = -1000000, double maxY = 1000000, double stepY = 0.01, double previewRangeY = 100, bool allowedY = true)
    {
        ResetState(channelName, displayName, effect);
        type_start = TimeGraphOutsideType.Repeat;
        type_end = TimeGraphOutsideType.Repeat;
        isCumulative = cumulative;
        min_y = minY;
        max_y = maxY;
        preview_y_step = stepY;
        preview_y_range = previewRangeY;
        isAllowedY = allowedY;
        ClearPoints();
        AddPoint(first.X, first.Y);
        AddPoint(second.X, second.Y);
    }

    public TimeGraphCurve(string channelName, string displayName, Effect effect, Point first, Point second, Point third, Point fourth, bool cumulative, double minY = -1000000, double maxY = 1000000, double stepY = 0.01, double previewRangeY = 100, bool allowedY = true)
    {
        ResetState(channelName, displayName, effect);
        type_start = TimeGraphOutsideType.Repeat;
        type_end = TimeGraphOutsideType.Repeat;
        isCumulative = cumulative;
        min_y = minY;
        max_y = maxY;
        preview_y_step = stepY;
        preview_y_range = previewRangeY;
        isAllowedY = allowedY;
        ClearPoints();
        AddPoint(first.X, first.Y);
        AddPoint(second.X, second.Y);
        AddPoint(third.X, third.Y);
        AddPoint(fourth.X, fourth.Y);
    }

    /// <summary>
    /// Exposes only the end outside type. The setter raises a ReactiveUI change notification, while
    /// SetEndOutsideType writes the same field without one.
    /// </summary>
    public override TimeGraphOutsideType Type
    {
        get => type_end;
        set
        {
            this.RaiseAndSetIfChanged(ref type_end, value);
        }
    }

    public override bool IsAllowedY => isAllowedY;

    public void Reset2()
    {
        // ClearAll leaves the channel with no keys at all, so afterwards evaluation returns 0 and
        // GetPoint-style indexers have nothing to read.
        ClearState();
    }

    /// <summary>
    /// Same lookup as GetPointByT(double), but it also returns the local time in x, the
    /// whole-period count in t and the mirrored flag in reverse, all taken from the out overload of
    /// GetValueAt. GetDisplayValue needs these to judge direction.
    /// </summary>
    void GetPointByT(out double x, out double point, out int t, out bool reverse, double T)
    {
        GetValueAt(out double time, out t, out reverse, T);
        x = time;
        if (points.Count == 0)
        {
            point = 0;
            return;
        }
        int i = 0, max = points.Count - 1;
        // Before the first key, the value holds at the first key's Y. After the last key it holds
        // at the last key's Y (see the final line).
        if (time < points[i].Center.X)
        {
            point = points[i].Center.Y;
            return;
        }
        for (; i < max; i++)
        {
            Point start = points[i].Center;
            Point next = points[i + 1].Center;
            // The test is half-open, so a time exactly on a key's X belongs to the segment that
            // starts there.
            if (start.X <= time && time < next.X)
            {
                CurveHandles current = points[i];
                if (current.IsCurve == true)
                {
                    Point[] arr = pointsForFastBezier[i];
                    // Finds the chord of the sampled curve whose X span contains the time and
                    // interpolates linearly along it. For example, samples (0.40,0.10) and
                    // (0.42,0.14) at time 0.41 give 0.12.
                    for (int n = 1; n < BEZ_N_GRAPH; n++)
                    {
                        Point p1 = arr[n - 1];
                        Point p2 = arr[n];
                        if (p1.X <= time && time <= p2.X)
                        {
                            point = (time - p1.X) / (p2.X - p1.X) * (p2.Y - p1.Y) + p1.Y;
                            return;
                        }
                    }
                    // Falls back to the segment's end value if no chord contains the time.
                    point = next.Y;
                    return;
                }

                // Straight segment: linear interpolation. For keys (0,0) and (1,1) at time 0.25
                // this gives 0.25.
                point = (time - start.X) / (next.X - start.X) * (next.Y - start.Y) + start.Y;
                return;
            }
        }
        point = points[max].Center.Y;
    }

    protected override void ResetState()
    {
        base.ResetState();
        type_start = TimeGraphOutsideType.Repeat;
        type_end = TimeGraphOutsideType.Repeat;
        isCumulative = false;
        start_x = 0;
        end_x = 1;
        // min_y and max_y are not reset here, so they keep their earlier values (the field initial
        // value of 1 on the parameterless path).
        preview_y_step = 0.01f;
        preview_y_range = 100;
        isAllowedY = true;
        // Inserted at indexes 0 and 1, so any existing keys end up after these two.
        InsertPoint(0, 0, 0);
        InsertPoint(1, 1, 1);
    }

    protected override void ResetState(string channelName, string displayName, Effect effect)
    {
        base.ResetState(channelName, displayName, effect);
        type_start = TimeGraphOutsideType.Repeat;
        type_end = TimeGraphOutsideType.Repeat;
        isCumulative = false;
        start_x = 0;
        end_x = 1;
        preview_y_step = 0.01f;
        preview_y_range = 100;
        isAllowedY = true;
        InsertPoint(0, 0, 0);
        InsertPoint(1, 1, 1);
    }

    protected override void ClearState()
    {
        // ClearAll runs before base.ClearState, so this class's fields are already reset when the
        // base clears its own state.
        ClearAll();
        base.ClearState();
    }

    /// <summary>
    /// Adds offset to every key's Y; handles stay as they are because their Y is stored relative to
    /// the center. Each SetPoint call rebuilds the whole sample cache, once per key.
    /// </summary>
    public override void SetOffset(double offset)
    {
        int i = 0;
        while (i < points.Count)
        {
            CurveHandles current = points[i];
            Point point = current.Center;
            point = new Point(point.X, point.Y + offset);
            SetPoint(i, point);
            i++;
        }
    }

    /// <summary>
    /// Multiplies every key's Y by factor but leaves handle Y offsets unscaled. For example, factor
    /// 2 moves a key from 0.3 to 0.6 while its handle offset of 0.1 stays 0.1.
    /// </summary>
    public override void SetScale(double factor)
    {
        int i = 0;
        while (i < points.Count)
        {
            CurveHandles current = points[i];
            Point point = current.Center;
            point = new Point(point.X, point.Y * factor);
            SetPoint(i, point);
            i++;
        }
    }

    public override double GetStep()
    {
        // Returns min_y, which pairs with SetRange.
        return min_y;
    }

    public override double GetOffset()
    {
        // Returns max_y, which pairs with SetLength.
        return max_y;
    }

    /// <summary>
    /// Key values are combined with their handle offsets. A Bezier segment stays inside the hull of
    /// its control points, so the result bounds the drawn curve from above, though it may overshoot
    /// it. It starts at -1000000, so an empty curve returns that value.
    /// </summary>
    public override double GetMaximum()
    {
        double max = -1000000;
        for (int i = 0; i < points.Count; i++)
        {
            CurveHandles current = points[i];
            double y = current.Center.Y;
            if (max < y)
                max = y;
            if (current.IsCurve && i < points.Count - 1)
            {
                double left = current.Center.Y + current.LeftHandle.Y;
                if (max < left)
                    max = left;
                CurveHandles next = points[i + 1];
                // The right handle's Y is relative to the next key's center, which matches how
                // SetPointForFastBezier places control point b.
                double right = next.Center.Y + current.RightHandle.Y;
                if (max < right)
                    max = right;
            }
        }
        return max;
    }

    public override double GetMinimum()
    {
        // Mirror of GetMaximum: key values and control-point Y values, starting from 1000000.
        double min = 1000000;
        for (int i = 0; i < points.Count; i++)
        {
            CurveHandles current = points[i];
            double y = current.Center.Y;
            if (y < min)
                min = y;
            if (current.IsCurve && i < points.Count - 1)
            {
                double left = current.Center.Y + current.LeftHandle.Y;
                if (left < min)
                    min = left;
                CurveHandles next = points[i + 1];
                double right = next.Center.Y + current.RightHandle.Y;
                if (right < min)
                    min = right;
            }
        }
        return min;
    }

    public override TimeGraphChannel Clone()
    {
        // The parameterless constructor supplies the default keys and state, and CopyFrom then
        // overwrites all of it.
        TimeGraphCurve copy = new TimeGraphCurve();
        copy.CopyFrom(this);
        return copy;
    }

    public override void ClearAll()
    {
        base.ClearAll();
        ClearPoints();
        start_x = 0;
        end_x = 1;
        preview_y_step = 0.01f;
        preview_y_range = 100;
        // Unlike ResetState, this turns IsAllowedY off and sets both outside types to Constant.
        // LoadXml starts from these values, so a file missing those elements keeps them.
        isAllowedY = false;
        type_start = TimeGraphOutsideType.Constant;
        type_end = TimeGraphOutsideType.Constant;
    }

    public void ClearPoints()
    {
        points.Clear();
        pointsForFastBezier.Clear();
    }

    public override void CopyFrom(TimeGraphChannel channel)
    {
        points.Clear();
        pointsForFastBezier.Clear();
        base.CopyFrom(channel);
        // The cast throws if channel is some other TimeGraphChannel type.
        TimeGraphCurve other = (TimeGraphCurve)channel;
        isCumulative = other.isCumulative;
        // Reads the other curve through the accessor pairings listed at the field declarations, so
        // each value lands in the field of the same meaning.
        start_x = other.GetScale();
        end_x = other.GetCenter();
        max_y = other.GetOffset();
        min_y = other.GetStep();
        type_start = other.GetStartOutsideType();
        type_end = other.GetEndOutsideType();
        preview_y_step = other.GetRange();
        preview_y_range = other.GetLength();
        isAllowedY = other.IsAllowedY;
        // Copies each key with Clone, then rebuilds the sample cache from the copied keys.
        foreach (CurveHandles point in other.points)
        {
            CurveHandles copy = point.Clone();
            points.Add(copy);
        }
        SetDefaultPointForFastBezier();
    }

    /// <summary>
    /// Copies only the time mapping, outside types and keys. Cumulative mode, Y bounds, preview
    /// settings and IsAllowedY stay as they were.
    /// </summary>
    public override void CopyPointsFrom(TimeGraphChannel channel)
    {
        points.Clear();
        base.CopyPointsFrom(channel);
        TimeGraphCurve other = (TimeGraphCurve)channel;
        start_x = other.GetScale();
        end_x = other.GetCenter();
        type_start = other.GetStartOutsideType();
        type_end = other.GetEndOutsideType();
        foreach (CurveHandles point in other.points)
        {
            CurveHandles copy = point.Clone();
            points.Add(copy);
        }
        SetDefaultPointForFastBezier();
    }

    public CurveHandles GetKey(int index)
    {
        if (0 <= index && index < points.Count)
            return points[index];
        // Out-of-range indexes, including any index on an empty curve, return CurveHandles.Unset
        // instead of throwing.
        return CurveHandles.Unset;
    }

    /// <summary>
    /// Must be called in index order on an emptied cache. Each call inserts at index, so entries
    /// line up with keys only if every earlier index is already filled.
    /// </summary>
    void SetPointForFastBezier(int index)
    {
        CurveHandles current = points[index];
        if (!current.IsCurve)
        {
            pointsForFastBezier.Insert(index, null);
            return;
        }
        // A curved last key has no next key, so nothing is inserted. This can only happen at the
        // tail, so earlier indexes stay aligned.
        if (index == points.Count - 1)
            return;

        Point[] arr = new Point[BEZ_N_GRAPH];
        pointsForFastBezier.Insert(index, arr);
        CurveHandles next = points[index + 1];
        Point start = current.Center;
        Point end = next.Center;
        Point size = new Point(end.X - start.X, end.Y - start.Y);
        Point left = current.LeftHandle;
        Point right = current.RightHandle;
        // Handle X is a fraction of the segment width and handle Y is an absolute offset. For
        // start (0,0), end (2,1) and a left handle of (0.25,0.5), control point a is (0.5,0.5).
        Point a = new Point(start.X + left.X * size.X, start.Y + left.Y);
        Point b = new Point(end.X + right.X * size.X, end.Y + right.Y);
        double precision = 1000000;
        for (int n = 0; n < BEZ_N_GRAPH; n++)
        {
            // For n = 50, j is 0.5.
            double j = (double)n / (double)(BEZ_N_GRAPH - 1);
            // Cubic Bernstein form with control points start, a, b and end. At j = 0 it gives
            // start and at j = 1 it gives end.
            double x = (1.0 - j) * (1.0 - j) * (1.0 - j) * start.X + 3.0 * (1.0 - j) * (1.0 - j) * j * a.X + 3.0 * (1.0 - j) * j * j * b.X + j * j * j * end.X;
            double y = (1.0 - j) * (1.0 - j) * (1.0 - j) * start.Y + 3.0 * (1.0 - j) * (1.0 - j) * j * a.Y + 3.0 * (1.0 - j) * j * j * b.Y + j * j * j * end.Y;
            // Rounds Y to six decimals, for example 0.12345678 to 0.123457. X is not rounded.
            y = Math.Round(y * precision) / precision;
            arr[n] = new Point(x, y);
        }
    }

    void SetDefaultPointForFastBezier()
    {
        // Clears and rebuilds all segments on every call, which keeps the cache aligned with
        // points whatever was inserted, removed or moved.
        pointsForFastBezier.Clear();
        for (int i = 0; i < points.Count; i++)
        {
            SetPointForFastBezier(i);
        }
    }

    /// <summary>
    /// Maps an outside time to local curve time. Up to end_x it is (T - start_x) / end_x. Past
    /// end_x, when end_x equals 1 the repeat branch is taken whatever type_end is.
    /// </summary>
    public override double GetValueAt(double T)
    {
        double length = end_x;
        if (end_x < T)
        {
            if (type_end == TimeGraphOutsideType.Repeat || length == 1.0)
            {
                // With start_x 0 and end_x 1, T = 2.5 gives new_state = (int)1.5 + 1 = 2, so local
                // time is 0.5.
                float new_state = (int)((T - end_x) / length) + 1;
                T = (T - start_x) / length - new_state;
            }
            else if (type_end == TimeGraphOutsideType.Constant)
            {
                T = 1.0;
            }
            else if (type_end == TimeGraphOutsideType.InverseRepeat)
            {
                // Odd periods past end_x play forwards and even ones are mirrored. With start_x 0
                // and end_x 1, T = 1.25 (period 0) gives 2 - 1.25 = 0.75, and T = 2.25 (period 1)
                // gives 0.25.
                if ((int)((T - end_x) / length) % 2 == 1)
                {
                    float new_state = (int)((T - end_x) / length) + 1;
                    T = (T - start_x) / length - new_state;
                }
                else
                {
                    float new_state = (int)((T - end_x) / length);
                    T = (T - start_x) / length - new_state;
                    T = 1 - (T - 1);
                }
            }
        }
        else
        {
            T = (T - start_x) / length;
        }
        return T;
    }

    /// <summary>
    /// Same mapping as the double overload, but the local time comes back in point. t is (int)(T /
    /// end_x) past end_x and 0 otherwise, and reverse is set when the mirrored branch is used.
    /// </summary>
    public override void GetValueAt(out double point, out int t, out bool reverse, double T)
    {
        reverse = false;
        double length = end_x;
        if (end_x < T)
        {
            t = (int)(T / length);
            if (type_end == TimeGraphOutsideType.Repeat || length == 1.0)
            {
                double new_state = (int)((T - end_x) / length) + 1;
                T = (T - start_x) / length - new_state;
            }
            else if (type_end == TimeGraphOutsideType.Constant)
            {
                T = 1.0;
            }
            else if (type_end == TimeGraphOutsideType.InverseRepeat)
            {
                // An even t plays forwards. With end_x 1, T = 2.25 gives t = 2 and local time
                // 0.25.
                if (t % 2 == 0)
                {
                    double new_state = (int)((T - end_x) / length) + 1;
                    T = (T - start_x) / length - new_state;
                }
                else
                {
                    // An odd t is mirrored. With end_x 1, T = 1.25 gives t = 1 and local time 0.75
                    // with reverse set.
                    double new_state = (int)((T - end_x) / length);
                    T = (T - start_x) / length - new_state;
                    T = 1 - (T - 1);
                    reverse = true;
                }
            }
        }
        else
        {
            t = 0;
            T = (T - start_x) / length;
        }
        point = T;
    }

    /// <summary>
    /// In cumulative mode, when the interpolated value is a whole number the result may be 1e-9
    /// below it, for example 2 becomes 1.999999999. The choice depends on the curve's direction
    /// before and after the point. Otherwise the plain value is returned.
    /// </summary>
    public override double GetDisplayValue(double T)
    {
        if (isCumulative)
        {
            GetPointByT(out double x, out double point, out int t, out bool reverse, T);
            if (point == Math.Floor(point))
            {
                // Repeat and Constant: with nothing changing before the point, the value is
                // lowered unless the curve rises after it; otherwise it is lowered unless the
                // curve was falling into it.
                if (type_end == TimeGraphOutsideType.Repeat || type_end == TimeGraphOutsideType.Constant)
                {
                    CurveSide before = GraphDirectionHasChangedBefore(x);
                    CurveSide after = GraphDirectionHasChangedAfter(x);
                    if (before == CurveSide.None)
                    {
                        if (after != CurveSide.ToMore)
                        {
                            return point - 0.000000001;
                        }
                    }
                    else if (before != CurveSide.ToLess)
                    {
                        return point - 0.000000001;
                    }
                }
                else if (type_end == TimeGraphOutsideType.InverseRepeat)
                {
                    // For mirrored repeat, when one side has no change the check moves to the
                    // curve's far end, local time 1 or 0. The roles of before and after swap when
                    // reverse is set.
                    CurveSide before = GraphDirectionHasChangedBefore(x);
                    CurveSide after = GraphDirectionHasChangedAfter(x);
                    if (reverse == true)
                    {
                        if (after == CurveSide.None)
                        {
                            before = GraphDirectionHasChangedBefore(1);
                            if (before != CurveSide.ToLess)
                            {
                                return point - 0.000000001;
                            }
                        }
                        else if (before == CurveSide.None)
                        {
                            after = GraphDirectionHasChangedAfter(0);
                            if (after != CurveSide.ToMore)
                            {
                                return point - 0.000000001;
                            }
                        }
                        else if (after != CurveSide.ToMore)
                        {
                            return point - 0.000000001;
                        }
                    }
                    else
                    {
                        if (before == CurveSide.None)
                        {
                            after = GraphDirectionHasChangedAfter(0);
                            if (after != CurveSide.ToMore)
                            {
                                return point - 0.000000001;
                            }
                        }
                        else if (after == CurveSide.None)
                        {
                            before = GraphDirectionHasChangedBefore(1);
                            if (before != CurveSide.ToLess)
                            {
                                return point - 0.000000001;
                            }
                        }
                        else if (before != CurveSide.ToLess)
                        {
                            return point - 0.000000001;
                        }
                    }
                }
            }
            return point;
        }
        // The non-cumulative path uses the overload that works only on local time.
        return GetPointByT(T);
    }

    /// <summary>
    /// Reports how the curve approaches T. It walks back from the segment that contains T and
    /// compares earlier values with the reference y: a lower earlier value means the curve rose
    /// into T (ToMore), a higher one means it fell (ToLess). Before the first key, or when
    /// everything earlier is equal, it returns None.
    /// </summary>
    CurveSide GraphDirectionHasChangedBefore(double T)
    {
        if (points.Count == 0)
            return CurveSide.None;

        int i = 0, max = points.Count - 1;
        if (T < points[i].Center.X)
            return CurveSide.None;

        double y = points[i].Center.Y;
        // n stays -1 when T lies on a straight segment. In that case the backward walk compares
        // against the segment's second-to-last sample instead of walking samples.
        int n = -1;
        Point point;
        Point[] arr;
        for (; i < max; i++)
        {
            point = points[i].Center;
            Point end = points[i + 1].Center;
            if (point.X <= T && T < end.X)
            {
                if (points[i].IsCurve == true)
                {
                    arr = pointsForFastBezier[i];
                    for (n = 0; n < BEZ_N_GRAPH - 1; n++)
                    {
                        Point p1 = arr[n];
                        Point p2 = arr[n + 1];
                        if (p1.X <= T && T <= p2.X)
                        {
                            break;
                        }
                    }
                    break;
                }
                y = (T - point.X) / (end.X - point.X) * (end.Y - point.Y) + point.Y;
                break;
            }
        }

        // If no segment contained T, it lies at or past the last key, and the reference becomes
        // the last key's value.
        if (i == max)
        {
            y = points[max].Center.Y;
        }

        while (0 <= i)
        {
            point = points[i].Center;
            if (points[i].IsCurve == true && i != max)
            {
                arr = pointsForFastBezier[i];
                if (0 <= n)
                {
                    for (; 0 <= n; n--)
                    {
                        Point p = arr[n];
                        if (p.Y < y) return CurveSide.ToMore;
                        if (p.Y > y) return CurveSide.ToLess;
                    }
                }
                else
                {
                    Point p = arr[BEZ_N_GRAPH - 2];
                    if (p.Y < y) return CurveSide.ToMore;
                    if (p.Y > y) return CurveSide.ToLess;
                }
            }
            else
            {
                if (point.Y < y)
                {
                    return CurveSide.ToMore;
                }
                else if (point.Y > y)
                {
                    return CurveSide.ToLess;
                }
            }
            i--;
        }

        return CurveSide.None;
    }

    /// <summary>
    /// Reports how the curve leaves T by walking forward through later keys and comparing each
    /// key's Y with the reference y: higher means ToMore and lower means ToLess. If no later key
    /// differs it returns None.
    /// </summary>
    CurveSide GraphDirectionHasChangedAfter(double T)
    {
        if (points.Count == 0)
            return CurveSide.None;

        int i = 0, max = points.Count - 1;
        double y = points[i].Center.Y;
        int n = 0;
        Point[] arr;
        if (points[i].Center.X <= T)
        {
            for (; i < max; i++)
            {
                Point point = points[i].Center;
                Point next = points[i + 1].Center;
                if (point.X <= T && T < next.X)
                {
                    if (points[i].IsCurve == false)
                    {
                        break;
                    }
                    arr = pointsForFastBezier[i];
                    for (n = 0; n < BEZ_N_GRAPH - 1; n++)
                    {
                        Point p1 = arr[n];
                        Point p2 = arr[n + 1];
                        if (p1.X <= T && T <= p2.X)
                        {
                            break;
                        }
                    }
                    break;
                }
            }
        }
        if (i == max)
        {
            y = points[max].Center.Y;
        }

        while (i < max)
        {
            Point next_point = points[i + 1].Center;
            if (points[i].IsCurve == true && i != max)
            {
                if (n == BEZ_N_GRAPH - 1)
                {
                    arr = pointsForFastBezier[i];
                    for (; n < BEZ_N_GRAPH - 1; n--)
                    {
                        Point p = arr[n + 1];
                        if (y < p.Y) return CurveSide.ToMore;
                        if (y > p.Y) return CurveSide.ToLess;
                    }
                }
                else
                {
                    if (y < next_point.Y) return CurveSide.ToMore;
                    if (y > next_point.Y) return CurveSide.ToLess;
                }
            }
            else
            {
                if (y < next_point.Y)
                {
                    return CurveSide.ToMore;
                }
                else if (y > next_point.Y)
                {
                    return CurveSide.ToLess;
                }
            }
            i++;
        }

        return CurveSide.None;
    }

    /// <summary>
    /// Maps T to local time through GetValueAt and returns the curve value there, using the same
    /// segment search and sample interpolation as the out overload. An empty curve returns 0.
    /// </summary>
    double GetPointByT(double T)
    {
        T = GetValueAt(T);
        if (points.Count == 0)
            return 0;

        int i = 0, max = points.Count - 1;
        if (T < points[i].Center.X)
        {
            return points[i].Center.Y;
        }
        for (; i < max; i++)
        {
            Point start = points[i].Center;
            Point next = points[i + 1].Center;
            if (start.X <= T && T < next.X)
            {
                CurveHandles current = points[i];
                if (current.IsCurve)
                {
                    Point[] arr = pointsForFastBezier[i];
                    for (int n = 1; n < BEZ_N_GRAPH; n++)
                    {
                        Point p1 = arr[n - 1];
                        Point p2 = arr[n];
                        if (p1.X <= T && T <= p2.X)
                        {
                            return (T - p1.X) / (p2.X - p1.X) * (p2.Y - p1.Y) + p1.Y;
                        }
                    }
                    return next.Y;
                }
                return (T - start.X) / (next.X - start.X) * (next.Y - start.Y) + start.Y;
            }
        }
        return points[max].Center.Y;
    }

    /// <summary>
    /// Reverses the curve in time. Keys are swapped end for end, each X becomes 1 - X, and each
    /// segment's curve flag and handles move back one key with their X negated and left and right
    /// swapped. For example, keys at X 0.2 and 0.9 end up at 0.1 and 0.8.
    /// </summary>
    public override void Reset()
    {
        int i = 0;
        while (i < points.Count / 2)
        {
            CurveHandles current = points[i];
            CurveHandles last = points[points.Count - 1 - i];
            CurveHandles tmp = new CurveHandles();
            tmp.CopyFrom(current);
            current.CopyFrom(last);
            last.CopyFrom(tmp);
            points[i] = current;
            points[points.Count - 1 - i] = last;
            i++;
        }

        for (i = 0; i < points.Count; i++)
        {
            CurveHandles current = points[i];
            current.Center = new Point(1 - current.Center.X, current.Center.Y);
            points[i] = current;
        }

        // After the order is reversed, the segment from key i-1 to key i was described by key i,
        // so its data moves to i-1. The last key keeps its own flag and handles.
        for (i = 1; i < points.Count; i++)
        {
            CurveHandles prev = points[i - 1];
            CurveHandles current = points[i];

            prev.IsCurve = current.IsCurve;

            prev.LeftHandle = new Point(-current.RightHandle.X, current.RightHandle.Y);
            prev.RightHandle = new Point(-current.LeftHandle.X, current.LeftHandle.Y);

            points[i - 1] = prev;
            points[i] = current;
        }

        SetDefaultPointForFastBezier();
    }

    /// <summary>
    /// Flips values upside down within 0..1: each Y becomes 1 - Y and handle Y offsets are negated.
    /// For example, a key at 0.2 moves to 0.8.
    /// </summary>
    public override void Invalidate()
    {
        int i = 0;
        while (i < points.Count)
        {
            CurveHandles p = points[i];
            p.Center = new Point(p.Center.X, 1 - p.Center.Y);
            p.LeftHandle = new Point(p.LeftHandle.X, -p.LeftHandle.Y);
            p.RightHandle = new Point(p.RightHandle.X, -p.RightHandle.Y);
            points[i] = p;
            i++;
        }
        SetDefaultPointForFastBezier();
    }

    /// <summary>
    /// Appends without sorting, so callers must add keys in rising X for the segment search to find
    /// them.
    /// </summary>
    public void AddPoint(double x, double y)
    {
        CurveHandles point = new CurveHandles(new Point(x, y));
        points.Add(point);
        SetDefaultPointForFastBezier();
    }

    public void InsertPoint(int index, double x, double y)
    {
        CurveHandles tmp = new CurveHandles(new Point(x, y));
        points.Insert(index, tmp);
        SetDefaultPointForFastBezier();
    }

    /// <summary>
    /// Any index outside the list makes RemoveAt throw before the cache is touched.
    /// </summary>
    public void RemovePointAt(int index)
    {
        points.RemoveAt(index);
        SetDefaultPointForFastBezier();
    }

    public void SetPointAt(int index, double x, double y)
    {
        // SetPoint already rebuilds the cache when the point changes; this rebuilds it once more,
        // so the cache is also refreshed when the point is unchanged.
        SetPoint(index, new Point(x, y));
        SetDefaultPointForFastBezier();
    }

    public override void SaveXml(XmlSaveFile file, XmlNode current)
    {
        // Writes the scalar settings first and the keys last, as Point elements in list order.
        // Outside types are stored as enum integers.
        XmlUtils.AppendElement(file.XmlDoc, current, "Name", name);
        XmlUtils.AppendElement(file.XmlDoc, current, "StartX", start_x.ToString());
        XmlUtils.AppendElement(file.XmlDoc, current, "EndX", end_x.ToString());
        XmlUtils.AppendElement(file.XmlDoc, current, "StartType", ((int)type_start).ToString());
        XmlUtils.AppendElement(file.XmlDoc, current, "EndType", ((int)type_end).ToString());
        XmlUtils.AppendElement(file.XmlDoc, current, "MinY", min_y.ToString());
        XmlUtils.AppendElement(file.XmlDoc, current, "MaxY", max_y.ToString());
        XmlUtils.AppendElement(file.XmlDoc, current, "PreviewRangeY", preview_y_range.ToString());
        XmlUtils.AppendElement(file.XmlDoc, current, "StepY", preview_y_step.ToString());
        XmlUtils.AppendElement(file.XmlDoc, current, "IsAllowedY", isAllowedY.ToString());

        foreach (CurveHandles point in points)
        {
            XmlElement newElement = file.XmlDoc.CreateElement("Point");
            point.SaveXml(file, newElement);

            current.AppendChild(newElement);
        }
    }

    public override bool LoadXml(XmlLoadFile file, XmlNode current)
    {
        // Starts from the ClearAll defaults, so any element the file lacks keeps the ClearAll
        // value.
        ClearAll();
        int n = 0;

        // Each child is matched against the known names in turn, and the first match wins. Unknown
        // elements are skipped and not counted.
        foreach (XmlNode el in current.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(el, "Name", ref name))
            {
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadDouble(el, "StartX", double.MinValue, double.MaxValue, ref start_x))
            {
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadDouble(el, "EndX", double.MinValue, double.MaxValue, ref end_x))
            {
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadEnumAsInt(el, "StartType", typeof(TimeGraphOutsideType), out int startType))
            {
                type_start = (TimeGraphOutsideType)startType;
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadEnumAsInt(el, "EndType", typeof(TimeGraphOutsideType), out int endType))
            {
                type_end = (TimeGraphOutsideType)endType;
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadDouble(el, "MinY", double.MinValue, double.MaxValue, ref min_y))
            {
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadDouble(el, "MaxY", double.MinValue, double.MaxValue, ref max_y))
            {
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadDouble(el, "PreviewRangeY", double.MinValue, double.MaxValue, ref preview_y_range))
            {
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadDouble(el, "StepY", double.MinValue, double.MaxValue, ref preview_y_step))
            {
                n++;
                continue;
            }
            if (XmlUtils.TryToLoadBool(el, "IsAllowedY", true, ref isAllowedY))
            {
                n++;
                continue;
            }
            if (el.Name == "Point")
            {
                CurveHandles point = new CurveHandles();
                // A Point element that fails to load is skipped and not counted.
                if (point.LoadXml(file, el))
                {
                    n++;
                    points.Add(point);
                }
                continue;
            }
        }

        // A file with no usable keys gets the default (0,0) and (1,1) curve.
        if (points.Count == 0)
        {
            ClearPoints();
            AddPoint(0, 0);
            AddPoint(1, 1);
        }

        // Both bounds at 0 are treated as unset and widened to ±1000000.
        if (min_y == 0 && max_y == 0)
        {
            min_y = -1000000;
            max_y = 1000000;
        }

        SetDefaultPointForFastBezier();

        // The ten scalar elements plus at least one key must load for success. For example, all
        // ten settings and two points give n = 12 and return true, while ten settings and no
        // points give 10 and return false.
        return n > 10;
    }

    public void SetStartOutsideType(TimeGraphOutsideType type)
    {
        if (type_start == type)
            return;
        type_start = type;
    }

    public void SetEndOutsideType(TimeGraphOutsideType type)
    {
        if (type_end == type)
            return;
        type_end = type;
    }

    /// <summary>
    /// Sets start_x, which is read back through GetScale.
    /// </summary>
    public override void SetMinimum(double value)
    {
        if (start_x == value)
            return;
        start_x = value;
    }

    /// <summary>
    /// Sets end_x, which is read back through GetCenter and also serves as the repeat period
    /// length.
    /// </summary>
    public override void SetMaximum(double value)
    {
        if (end_x == value)
            return;
        end_x = value;
    }

    /// <summary>
    /// Sets preview_y_step, which GetRange returns.
    /// </summary>
    public override void SetStep(double value)
    {
        if (preview_y_step == value)
            return;
        preview_y_step = value;
    }

    /// <summary>
    /// Sets preview_y_range, which GetLength returns.
    /// </summary>
    public override void SetCenter(double value)
    {
        if (preview_y_range == value)
            return;
        preview_y_range = value;
    }

    /// <summary>
    /// Sets min_y, which GetStep returns.
    /// </summary>
    public override void SetRange(double value)
    {
        if (min_y == value)
            return;
        min_y = value;
    }

    /// <summary>
    /// Sets max_y, which GetOffset returns.
    /// </summary>
    public override void SetLength(double value)
    {
        if (max_y == value)
            return;
        max_y = value;
    }

    public override Point GetPoint(int index)
    {
        return points[index].Center;
    }

    /// <summary>
    /// The base's handle accessor maps to the key's left handle, and the anchor accessor maps to
    /// its right handle.
    /// </summary>
    public override Point GetHandle(int index)
    {
        return points[index].LeftHandle;
    }

    public override Point GetAnchor(int index)
    {
        return points[index].RightHandle;
    }

    /// <summary>
    /// Selection in the base API maps to the key's curve flag.
    /// </summary>
    public override bool IsSelected(int index)
    {
        return points[index].IsCurve;
    }

    public override void SetPoint(int index, Point point)
    {
        CurveHandles current = points[index];
        // An unchanged point returns early, so the cache is not rebuilt.
        if (point == current.Center)
            return;
        current.Center = point;
        points[index] = current;
        SetDefaultPointForFastBezier();
    }

    public override void SetHandle(int index, Point point)
    {
        CurveHandles current = points[index];
        if (point == current.LeftHandle)
            return;
        current.LeftHandle = point;
        // Left handle X is held between 0 and 1 + RightHandle.X, which keeps control point a at or
        // before b in X. For example, with RightHandle.X at -0.3, a requested 0.9 becomes 0.7.
        if (current.LeftHandle.X < 0)
        {
            current.LeftHandle = new Point(0, current.LeftHandle.Y);
        }
        if (1 + current.RightHandle.X < current.LeftHandle.X)
        {
            current.LeftHandle = new Point(1 + current.RightHandle.X, current.LeftHandle.Y);
        }
        points[index] = current;
        SetDefaultPointForFastBezier();
    }

    public override void SetAnchor(int index, Point point)
    {
        CurveHandles current = points[index];
        if (point == current.RightHandle)
            return;
        current.RightHandle = point;
        // Right handle X is held between -(1 - LeftHandle.X) and 0. For example, with LeftHandle.X
        // at 0.4, a requested -0.8 becomes -0.6.
        if (0 < current.RightHandle.X)
        {
            current.RightHandle = new Point(0, current.RightHandle.Y);
        }
        if (current.RightHandle.X < -(1 - current.LeftHandle.X))
        {
            current.RightHandle = new Point(-(1 - current.LeftHandle.X), current.RightHandle.Y);
        }
        points[index] = current;
        SetDefaultPointForFastBezier();
    }

    public override void SetSelected(int index, bool isCurve)
    {
        CurveHandles current = points[index];
        if (isCurve == current.IsCurve)
            return;
        current.IsCurve = isCurve;
        points[index] = current;
        SetDefaultPointForFastBezier();
    }

    public override double GetScale()
    {
        return start_x;
    }

    public override double GetCenter()
    {
        return end_x;
    }

    public override double GetRange()
    {
        return preview_y_step;
    }

    public override double GetLength()
    {
        return preview_y_range;
    }

    // The display range (an alpha of 0..1 shown as 0..100) under the names the graph editors read
    // it by: the unit its grid is divided in, and the scale of a shown value.
    public double GetDisplayUnit() => GetLength();
    public double Relto_YScale() => GetLength();

    public override TimeGraphCurve CreateSnapshot()
    {
        // Returns this same instance, not a copy, so changes made through the snapshot change this
        // curve.
        return this;
    }

    public int GetPointCount()
    {
        return points.Count;
    }

    public int IndexOfKey(CurveHandles key)
    {
        return points.IndexOf(key);
    }

    public TimeGraphOutsideType GetStartOutsideType()
    {
        return type_start;
    }

    public TimeGraphOutsideType GetEndOutsideType()
    {
        return type_end;
    }

    public TimeGraphChannel AsBase()
    {
        return this;
    }

    // The name the graph point commands use (GraphPointsEditAction).
    public void AssignFrom(TimeGraphCurve curve) => CopyPointsFrom(curve);

    /// <summary>
    /// Returns the key with the largest Y above 0, keeping the first key on ties. If no key is
    /// above 0, or the channel is named Rotation, it returns the first key. Reading points[0]
    /// throws on an empty curve.
    /// </summary>
    public CurveHandles GetPeakKey()
    {
        CurveHandles peak = points[0];
        if (Name == "Rotation")
            return points[0];

        double max = 0;
        for (int i = 0; i < GetPointCount(); i++)
        {
            CurveHandles current = points[i];
            if (max < current.Center.Y)
            {
                peak = current;
                max = current.Center.Y;
            }
        }
        return peak;
    }
}

/// <summary>
/// Which way a time graph's curve runs beside a point: toward larger values, toward smaller ones,
/// or neither (flat, or no neighbour).
/// </summary>
public enum CurveSide
{
    None,
    ToMore,
    ToLess
}
