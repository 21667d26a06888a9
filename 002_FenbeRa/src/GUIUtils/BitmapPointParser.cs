/*
 * Reads and optionally writes single pixels of a SkiaSharp bitmap through a raw pointer to its
 * pixel memory. Init must be called before GetColor or SetColor, and Close drops the pointer.
 * Coordinates outside the bitmap return Transparent or false without touching memory.
 */
using SkiaSharp;
using FenbeRa.Mathematics;

namespace FenbeRa.GUIUtils;

public class BitmapPointParser
{
    private bool writeEnabled;

    private SKBitmap? btmp;

    // Fast pointer to pixel data (4 bytes per pixel: BGRA)
    private unsafe byte* btmpData;

    /// <summary>
    /// The pointer stays valid only while the caller keeps the bitmap alive and its pixels in
    /// place. Writes are allowed only when enableWrite is true.
    /// </summary>
    public unsafe void Init(SKBitmap btmp, bool enableWrite = false)
    {
        this.writeEnabled = enableWrite;

        this.btmp = btmp;
        btmpData = (byte*)btmp.GetPixels().ToPointer();
    }

    public SKColor GetColor(int x, int y)
    {
        var btmp = this.btmp;

        if (MathUtils.IsInRange(x, 0, btmp.Width - 1) == false ||
            MathUtils.IsInRange(y, 0, btmp.Height - 1) == false)
        {
            return SKColors.Transparent;
        }
        
        unsafe
        {
            // Avalonia/SkiaSharp typical format is BGRA8888 (4 bytes per pixel)
            var pixel = btmpData + ((btmp.Width * y) + x) * 4;
            return new SKColor(pixel[3], pixel[2], pixel[1], pixel[0]);
        }
    }

    /// <summary>
    /// Returns false for out-of-range coordinates or when Init disabled writing.
    /// </summary>
    public bool SetColor(int x, int y, SKColor c)
    {
        var btmp = this.btmp;

        if (MathUtils.IsInRange(x, 0, btmp.Width - 1) == false ||
            MathUtils.IsInRange(y, 0, btmp.Height - 1) == false)
        {
            return false;
        }

        if (writeEnabled == false)
            return false;
        
        unsafe
        {
            // Avalonia/SkiaSharp typical format is BGRA8888 (4 bytes per pixel)
            var pixel = btmpData + ((btmp.Width * y) + x) * 4;
            pixel[0] = c.Blue;
            pixel[1] = c.Green;
            pixel[2] = c.Red;
            pixel[3] = c.Alpha;
        }

        return true;
    }

    public void Close()
    {
        unsafe
        {
            btmpData = null;
        }

        btmp = null;
    }
}
