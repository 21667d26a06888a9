global using PixelGroup = ColorSequence;
using FenbeRa.Performance;

/// <summary>
/// Представляє послідовність кольорів.
/// </summary>
public sealed class ColorSequence
{
    /// <summary>
    /// Kept by reference, not copied. GetColors and an unreversed GetOrderedColors return this same
    /// array.
    /// </summary>
    private ColorRGBW[] colors;

    private bool reversed;

    private BezierPointRef interpolation = BezierPointRef.Invalid();

    public ColorSequence(ColorRGBW[] colors, BezierPointRef interpolation)
    {
        this.colors = colors;
        this.interpolation = interpolation;
    }

    /// <summary>
    /// Повертає кольори.
    /// </summary>
    public ColorRGBW[] GetColors()
    {
        return colors;
    }

    /// <summary>
    /// Повертає, чи обернено порядок кольорів.
    /// </summary>
    public bool IsReversed()
    {
        return reversed;
    }

    public void SetReversed(bool value)
    {
        reversed = value;
    }

    public BezierPointRef GetInterpolation()
    {
        return interpolation;
    }

    public void SetInterpolation(BezierPointRef value)
    {
        interpolation = value;
    }

    // The name LedStripSet reads it by (its PaintSegments is ColorFrame's RecolorMatchingStrips, which
    // reads GetInterpolation), issue 6.
    public BezierPointRef GetGridCell() => GetInterpolation();

    /// <summary>
    /// Отримує реверсний масив кольорів, якщо такий був, або сам масив кольорів в протилежному разі.
    /// </summary>
    public ColorRGBW[] GetOrderedColors()
    {
        if (!reversed)
        {
            return colors;
        }
        // Reversal builds a new array and leaves colors unchanged. Example: {A, B, C} gives {C, B,
        // A}.
        ColorRGBW[] array = new ColorRGBW[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            array[i] = colors[colors.Length - 1 - i];
        }
        return array;
    }

    public void AddColorsTo(IncreasingArray<ColorRGBW> target)
    {
        if (!reversed)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                target.Add(colors[i]);
            }
            return;
        }
        // Appends in reverse order without allocating an intermediate array.
        for (int j = 0; j < colors.Length; j++)
        {
            target.Add(colors[colors.Length - 1 - j]);
        }
    }

    /// <summary>
    /// Клонує послідовність кольорів.
    /// </summary>
    public ColorSequence Duplicate()
    {
        // A new array, so changes to the duplicate's array do not reach this one. The
        // interpolation is passed on as it is.
        ColorRGBW[] array = new ColorRGBW[colors.Length];
        for (int i = 0; i < colors.Length; i++)
        {
            array[i] = colors[i];
        }
        return new ColorSequence(array, interpolation)
        {
            reversed = reversed
        };
    }
}
