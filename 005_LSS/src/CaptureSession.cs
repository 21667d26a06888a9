global using IScreenRegion = CaptureSession;
using System.Drawing;

/// <summary>
/// Uses System.Drawing rectangles, not Avalonia ones, for bounds and containment checks.
/// </summary>
public interface CaptureSession
{
    Rectangle GetBounds() => GetCaptureArea();

    bool Contains(Rectangle area) => StartCapture(area);

    bool IsVisible() => ReleaseBitmap();

    bool HasArea() => CaptureScreen();

    // The members above are the other copies' names of these, which IGScreenGrabber.2.cs calls
    // and ScreenCapture.2.cs implements (the parallel lines of IGScreenGrabber.cs, ScreenCapture.cs,
    // BitmapLayerRenderer.cs and ScreenGrabRenderNode.cs: GetBounds, Contains, IsVisible,
    // HasArea); IScreenRegion is this interface's other name.
    SkiaSharp.SKBitmap GetBitmap();

    Rectangle GetCaptureArea();

    bool StartCapture(Rectangle area);

    bool ReleaseBitmap();

    bool CaptureScreen();
}
