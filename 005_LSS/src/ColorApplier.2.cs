// ReSharper disable BuiltInTypeReferenceStyle

internal sealed class ColorApplier
{
    /// <summary>
    /// Sets every cell returned by strips.GetStrips() to the same color, one SetColor call each.
    /// </summary>
    public static void ApplyColor(LedStripSet strips, FenbeRa.Performance.ColorRGBW FadeColor)
    {
        foreach (ColorCell cell in strips.GetStrips())
        {
            cell.SetColor(FadeColor);
        }
    }
}
