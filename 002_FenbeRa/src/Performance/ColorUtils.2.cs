/*
 * Channel arithmetic on colours: recolouring an RGBW colour while keeping its brightest channel
 * level, per-channel interpolation between RGBW colours, and premultiplying or alpha-compositing
 * Color values. The ColorRGBW helpers return new values, while the Color helpers change their ref
 * argument in place.
 */
using FenbeRa.Mathematics;

namespace FenbeRa.Performance;

public static class ColorUtils
{

    /// <summary>
    /// Поменять цвет c в соответствии с цветом recolor, сохраняя яркость оригинального цвета
    /// </summary>
    /// <param name="c">Цвет для модификации</param>
    /// <param name="recolor">Желаемый цвет</param>
    public static ColorRGBW Recolor(ColorRGBW c, ColorRGBW recolor)
    {
        // Brightness is taken as the largest of R, G, B and W; alpha is not considered and is
        // returned unchanged.
        byte maxValue = c.R;
        if (c.G > maxValue) maxValue = c.G;
        if (c.B > maxValue) maxValue = c.B;
        if (c.W > maxValue) maxValue = c.W;

        // Each channel becomes maxValue scaled by the target channel / 255, e.g. c = (100,40,0,0)
        // and recolor = (0,255,128,0) give (0,100,50,0), because 100*128/255 ≈ 50.2 truncates to
        // 50.
        c.R = (byte)(((float)maxValue) * recolor.R / 255f);
        c.G = (byte)(((float)maxValue) * recolor.G / 255f);
        c.B = (byte)(((float)maxValue) * recolor.B / 255f);
        c.W = (byte)(((float)maxValue) * recolor.W / 255f);
        return c;
    }

    /// <summary>
    /// Линейная интерполяция цветов
    /// </summary>
    /// <param name="c1">Начальный цвет</param>
    /// <param name="c2">Конечный цвет</param>
    /// <param name="t">Значение [0..1], описывающее результат</param>
    /// <returns>Новый цвет</returns>
    public static ColorRGBW LinearInterpolation(ColorRGBW c1, ColorRGBW c2, float t)
    {
        // Each of the five channels, alpha included, is interpolated separately, and the byte cast
        // truncates any fraction.
        return new ColorRGBW((byte)MathUtils.LinearInterpolation(c1.R, c2.R, t),
            (byte)MathUtils.LinearInterpolation(c1.G, c2.G, t),
            (byte)MathUtils.LinearInterpolation(c1.B, c2.B, t),
            (byte)MathUtils.LinearInterpolation(c1.W, c2.W, t),
            (byte)MathUtils.LinearInterpolation(c1.A, c2.A, t)
        );
    }

    public static void ApplyColorAlpha(ref Color color)
    {
        // Premultiplies each channel by alpha in integer arithmetic, e.g. A = 128 and R = 200 give
        // 25600/255 = 100; alpha is then set opaque.
        color.R = (byte)((ushort)color.A * color.R / 255);
        color.G = (byte)((ushort)color.A * color.G / 255);
        color.B = (byte)((ushort)color.A * color.B / 255);
        color.A = 255;
    }

    public static void CombineColors(Color source, ref Color dest)
    {

        // Source-over compositing: source adds channel*alpha/255, and dest adds channel*alpha*(255
        // - source.A); 65025 = 255*255 normalises both alpha factors.
        float r = (float)source.A * source.R / 255 + (float)dest.R * dest.A * (255 - source.A) / 65025;
        float g = (float)source.A * source.G / 255 + (float)dest.G * dest.A * (255 - source.A) / 65025;
        float b = (float)source.A * source.B / 255 + (float)dest.B * dest.A * (255 - source.A) / 65025;
        float a = dest.A + (float)(255 - dest.A) * source.A / 255;

        // When both alphas are zero, the combined alpha is zero and cannot be divided by, so the
        // result is cleared to all zeros.
        if (a < 0.0001)
        {
            dest.R = 0;
            dest.G = 0;
            dest.B = 0;
            dest.A = 0;
        }
        else
        {
            // Dividing by the combined alpha turns the result back into straight colour, e.g.
            // source (255,0,0,A=128) over opaque black gives r = 128 and a = 255, so R = 128.
            dest.R = (byte)(255 * r / a);
            dest.G = (byte)(255 * g / a);
            dest.B = (byte)(255 * b / a);
            dest.A = (byte)a;
        }
    }
}
