/*
 * Draws a preview of one scene element, its VideoElement, into the control's bounds. The property
 * is registered as an Avalonia direct property, and its binding setter assigns the value under the
 * global write lock. Setting the property raises the change notification and schedules a redraw.
 * Each render fills the control black and then asks the element's image generator to paint itself
 * at its own preview time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using HarfBuzzSharp;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.Tools;
using FenbeRa.SystemUtils;
using SkiaSharp;
using Avalonia.Rendering.SceneGraph;

namespace LSS.GUI.VideoScenes;

public class VideoElementPreview : LSSCanvas
{
    public static readonly DirectProperty<VideoElementPreview, SceneElement?> VideoElementProperty =
        AvaloniaProperty.RegisterDirect<VideoElementPreview, SceneElement?>
        (nameof(VideoElement), o => o.VideoElement,
         (o, v) =>
         {
             // Values that come in through the property system are assigned under the same lock
             // that OnRender takes.
             using (LockManager.Instance.WriteLock())
                 o.VideoElement = v;
         });

    private SceneElement? videoElement;

    private SKColor color = new SKColor(135, 206, 235, 96);
    private SKColor selColor = new SKColor(243, 87, 255);

    public SceneElement? VideoElement 
    { 
        get => videoElement; 
        
        set 
        {
            // Assigning the same element again does nothing, so no notification and no redraw
            // happen.
            if (videoElement == value)
                return;

            SetAndRaise(VideoElementProperty, ref videoElement, value);

            InvalidateVisual();
        }
    }

    public VideoElementPreview() 
    {
    }

    public override void OnRender(SKCanvas canvas, Rect bounds)
    {
        // The lock is held for the whole render, so the element cannot change while it is being
        // painted.
        using var l = LockManager.Instance.WriteLock();

        if (videoElement == null)
            return;

        var width = bounds.Width;
        var height = bounds.Height;

        var paint = new SKPaint
        {
            IsAntialias = true,
            Color = SKColors.Black,
        };

        // The black fill starts at the local origin, while the generator below gets the bounds
        // rectangle including its Left and Top.
        canvas.DrawRect(new SKRect(0, 0, (float)width, (float)height), paint);

        videoElement!.IG.RenderPreview(canvas, videoElement!.IG.PreviewTime, 
                                       videoElement!.VCS,
                                       new SKRect((float)bounds.Left, (float)bounds.Top, (float)bounds.Right, (float)bounds.Bottom), 255);
    }

    private SKPoint Scale(SKPoint pt, float scaleX, float scaleY)
    {
        return new SKPoint(pt.X * scaleX,
                           pt.Y * scaleY);
    }

}
