/*
 * Passes one color to MaxWithColor on each ColorFrame that head.hor() yields.
 */
using FenbeRa.Performance;

internal sealed class ColorApplier
{
    public static void ApplyColors(RenderContext head, ColorRGBW color)
    {
        foreach(ColorFrame board in head.hor())
        {
            board.MaxWithColor(color);
        }
    }
}
