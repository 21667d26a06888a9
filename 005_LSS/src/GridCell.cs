/// <summary>
/// Holds a row and column pair, where -1, -1 marks an empty cell. The parameterless constructor,
/// CreateEmpty and Reset all produce that state. The second constructor stores its arguments as
/// Row, then Column.
/// </summary>
public struct GridCell
{
    public int Row;
    public int Column;

    public GridCell()
    {
        Row = -1;
        Column = -1;
    }

    public GridCell(int start, int end)
    {
        Row = -1;
        Column = -1;

        Row = start;
        Column = end;
    }

    public static GridCell CreateEmpty()
    {
        return new GridCell(-1, -1);
    }

    public void Reset()
    {
        Row = -1;
        Column = -1;
    }

    public static bool operator ==(GridCell a, GridCell b)
    {
        return a.Row == b.Row && a.Column == b.Column;
    }

    public static bool operator !=(GridCell a, GridCell b)
    {
        return !(a == b);
    }
}
