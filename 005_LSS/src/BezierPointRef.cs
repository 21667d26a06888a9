/*
 * Names one point by a strip index and a point index, with -1 in both marking an unset reference;
 * equality compares both fields, and ordering sorts by strip first, then by point.
 */
using System;

public struct BezierPointRef
{
    public int StripIndex;
    public int PointIndex;

    /// <summary>
    /// new BezierPointRef() yields the unset (-1, -1) value, which compares equal to Invalid().
    /// </summary>
    public BezierPointRef()
    {
        StripIndex = -1;
        PointIndex = -1;
    }

    public BezierPointRef(int s, int p)
    {
        StripIndex = -1;
        PointIndex = -1;

        StripIndex = s;
        PointIndex = p;
    }

    public static BezierPointRef Invalid()
    {
        return new BezierPointRef(-1, -1);
    }

    public void Reset()
    {
        StripIndex = -1;
        PointIndex = -1;
    }

    /// <summary>
    /// Equals
    /// </summary>
    /// <param name="s1">This is First Symbol.</param>
    /// <param name="s2">This is Second Symbol.</param>
    /// <returns>Return Result</returns>
    public static bool operator ==(BezierPointRef s1, BezierPointRef s2)
    {
        if (s1.StripIndex == s2.StripIndex)
        {
            if (s1.PointIndex == s2.PointIndex)
                return true;
        }
        return false;
    }
    public static bool operator !=(BezierPointRef s1, BezierPointRef s2)
    {
        return !(s1 == s2);
    }

    public static bool operator <(BezierPointRef s1, BezierPointRef s2)
    {
        // Each index is shifted up by one so that -1 becomes 0. The strip then goes into the high
        // 32 bits and the point into the low ones. For example, (0, 5) packs to 2^32 + 6 and (1,
        // 0) to 2^33 + 1, so (0, 5) sorts first, and the unset (-1, -1) packs to 0, below every
        // valid reference.
        UInt64 u1 = ((UInt64)(s1.StripIndex + 1) << 32) + (UInt64)(s1.PointIndex + 1);
        UInt64 u2 = ((UInt64)(s2.StripIndex + 1) << 32) + (UInt64)(s2.PointIndex + 1);
        return u1 < u2;
    }
    public static bool operator >(BezierPointRef s1, BezierPointRef s2)
    {
        UInt64 u1 = ((UInt64)(s1.StripIndex + 1) << 32) + (UInt64)(s1.PointIndex + 1);
        UInt64 u2 = ((UInt64)(s2.StripIndex + 1) << 32) + (UInt64)(s2.PointIndex + 1);
        return u1 > u2;
    }
    public static bool operator <=(BezierPointRef s1, BezierPointRef s2)
    {
        if (s1 < s2)
            return true;
        return s1 == s2;
    }
    public static bool operator >=(BezierPointRef s1, BezierPointRef s2)
    {
        if (s1 > s2)
            return true;
        return s1 == s2;
    }
}
