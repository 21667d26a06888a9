/*
 * Lets subclasses draw with SkiaSharp inside an Avalonia control. At render time, LSSCanvas queues
 * a custom draw operation. When Avalonia runs that operation, it leases the Skia canvas and calls
 * the owner's OnRender with the control's size. The parameterless Render requests a redraw from
 * any thread. PreviewCanvas paints black and then stretches an SKImage over the same area.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Threading;
using NP.Ava.UniDock;
using SkiaSharp;

namespace LSS.GUI.Tools
{
    public class LSSCanvas : UserControl
    {
        public LSSCanvas()
        {
            // A brush with alpha 1 of 255 gives the control a painted background while showing
            // almost nothing of it.
            this.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
        }

        public void Render()
        {
            // InvalidateVisual has to run on the UI thread, so calls from other threads are posted
            // with InvokeAsync and not awaited.
            if (Dispatcher.UIThread.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    InvalidateVisual();
                });
            }
        }

        public virtual void OnRender(SKCanvas canvas, Rect bounds)
        {
        }

        public override void Render(DrawingContext glContext)
        {
            base.Render(glContext);

            // A new operation is created for every render, and its Equals always returns false, so
            // it is never treated as unchanged.
            glContext.Custom(new LSSCanvasDrawOp(this));
        }

        private class LSSCanvasDrawOp : ICustomDrawOperation
        {
            private readonly LSSCanvas owner;

            public LSSCanvasDrawOp(LSSCanvas UC)
            {
                this.owner = UC;
            }

            public Rect Bounds => new Rect(0, 0, Canvas.Bounds.Width, Canvas.Bounds.Height);

            public LSSCanvas Canvas => owner;

            public void Dispose() { /*NOP*/ }

            public void Render(ImmediateDrawingContext context)
            {
                var leaseFeature = context.TryGetFeature<Avalonia.Skia.ISkiaSharpApiLeaseFeature>();
                // Without a Skia backend, or without a canvas, nothing is drawn.
                if (leaseFeature == null)
                    return;
                // The Skia canvas is only used while the lease is held, and the lease is released
                // after OnRender returns.
                using (var lease = leaseFeature.Lease())
                {
                    var canvas = lease.SkCanvas;

                    if (canvas == null)
                        return;

                    Canvas.OnRender(canvas, Bounds);
                }
            }

            public bool HitTest(Point p) => false;

            public bool Equals(ICustomDrawOperation? other) => false;
        }
    }

    public class PreviewCanvas : LSSCanvas
    {
        private SKImage? preview;

        /// <summary>
        /// The property-system setter assigns Preview under the LockManager write lock, while
        /// direct CLR assignments to Preview skip that lock.
        /// </summary>
        public static readonly DirectProperty<PreviewCanvas, SKImage?> PreviewProperty =
            AvaloniaProperty.RegisterDirect<PreviewCanvas, SKImage?>(nameof(Preview), o => o.Preview,
                (o, v) =>
                {
                    using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                    {
                        o.Preview = v;
                    }
                });

        public SKImage? Preview
        {
            get => preview;
            set
            {
                // Comparison is by reference, so only a different image object triggers a notice
                // and a redraw.
                if (preview == value) return;
                SetAndRaise(PreviewProperty, ref preview, value);
                InvalidateVisual();
            }
        }

        public override void OnRender(SKCanvas canvas, Rect bounds)
        {
            var r = bounds;

            var paint = new SKPaint
            {
                IsAntialias = true,
                Color = SKColors.Black
            };

            // Black fills the whole area first, so with no preview only black shows.
            canvas.DrawRect(new SKRect(0, 0, (float)r.Width, (float)r.Height), paint);

            if (preview != null)
                canvas.DrawImage(preview, new SKRect(0, 0, (float)r.Width, (float)r.Height));
        }
    }
}
