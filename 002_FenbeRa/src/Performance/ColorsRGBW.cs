/*
 * Holds a few fixed ColorRGBW values as static fields. Each is fully opaque except Transparent,
 * whose channels and alpha are all zero.
 */
namespace FenbeRa.Performance
{
    public class ColorsRGBW
    {
        public ColorsRGBW()
        {

        }

        public static ColorRGBW Transparent = new ColorRGBW(0, 0, 0, 0, 0);
        public static ColorRGBW Black = new ColorRGBW(0, 0, 0, 0, 255);
        public static ColorRGBW Red = new ColorRGBW(255, 0, 0, 0, 255);
        public static ColorRGBW Green = new ColorRGBW(0, 255, 0, 0, 255);
        public static ColorRGBW Blue = new ColorRGBW(0, 0, 255, 0, 255);
        /// <summary>
        /// White also sets W to 255, so it lights the white channel as well as R, G and B.
        /// </summary>
        public static ColorRGBW White = new ColorRGBW(255, 255, 255, 255, 255);
    }
}
