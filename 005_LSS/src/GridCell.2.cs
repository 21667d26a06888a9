/// <summary>
/// Row and column of -1 mark an invalid cell, as made by the default constructor, Invalid and
/// Reset.
/// </summary>
public struct GridCell {
    public int Row;
    public int Column;

    public GridCell() {
        Row = -1;
        Column = -1;
    }

    public GridCell(int x, int y) {
        Row = x;
        Column = y;
    }

    public static GridCell Invalid() {
        return new GridCell(-1, -1);
    }

    // The name the callers of src/GridCell.cs use (that copy is left out).
    public static GridCell CreateEmpty() => Invalid();

    // The output and strip address the other name set calls StripAddress (EthernetMapping,
    // EthernetUC, InsertStripCommand, ColorMappingChangeAction, ElementKey ...): Row is the output,
    // Column the strip on it, under each caller's names.
    public static GridCell None() => Invalid();
    public static GridCell Empty() => Invalid();
    public int OutputIndex { get => Row; set => Row = value; }
    public int StripIndex { get => Column; set => Column = value; }
    public int outputIndex { get => Row; set => Row = value; }
    public int stripIndex { get => Column; set => Column = value; }
    public int DevInd => Row;
    public int StripInd => Column;
    public int Port => Row;
    public int Strip => Column;

    public void Reset() {
        Row = -1;
        Column = -1;
    }

    public static bool operator ==(GridCell a, GridCell b) {
        if (a.Row == b.Row) {
            if (a.Column == b.Column) {
                return true;
            }

            return false;
        }

        return false;
    }

    public static bool operator !=(GridCell a, GridCell b) {
        if (a.Row == b.Row) {
            if (a.Column == b.Column) {
                return false;
            }

            return true;
        }

        return true;
    }

    public static bool operator <(GridCell a, GridCell b) {
        // Ordering key: row first, then column, each shifted by 1 so -1 maps to 0. E.g. (0,5)
        // gives 1<<32 + 6, which is above (-1,9) at 10.
        ulong value = ((ulong)(a.Row + 1) << 32) + (ulong)(a.Column + 1);
        ulong value2 = ((ulong)(b.Row + 1) << 32) + (ulong)(b.Column + 1);
        return value < value2;
    }

    public static bool operator >(GridCell a, GridCell b) {
        ulong value = ((ulong)(a.Row + 1) << 32) + (ulong)(a.Column + 1);
        ulong value2 = ((ulong)(b.Row + 1) << 32) + (ulong)(b.Column + 1);
        return value > value2;
    }

    public static bool operator <=(GridCell a, GridCell b) {
        if (a < b) {
            return true;
        }

        if (a == b) {
            return true;
        }

        return false;
    }

    public static bool operator >=(GridCell a, GridCell b) {
        if (a > b) {
            return true;
        }

        if (a == b) {
            return true;
        }

        return false;
    }
}
