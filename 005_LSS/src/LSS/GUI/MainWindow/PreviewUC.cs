/*
 * Skia-drawn preview control that registers a presenter with the render loop when it is built,
 * receives frames through SetFrame and paints them in OnRender. Each paint layers an optional
 * background image, the current frame drawn by the application's preview renderer, a watermark
 * when no device is connected and the level is not Full, and an optional presenter timing graph.
 * SetFrame also syncs the background image and its intensity from the workspace view settings. The
 * frame and the watermark decision are handled under the shared read lock.
 */
using Avalonia;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;

namespace LSS.GUI.MainWindow
{
    public class PreviewUC : ScrollingChildSkiaWidget
    {
        public MainWindow MainWindow => (MainWindow)this.ParentWindow;

        // As the video preview does, the preview registers its presenter, which the render loop feeds each frame.
        public PreviewUC() => ApplicationHost.GetInstance().RenderingMachine.Context.GetViewWindows().Add(new PreviewPresenter(this));

        SKBitmap? watermarkBitmap = null;

        RenderContext? frame;

        public override bool IsHelpVisible => true;

        public override void OnHelp()
        {
            string url = "docs/mainwindow/preview/index.html";
            GUIUtils.OpenUrl(url,ParentWindow);
        }


        /// <summary>
        /// Alpha used for the background image, 0 to 255, derived in SetFrame from an intensity of
        /// 0 to 100.
        /// </summary>
        byte backgrounAlpha = 0;
        SKBitmap? backgroundBitmap = null;
        string? backgroundPath = null;
        const int debugGraphHeight = 120;

        public void SetFrame(RenderContext frame)
        {
            this.frame = frame;
            ViewPreviewSettings weViews = ApplicationHost.GetInstance().Context.WEViews;

            // Only a change of background path makes a new copy of the image.
            if (weViews.BackgroundPath != this.backgroundPath)
            {
                this.backgroundPath = weViews.BackgroundPath;
                if(weViews.PreviewImage != null)
                {
                    // The pixels are copied into a bitmap the control owns, so later changes to
                    // the settings' image do not reach it.
                    var image = new SKBitmap(weViews.PreviewImage.Info);    
                    weViews.PreviewImage.CopyTo(image);
                    this.backgroundBitmap = image;
                } else
                {
                    this.backgroundBitmap = null;
                }
            }
            // For example, an intensity of 50 gives 50 * 255 / 100 = 127.5, which the cast
            // truncates to 127.
            this.backgrounAlpha = (byte)(weViews.BackgroundIntensityInt * 255.0f / 100.0f);
        }

        public override void OnRender(SKCanvas canvas)
        {
            if (this.backgroundBitmap != null)
            {
                using (SKPaint paint = new SKPaint())
                {
                    paint.IsAntialias = false;
                    paint.FilterQuality = SKFilterQuality.Medium;
                    paint.Color = SKColors.White.WithAlpha(this.backgrounAlpha);
                    float width = backgroundBitmap.Width;
                    float height = backgroundBitmap.Height;
                    // The image is centered in the unit square with its aspect kept: a 600x1000
                    // image has an inset of (1000 - 600) / (2 * 1000) = 0.2, so it spans x 0.2 to
                    // 0.8 and y 0 to 1 before Proj maps it to the screen.
                    if (width<height)
                    {
                        var from = Proj(new SKPoint((height - width)/(2.0f*height),0f));
                        var to = Proj(new SKPoint(1.0f-(height - width) / (2.0f * height), 1.0f));
                        canvas.DrawBitmap(backgroundBitmap, SKRect.Create(from.X, from.Y, to.X - from.X, to.Y - from.Y), paint);
                    } else
                    {
                        // For a wide image the inset is vertical; 1000x500 gives (1000 - 500) /
                        // 2000 = 0.25, spanning y 0.25 to 0.75.
                        var from = Proj(new SKPoint(0f, (width - height) / (2.0f * width)));
                        var to = Proj(new SKPoint(1.0f, 1.0f - (width - height) / (2.0f * width)));
                        canvas.DrawBitmap(backgroundBitmap, SKRect.Create(from.X, from.Y, to.X - from.X, to.Y - from.Y), paint);
                    }
                }
            }
            bool drawDemoWatterMark = false;
            if (this.frame != null)
            {
                using (LockManager.Instance.ReadLock())
                {
                    // The watermark is decided only when a frame exists, so nothing is overlaid
                    // before the first frame arrives.
                    drawDemoWatterMark = !AppContext.IsAnyDeviceConnected && AppState.GetCurrentLevel() != AppState.LogLevel.Full;
                    AppContext.PreviewRenderer.Render(this.frame, canvas, new Rect(-1, -1, 2, 2), this);
                }
            }
            if(drawDemoWatterMark)
            {
                DrawDemoWatermark(canvas);
            }

            if (AppContext.DebugPresenterTiming)
            {
                var tl = ApplicationHost.GetInstance().PresenterTimingLogger;
                if(tl != null)
                {
                    // The timing graph receives the control's current size, truncated to whole
                    // pixels.
                    int x = (int)this.Bounds.Width;
                    int y = (int)this.Bounds.Height;
                    tl.Draw(canvas,x,y);
                }
            }
        }
        void DrawDemoWatermark(SKCanvas canvas)
        {
            // The 1000x1000 watermark is created on first use and reused on later paints.
            if (watermarkBitmap == null)
            {
                watermarkBitmap = GUIUtils.CreateWatermarkImage(1000, 1000);
            }
            using (SKPaint paint = new SKPaint())
            {
                paint.IsAntialias = true;
                paint.FilterQuality = SKFilterQuality.Medium;
                // An alpha of 0xB4, which is 180 of 255, draws the watermark at about 70% opacity.
                paint.Color = SKColors.White.WithAlpha(0xB4);
                var from = Proj(new SKPoint(0f, 0f));
                // The watermark is stretched over the full unit square without keeping its aspect.
                var to = Proj(new SKPoint(1.0f,1.0f));
                canvas.DrawBitmap(watermarkBitmap, SKRect.Create(from.X, from.Y, to.X - from.X, to.Y - from.Y), paint);
            }
        }
    }
}
