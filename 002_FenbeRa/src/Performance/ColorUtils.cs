using SkiaSharp;
using FenbeRa.Mathematics;




namespace FenbeRa.Performance
{
    public static class ColorUtils
    {
        /// <summary>
        /// Uses the luminaace of the original color and the maximum intensity in each color channel of the recolor color
        /// to produce a recolored color based on the brightness of the original recolor.  Use
        /// with caution as the original color's luminance could be dimmer or brighter.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="recolor"></param>
        /// <returns></returns>
        public static ColorRGBW Recolor(ColorRGBW c, ColorRGBW recolor)
        {
            // Brightness is the largest of the four channels, W included, and A is kept from c.
            // Because c is a copy, the caller's value is unchanged. Example: c with a maximum
            // channel of 128 and recolor (255, 0, 0, 255) gives (128, 0, 0, 128).
            byte luminance = c.R;
            if(c.G > luminance)
            {
                luminance = c.G;
            }
            if(c.B > luminance)
            {
                luminance = c.B;
            }
            if(c.W > luminance)
            {
                luminance = c.W;
            }

            // This is integer math: the product is at most 65025, and the division truncates.
            c.R = (byte)(luminance * recolor.R / 255);
            c.G = (byte)(luminance * recolor.G / 255);
            c.B = (byte)(luminance * recolor.B / 255);
            c.W = (byte)(luminance * recolor.W / 255);
            return c;
        }

        /// <summary>
        /// Linearly interpolates between two ColorRGBW values.
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static ColorRGBW LinearInterpolation(ColorRGBW c1, ColorRGBW c2, float t)
        {
            // This is the same per-channel, truncating interpolation as
            // ColorRGBW.LinearInterpolation.
            return new ColorRGBW(
                (byte)MathUtils.LinearInterpolation(c1.R, c2.R, t),
                (byte)MathUtils.LinearInterpolation(c1.G, c2.G, t),
                (byte)MathUtils.LinearInterpolation(c1.B, c2.B, t),
                (byte)MathUtils.LinearInterpolation(c1.W, c2.W, t),
                (byte)MathUtils.LinearInterpolation(c1.A, c2.A, t));
        }

        public static void ApplyColorAlpha(ref Color color)
        {
            // The color is premultiplied by alpha and then made opaque, so the original alpha is
            // lost. Example: A 128 and R 200 give R 100.
            color.R = (byte)((color.A * color.R) / 255);
            color.G = (byte)((color.A * color.G) / 255);
            color.B = (byte)((color.A * color.B) / 255);
            color.A = 255;
        }

        public static void CombineColors(Color source, ref Color dest)
        {
            //calculate the output Alpha
            //compute the output color where Co = Ai * Ci + Ad * Cd * [1 - Ai] and note that the C values are pre-multiplied by the alpha value.

            float compositeR = (source.A * source.R / 255f) + (dest.R * dest.A * (255 - source.A) / (255f * 255));
            float compositeG = (source.A * source.G / 255f) + (dest.G * dest.A * (255 - source.A) / (255f * 255));
            float compositeB = (source.A * source.B / 255f) + (dest.B * dest.A * (255 - source.A) / (255f * 255));
            float compositeAlpha = dest.A + ((255 - dest.A) * source.A / 255f);

            // Two zero alphas land here, and the result is transparent black instead of a division
            // by zero.
            if (compositeAlpha < 0.0001f)
            {
                dest.R = (byte)(0);
                dest.G = (byte)(0);
                dest.B = (byte)(0);
                dest.A = (byte)(0);
                return;
            }

            // Dividing by the composite alpha turns the premultiplied sums back into straight
            // color. Example: source (255, 0, 0) at A 128 over opaque (0, 0, 255) gives (128, 0,
            // 127) with A 255.
            dest.R = (byte)(255 * compositeR / compositeAlpha);
            dest.G = (byte)(255 * compositeG / compositeAlpha);
            dest.B = (byte)(255 * compositeB / compositeAlpha);
            dest.A = (byte)compositeAlpha;
        }
    }
}
