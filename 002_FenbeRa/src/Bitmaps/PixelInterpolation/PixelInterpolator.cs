/*
 * Interpolates a byte value across one pixel from its neighbors.
 */
using SkiaSharp;
using FenbeRa.Mathematics;

namespace FenbeRa.Bitmaps.PixelInterpolation;

public class PixelInterpolator
{
    public static byte Get1DValue(float posInMiddle, byte pixelLeft, byte pixelMiddle, byte pixelRight)
    {
        if (posInMiddle < 0.5f)
        {
            posInMiddle *= 2f;
            // The first half runs from the truncated average of left and middle to the middle
            // value; for example, a position of 0.25 becomes 0.5.
            return (byte)MathUtils.LinearInterpolation((float)(((int)pixelLeft + (int)pixelMiddle) / 2), (float)pixelMiddle, posInMiddle);
        }
        posInMiddle = (posInMiddle - 0.5f) * 2f;
        return (byte)MathUtils.LinearInterpolation((float)pixelMiddle, (float)(((int)pixelMiddle + (int)pixelRight) / 2), posInMiddle);
    }
 }
