/*
 * Holds an ordered list of vertices together with a strip key and a lock flag, with a deep-copying
 * Clone and a short text summary of the first point.
 */
using System.Collections.Generic;

public sealed class PixelGroup2
{
    private bool fLocked;
    private List<Vertex> fPoints = new List<Vertex>();
    private GridCell fStripKey = GridCell.Invalid();

    /// <summary>
    /// empty constructor
    /// </summary>
    public PixelGroup2()
    {
    }

    public int GetPointCount()
    {
        return this.fPoints.Count;
    }

    public Vertex this[int index]
    {
        get { return this.fPoints[index]; }
    }

    public GridCell GetStripKey()
    {
        return this.fStripKey;
    }

    public void SetStripKey( GridCell aStripKey )
    {
        this.fStripKey = aStripKey;
    }

    public bool IsLocked()
    {
        return this.fLocked;
    }

    public void SetLocked( bool aValue )
    {
        this.fLocked = aValue;
    }

    public List<Vertex> GetPoints()
    {
        // Returns the live list, and SetPoints stores the given list object itself, so changes
        // made through either reference are seen by this group.
        return this.fPoints;
    }

    public void SetPoints( List<Vertex> points )
    {
        this.fPoints = points;
    }

    public PixelGroup2 Clone()
    {
        PixelGroup2 result = new PixelGroup2();
        result.SetStripKey( this.GetStripKey() );
        result.fPoints = new List<Vertex>();
        foreach( Vertex point in this.fPoints )
        {
            // Each vertex is duplicated so the clone's points can change without touching this
            // group's points.
            result.fPoints.Add( point.Duplicate() );
        }
        result.fLocked = this.fLocked;
        return result;
    }

    public override string ToString()
    {
        // Empty groups show N/A; otherwise the first point is shown with two decimals, so 3.14159
        // and 2 give "1st.: 3.14, 2.00".
        if( this.fPoints.Count == 0 )
            return "N/A";
        return "1st.: " + this.fPoints[ 0 ].X.ToString( "0.00" ) + ", " + this.fPoints[ 0 ].Y.ToString( "0.00" );
    }
}
