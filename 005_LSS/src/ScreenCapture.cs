/*
 * Holds a screen region and the SKBitmap its captures go into. Contains sets the region and
 * allocates a matching Bgra8888 premultiplied bitmap, IsEnabled captures into it, and IsVisible
 * drops it; Contains must come first.
 */
using System.Drawing;
using SkiaSharp;

public sealed class ScreenCapture : IScreenRegion
{
    private SKBitmap bitmap;
    private Rectangle bounds;

    public SKBitmap GetBitmap()
    {
        return bitmap;
    }

    public Rectangle GetBounds()
    {
        return bounds;
    }

    /// <summary>
    /// スクリーンイメージを保存する領域を設定します。
    /// </summary>
    /// <param name="rect">This is Screen rectangle region.</param>
    /// <returns>Result</returns>
    public bool Contains(Rectangle rect)
    {
        bounds = rect;
        // 
        // 初期化処理なのでイメージの作成をします
        //
        bitmap = new SKBitmap(rect.Width, rect.Height, SKColorType.Bgra8888, SKAlphaType.Premul);

        return false;
    }

    public bool IsVisible()
    {
        bitmap = null;
        return true;
    }

    /// <summary>
    /// SAVE SCREEN IMAGE
    /// </summary>
    /// <returns>Result</returns>
    public bool IsEnabled()
    {
        // The helper receives the bitmap by ref and can replace it; the result reports whether a
        // bitmap is left.
        LSS.Renderers.Tools.ScreenshotHelper.CaptureScreen(ref bitmap, bounds);
        return bitmap != null;
    }
}
