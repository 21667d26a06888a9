using FenbeRa.Mathematics;
using SkiaSharp;



namespace FenbeRa.Performance
{
    /// <summary>
    /// A simple utility structure that contains values such as White, Black, Red, Green, Blue,
    /// Yellow, Purple and Transparent, all as static properties.
    /// </summary>
    public struct ColorRGBWs
    {
        /// <summary>
        /// Each getter builds a new value on every read. White lights all four channels, W
        /// included, while the colored entries leave W at 0.
        /// </summary>
        public static ColorRGBW White { get { return new ColorRGBW(255, 255, 255, 255, 255); } }
        public static ColorRGBW Black { get { return new ColorRGBW(0, 0, 0, 0, 255); } }
        public static ColorRGBW Red { get { return new ColorRGBW(255, 0, 0, 0, 255); } }
        public static ColorRGBW Green { get { return new ColorRGBW(0, 255, 0, 0, 255); } }
        public static ColorRGBW Blue { get { return new ColorRGBW(0, 0, 255, 0, 255); } }
        public static ColorRGBW Yellow { get { return new ColorRGBW(255, 255, 0, 0, 255); } }
        public static ColorRGBW Purple { get { return new ColorRGBW(255, 0, 255, 0, 255); } }
        public static ColorRGBW Transparent { get { return new ColorRGBW(255, 0, 0, 0, 0); } }
    }
}
