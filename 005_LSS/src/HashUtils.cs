global using CrcHelper = HashUtils;
using Avalonia;
using Avalonia.Media;
using FenbeRa.Performance;

/// <summary>
/// Represents a hasher.
/// </summary>
public static class HashUtils
{

    /// <summary>
    /// Gets the value precisioned float.
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Value buffer</returns>
    public static long Hash(float value)
    {
        // Floats keep four decimals and the cast truncates toward zero, so 1.23456f gives 12345.
        const float multVal = 10000f;
        return ((long)(multVal * value));
    }

    /// <summary>
    /// Gets the value precisioned float.
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Value buffer</returns>
    public static long Hash(double value)
    {
        // Doubles keep five decimals, so 0.123456 gives 12345. NaN or out-of-range values give an
        // unspecified long in an unchecked context.
        const double multVal = 100000;
        return ((long)(multVal * value));
    }

    /// <summary>
    /// Gets the value precisioned bool.
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Value buffer</returns>
    public static long Hash(bool value)
    {
        // False maps to 2, not 0.
        return (value ? 1 : 2);
    }

    /// <summary>
    /// Gets the value 32-bit integer.
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Value buffer</returns>
    public static long Hash(int value)
    {
        return ((long)value);
    }

    /// <summary>
    /// Gets the value string.
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Value buffer</returns>
    public static long Hash(string value)
    {
        long result = 0;
        // The characters are summed, so the order does not matter: "ab" and "ba" hash alike. A
        // null string throws.
        foreach (char c in value)
        {
            result += c;
        }
        return result;
    }

    /// <summary>
    /// Gets the value color.
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Value buffer</returns>
    public static long Hash(ColorRGBW value)
    {
        // The channels are combined in the order A, R, G, B, and arithmetic wraps on overflow. An
        // all-zero color gives 19*31^4 = 17546899.
        long hash = 19;
        hash = hash * 31 + value.A;
        hash = hash * 31 + value.R;
        hash = hash * 31 + value.G;
        hash = hash * 31 + value.B;
        return hash;
    }

    /// <summary>
    /// Gets the value rectangle.
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Value buffer</returns>
    public static long Hash(Rect value)
    {
        long hash = 19;
        // Each coordinate goes through the double overload, so it counts to five decimals.
        hash = hash * 31 + Hash(value.X);
        hash = hash * 31 + Hash(value.Y);
        hash = hash * 31 + Hash(value.Width);
        hash = hash * 31 + Hash(value.Height);
        return hash;
    }

    /// <summary>
    /// Gets the value point.
    /// </summary>
    /// <param name="value">Source value</param>
    /// <returns>Value buffer</returns>
    internal static long Hash(Point value)
    {
        long hash = 19;
        hash = hash * 31 + Hash(value.X);
        hash = hash * 31 + Hash(value.Y);
        return hash;
    }

    // GetHash and GetCrc are the names the 2D colour effects and the MJPEG generator fold their
    // fields into the upload CRC by.
    internal static long GetHash(Point value) => Hash(value);

    public static long GetCrc(int value) => Hash(value);

    public static long GetCrc(string value) => Hash(value);
}
