/*
 * Turns floats, doubles, flags, integers, text, colours, rectangles and points into long values.
 * Compound values are folded starting from 19, multiplying by 31 before each component is added,
 * so the order of the components changes the result.
 */
using FenbeRa.Performance;

public static class CrcHelper
{
    /// <summary>
    /// The value is scaled, then truncated toward zero, which keeps about four decimals: 0.5f gives
    /// 5000 and 0.00004f gives 0.
    /// </summary>
    public static long Hash(float value) => (long)(10000f * value);
    public static long Hash(double value) => (long)(100000d * value);
    /// <summary>
    /// False maps to 2, not 0.
    /// </summary>
    public static long Hash(bool value) => value ? 1 : 2;
    public static long Hash(int value) => value;

    public static long Hash(string value)
    {
        long retVal = 0;
        // Sums the character codes, so an empty string gives 0 and any reordering of the same
        // characters gives the same value.
        foreach (char ch in value)
            retVal += ch;
        return retVal;
    }
    public static long Hash(ColorRGBW value)
    {
        long hash = 19;

        hash = hash * 31 + value.A;
        hash = hash * 31 + value.R;
        hash = hash * 31 + value.G;
        hash = hash * 31 + value.B;

        return hash;
    }
    public static long Hash(Avalonia.Rect value)
    {
        long hash = 19;

        hash = hash * 31 + Hash(value.X);
        hash = hash * 31 + Hash(value.Y);
        hash = hash * 31 + Hash(value.Width);
        hash = hash * 31 + Hash(value.Height);

        return hash;
    }

    internal static long Hash(Avalonia.Point value)
    {
        long hash = 19;

        hash = hash * 31 + Hash(value.X);
        hash = hash * 31 + Hash(value.Y);

        return hash;
    }
}
