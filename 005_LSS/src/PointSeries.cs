/*
 * Ordered list of vertices with a closed flag and a BezierPointRef; a new series starts empty and
 * unclosed, with BezierPointRef.Invalid(). GetPoints hands out the live list and SetPoints stores
 * the given list as it is, so callers edit the series in place. Clone gives an independent copy,
 * and the trailing methods are other names that forward to the same members.
 */
global using PixelGroup2 = PointSeries;
using LSS.ExceptionHandler;
using System.Collections.Generic;

public sealed class PointSeries
{
    private bool _closed;

    private List<Vertex> _points = new List<Vertex>();

    private BezierPointRef _interpolation = BezierPointRef.Invalid();

    public int GetPointCount()
    {
        return _points.Count;
    }

    // Indexer declaration.  If index is out of range, the points list throws.
    public Vertex this[int index]
    {
        get
        {
            return _points[index];
        }
    }

    public BezierPointRef GetInterpolation()
    {
        return _interpolation;
    }

    public void SetInterpolation(BezierPointRef value)
    {
        _interpolation = value;
    }

    public bool IsClosed()
    {
        return _closed;
    }

    public void SetClosed(bool value)
    {
        _closed = value;
    }

    public List<Vertex> GetPoints()
    {
        return _points;
    }

    public void SetPoints(List<Vertex> value)
    {
        _points = value;
    }

    /// <summary>
    /// Each vertex is copied with Copy, while the interpolation reference is assigned as it is.
    /// </summary>
    public PointSeries Clone()
    {
        PointSeries v = new PointSeries();
        v.SetInterpolation(GetInterpolation());
        v._points = new List<Vertex>();
        foreach (var t in _points)
        {
            v._points.Add(t.Copy());
        }
        v._closed = _closed;
        return v;
    }

    /// <summary>
    /// Shows only the first point, rounded to two decimals. For example, (1.5, 2) gives "1st.:
    /// 1.50, 2.00", and an empty series gives "N/A".
    /// </summary>
    public override string ToString()
    {
        if (_points.Count == 0)
        {
            return "N/A";
        }
        return "1st.: " + _points[0].X.ToString("0.00") + ", " + _points[0].Y.ToString("0.00");
    }

    // Names the PixelGroup2 callers use (joined from src/PixelGroup2.cs).
    public bool IsLocked() => IsClosed();
    public BezierPointRef GetStripKey() => GetInterpolation();
    public List<Vertex> GetVertices() => GetPoints();
    public List<Vertex> Points() => GetPoints();
    public List<Vertex> Vertices() => GetPoints();
    public int GetVertexCount() => GetPointCount();
    public int PointCount() => GetPointCount();
}
