/*
 * Renders a scene layer's preview image onto a Skia canvas, stretched over a black background. The
 * layer comes through a one-way Avalonia direct property whose setter takes the global write lock.
 * Assigning a different layer raises the change and invalidates the visual, so OnRender repaints
 * with it. OnRender builds the scene's preview the first time it finds none.
 */
using Avalonia;
using Avalonia.Data;
using System.Reflection.Metadata;
using SkiaSharp;
using LSS.GUI.Tools;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MultiScenes
{
    public class MultiSceneLayerPreview : LSSCanvas
    {
        public static readonly DirectProperty<MultiSceneLayerPreview, SceneLayer> LayerProperty =
            AvaloniaProperty.RegisterDirect<MultiSceneLayerPreview, SceneLayer>(
                "MultiSceneLayer",
                o => o.Layer,
                (o, v) => {
                    using var l = LockManager.Instance.WriteLock();

                    o.Layer = v;
                },
                null, BindingMode.OneWay);

        SceneLayer layer;
        SKColor color = new SKColor(135, 206, 235, 96);
        SKColor selColor = new SKColor(243, 87, 255);

        public SceneLayer Layer
        {
            get => layer;
            set
            {
                // Reassigning the same reference raises no notification and triggers no redraw.
                if (layer == value)
                    return;

                SetAndRaise(LayerProperty, ref layer, value);
                this.InvalidateVisual();
            }
        }

        // Canvas
        public override void OnRender(SKCanvas canvas, Rect bounds)
        {
            var w = bounds.Width;
            var h = bounds.Height;

            SKPaint paint = new SKPaint { IsAntialias = true, Color = SKColors.Black };
            // The black fill covers the whole bounds first, so a missing layer or scene shows
            // plain black.
            canvas.DrawRect(new SKRect(0, 0, (float)w, (float)h), paint);

            if (layer?.Scene == null)
                return;

            // Any later render reuses the stored preview image instead of rebuilding it.
            if(layer.Scene.PreviewImage == null)
                layer.Scene.UpdateScenePreview(true);

            // The image is stretched to the bounds without keeping its aspect ratio, so a 200x100
            // preview in a 100x100 control is squeezed horizontally.
            canvas.DrawBitmap(layer.Scene.PreviewImage,
                new SKRect(0, 0, (float)w, (float)h));
        }

        private SKPoint Scale(SKPoint pt, float scaleX, float scaleY)
        {
            // For example, (10, 20) scaled by 2 and 0.5 gives (20, 10).
            return new SKPoint(pt.X * scaleX, pt.Y * scaleY);
        }
    }
}
