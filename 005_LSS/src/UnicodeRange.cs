/// <summary>
/// A range of UTF-16 code units, both bounds inclusive: one entry of FontFallback's script tables.
/// kmo is the first code unit of the range, kmq the last.
/// </summary>
public readonly struct UnicodeRange
{
    private readonly int first;

    private readonly int last;

    public UnicodeRange(int first, int last)
    {
        this.first = first;
        this.last = last;
    }

    public int kmo() => first;

    public int kmq() => last;
}
