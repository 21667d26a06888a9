/*
 * Builds a square Gaussian weight mask over the range -2 to 2 on both axes, with weights scaled to
 * sum to one. It can also render the mask as a grayscale preview scaled to its largest weight.
 * Init must run before the mask has any size; until then PixelSize is zero and Preview returns
 * null.
 */
using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace FenbeRa.Bitmaps.PixelInterpolation;

public class GaussMask
{
    public const float MinGradient = 0.0001f;
    
    public const float MaxGradient = 50f;
    
    private float _gradient = 1f;
    
    private float[,] _pixelRatio = new float[0, 0];

    /// <summary>
    /// Maps a fraction from 0 to 1 onto 0.0001 to 50; for example, 0.5 gives 25.00005.
    /// </summary>
    public static float ToLogical(float percGradient)
    {
        return MinGradient + percGradient * 49.9999f;
    }
    
    public static float CalculateGaussY(float x, float gradient)
    {
        return (float)Math.Exp((-(x * x) / gradient));
    }
    
    public int PixelSize => _pixelRatio.GetLength(0);
    
    public float[,] PixelRatio => _pixelRatio;
    
    public float Gradient => _gradient;
    
    public SKBitmap? Preview
    {
        get
        {
            int pixelSize = PixelSize;
            byte[] pixels = new byte[pixelSize * pixelSize * 4];
            float maxValue = 0f;
            for (int i = 0; i < PixelSize; i++)
            {
                for (int j = 0; j < PixelSize; j++)
                {
                    if (_pixelRatio[j, i] > maxValue)
                    {
                        maxValue = _pixelRatio[j, i];
                    }
                }
            }
            // An all-zero or empty mask gives nothing to divide by, so no bitmap is made.
            if (maxValue == 0f)
            {
                return null;
            }
            for (int k = 0; k < PixelSize; k++)
            {
                for (int l = 0; l < PixelSize; l++)
                {
                    int offset = (pixelSize * k + l) * 4;
                    // The largest weight becomes 255, and the same byte goes to all four channels.
                    byte value = (byte)(_pixelRatio[l, k] / maxValue * 255f);
                    pixels[offset] = value;
                    pixels[offset + 1] = value;
                    pixels[offset + 2] = value;
                    pixels[offset + 3] = value;
                }
            }
            SKBitmap bitmap = new SKBitmap(PixelSize, PixelSize, SKColorType.Bgra8888, SKAlphaType.Opaque);
            Marshal.Copy(pixels, 0, bitmap.GetPixels(), pixels.Length);
            return bitmap;
        }
    }
    
    public void Init(int pixelSize, float gradient = 1f)
    {
        // Sizes below one leave the previous mask and gradient untouched.
        if (pixelSize < 1)
        {
            return;
        }
        // The stored Gradient is the raw fraction; only the sampled weights use the mapped value.
        _gradient = gradient;
        float logicalGradient = ToLogical(gradient);
        _pixelRatio = new float[pixelSize, pixelSize];
        if (pixelSize == 1)
        {
            _pixelRatio[0, 0] = 1f;
            return;
        }
        float sum = 0f;
        for (int y = 0; y < pixelSize; y++)
        {
            float relY = (float)y / (float)(pixelSize - 1);
            // With pixelSize 5, the rows sit at -2, -1, 0, 1 and 2.
            float posY = -2f + relY * 4f;
            for (int x = 0; x < pixelSize; x++)
            {
                float relX = (float)x / (float)(pixelSize - 1);
                float posX = -2f + relX * 4f;
                _pixelRatio[x, y] = (float)Math.Exp((-(posX * posX + posY * posY) / logicalGradient));
                sum += _pixelRatio[x, y];
            }
        }
        for (int i = 0; i < pixelSize; i++)
        {
            for (int j = 0; j < pixelSize; j++)
            {
                // Dividing each weight by the sum makes all weights add up to one.
                _pixelRatio[j, i] /= sum;
            }
        }
    }
}
