/*
 * Named RGBW colours exposed as static read-only properties, with channels passed in the order R,
 * G, B, W, A. Each getter builds a new ColorRGBW on every access.
 */
namespace FenbeRa.Performance;

public struct ColorRGBWs
{
    /// <summary>
    /// White sets the W channel to 255 as well as R, G and B.
    /// </summary>
    public static ColorRGBW White { get { return new ColorRGBW(255, 255, 255, 255, 255); } }
    public static ColorRGBW Black { get { return new ColorRGBW(0, 0, 0, 0, 255); } }
    public static ColorRGBW Red { get { return new ColorRGBW(255, 0, 0, 0, 255); } }
    public static ColorRGBW Green { get { return new ColorRGBW(0, 255, 0, 0, 255); } }
    public static ColorRGBW Blue { get { return new ColorRGBW(0, 0, 255, 0, 255); } }
    public static ColorRGBW Yellow { get { return new ColorRGBW(255, 255, 0, 0, 255); } }
    public static ColorRGBW Purple { get { return new ColorRGBW(255, 0, 255, 0, 255); } }
    /// <summary>
    /// Alpha is 0 but the first channel stays 255, unlike ColorsRGBW.Transparent, which is all
    /// zeros.
    /// </summary>
    public static ColorRGBW Transparent { get { return new ColorRGBW(255, 0, 0, 0, 0); } }
}
