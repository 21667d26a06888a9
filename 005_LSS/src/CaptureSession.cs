using System.Drawing;

/// <summary>
/// Uses System.Drawing rectangles, not Avalonia ones, for bounds and containment checks.
/// </summary>
public interface CaptureSession
{
    Rectangle GetBounds();

    bool Contains(Rectangle area);

    bool IsVisible();

    bool HasArea();
}
