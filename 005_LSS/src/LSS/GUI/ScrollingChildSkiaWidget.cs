/*
 * Draws a pannable, zoomable view with SkiaSharp inside an Avalonia control. Render() asks for a
 * repaint from any thread. Avalonia then calls Render(DrawingContext), which queues a custom draw
 * operation. That operation leases the Skia canvas and calls back into the private
 * Render(SKCanvas). There the widget paints a black background and derives the transform fields
 * from its size, scaleXY, translateX/Y and GetBaseScale(). It then outlines the 0..1 square, lets
 * subclasses draw through OnRender, and paints the scrollbars and centre marker on top.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Linq;
using NP.Utilities;
using Avalonia.Threading; 

namespace LSS.GUI
{
    public class ScrollingChildSkiaWidget : ScrollingChildWidgetBase
    {
        public override void Render()
        {
            base.Render();
            // InvalidateVisual must run on the UI thread, so calls from other threads are posted
            // to the dispatcher instead of run inline.
            if (Dispatcher.UIThread.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                Dispatcher.UIThread.InvokeAsync(() => InvalidateVisual());
            }
        }

        /// <summary>
        /// Subclass hook, called after the transform for this frame is set and before the
        /// scrollbars, so anything drawn here lies under them.
        /// </summary>
        public virtual void OnRender(SKCanvas canvas)
        {
        }

        public override void Render(DrawingContext glContext)
        {
            base.Render(glContext);
            glContext.Custom(new UCDrawOp(this));
            
        }

        void Render(SKCanvas canvas)
        {
            using (SKPaint backgroundPaint = new SKPaint() { Style = SKPaintStyle.Fill, Color = SKColors.Black })
            {
                canvas.DrawRect(new SKRect(0, 0, (float)Bounds.Width, (float)Bounds.Height), backgroundPaint);
            }

            double w = Bounds.Width, h = Bounds.Height, size = Math.Min(w,h);
            // Width and height cancel, so both scales equal scaleXY*GetBaseScale()*min(w,h). For
            // example, 400x200 with both factors 1 gives 200 for each axis.
            transformScaleX = Bounds.Width * scaleXY * GetBaseScale() * size / w;
            transformScaleY = Bounds.Height * scaleXY * GetBaseScale() * size / h;

            // For that 400x200 example with translateX 0, this is 1/(200/400) - (1+2)/2 = 0.5,
            // while the Y offset comes to 0.
            transformTranslateX = (translateX/size + 1/scaleXY)/(GetBaseScale()*size/w) - (1 + 1/(scaleXY*GetBaseScale()*size/w))/2;
            transformTranslateY = (translateY/size + 1/scaleXY)/(GetBaseScale()*size/h) - (1 + 1/(scaleXY*GetBaseScale()*size/h))/2;

            using (SKPaint outlinePaint = new SKPaint() { Style = SKPaintStyle.Stroke, Color = new SKColor(100, 100, 100) })
            {
                // Drawn only after the transform fields above are set for this frame, so
                // ProjX/ProjY map the current 0..1 range.
                canvas.DrawRect(new SKRect((float)ProjX(0), (float)ProjY(0), (float)ProjX(1), (float)ProjY(1)), outlinePaint);
            }
            OnRender(canvas);

            DrawVertScrollbar(canvas);
            DrawHorizScrollbar(canvas);
            DrawCenter(canvas);
        }

        // The bars as GetVertBarRect/GetHorizBarRect place them, inset by the margin, filled in
        // the highlight colour while the pointer is over them.
        void DrawVertScrollbar(SKCanvas canvas) => DrawScrollbar(canvas, GetVertBarRect(), highlightedVertBar);

        void DrawHorizScrollbar(SKCanvas canvas) => DrawScrollbar(canvas, GetHorizBarRect(), highlightedHorizBar);

        void DrawScrollbar(SKCanvas canvas, Rect bar, bool highlighted)
        {
            using (SKPaint paint = new SKPaint() { Style = SKPaintStyle.Fill, Color = highlighted ? SCROLLBAR_HIGHLIGHT_COLOR : SCROLLBAR_COLOR })
            {
                double m = SCROLLBAR_MARGIN;
                var rect = new SKRect((float)(bar.X + m), (float)(bar.Y + m), (float)(bar.Right - m), (float)(bar.Bottom - m));
                // Half the shorter side rounds the ends fully. A 10x100 bar gets radius 5, giving
                // a pill shape.
                float radius = Math.Min(rect.Width, rect.Height) / 2;
                canvas.DrawRoundRect(rect, radius, radius, paint);
            }
        }

        void DrawCenter(SKCanvas canvas)
        {
            // Filled while the centre is highlighted, otherwise drawn as an outline only.
            using (SKPaint paint = new SKPaint() { 
                Style = highlightedCenter ? SKPaintStyle.Fill : SKPaintStyle.Stroke, //circle
                Color = highlightedVertBar ? SCROLLBAR_HIGHLIGHT_COLOR : SCROLLBAR_COLOR
            })
            {
                double m = SCROLLBAR_MARGIN;
                var circle = GetVertBarRect();
                circle = new Rect(circle.X + m, circle.Y + m, circle.Width - m * 2, circle.Height - m * 2);
                var circle2 = GetHorizBarRect();
                circle2 = new Rect(circle2.X + m, circle2.Y + m, circle2.Width - m * 2, circle2.Height - m * 2);

                // The circle sits at the horizontal centre of the vertical bar and the vertical
                // centre of the horizontal bar, with half the inset horizontal bar's height as its
                // radius.
                canvas.DrawCircle((float)(circle.X + circle.Width / 2), (float)(circle2.Y + circle2.Height / 2), (float)(circle2.Height / 2), paint);
            }
        }

        class UCDrawOp : ICustomDrawOperation
        {
            readonly ScrollingChildSkiaWidget mpd;

            public UCDrawOp(ScrollingChildSkiaWidget UC)
            {
                mpd = UC;
            }

            /// <summary>
            /// Covers the widget's full size, anchored at the origin.
            /// </summary>
            public Rect Bounds => new Rect(0, 0, Widget.Bounds.Width, Widget.Bounds.Height);
            public ScrollingChildSkiaWidget Widget => mpd;

            public void Dispose()
            {
            }

            public void Render(ImmediateDrawingContext context)
            {
                var leaseFeature = context.TryGetFeature<ISkiaSharpApiLeaseFeature>();
                // Without a SkiaSharp lease feature nothing can be drawn, so the frame is skipped.
                if (leaseFeature == null)
                    return; // no Skia backend found
                
                using (var lease = leaseFeature.Lease())
                {
                    var canvas = lease.SkCanvas;
                    if (canvas == null)
                        return;

                    using (SKPaint backgroundPaint = new SKPaint() { Style = SKPaintStyle.Fill, Color = SKColors.Black })
                    {
                        canvas.DrawRect(new SKRect(0, 0, (float)Bounds.Width, (float)Bounds.Height), backgroundPaint);
                    }
                    // The widget paints through the leased canvas while the lease is held, and the
                    // lease is released when the using block ends.
                    Widget.Render(canvas);
                }
            }

            public bool HitTest(Point p) => false;

            public bool Equals(ICustomDrawOperation other)
            {
                // Returning false means Avalonia never treats two operations as equal.
                return false;
            }
        }
    }
}
