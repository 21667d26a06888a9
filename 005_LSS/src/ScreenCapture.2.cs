/*
 * Holds a capture rectangle and a bitmap for screen grabs. StartCapture stores the area and
 * allocates a BGRA premultiplied bitmap of that size. CaptureScreen then has ScreenshotHelper fill
 * it, and ReleaseBitmap drops the reference. StartCapture must run first so that the area and
 * bitmap are set.
 */
using System.Drawing;
using LSS.Renderers.Tools;

#region ScreenCapture

[ByteTag(1)]
public sealed class ScreenCapture : CaptureSession
{
    #region Variable

    private SkiaSharp.SKBitmap bitmap;

    private Rectangle captureArea;

    #endregion

    #region Method

    [System.Runtime.CompilerServices.SpecialName]
    public SkiaSharp.SKBitmap GetBitmap()
    {
        return bitmap;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public Rectangle GetCaptureArea()
    {
        return captureArea;
    }

    public bool StartCapture(Rectangle area)
    {
        captureArea = area;

        bitmap = new SkiaSharp.SKBitmap(area.Width,
                                        area.Height,
                                        SkiaSharp.SKColorType.Bgra8888,
                                        SkiaSharp.SKAlphaType.Premul);
        return false;
    }

    public bool ReleaseBitmap()
    {
        bitmap = null;

        return true;
    }

    public bool CaptureScreen()
    {
        // The bitmap is passed by ref, so the helper may replace it or set it to null, and the
        // result reports whether a bitmap remains.
        ScreenshotHelper.CaptureScreen(ref bitmap, captureArea);

        return bitmap != null;
    }
    #endregion
}
#endregion
