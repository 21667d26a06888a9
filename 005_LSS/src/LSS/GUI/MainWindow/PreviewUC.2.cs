/*
 * Skia widget that paints the LED preview. SetFrame stores the latest frame and refreshes the
 * background bitmap and its opacity from the application's view settings. OnRender then draws, in
 * this order, the background fitted into the unit square, the frame, a demo watermark and, when
 * that debug option is on, the presenter timing charts. The watermark appears only when no device
 * is connected and the mode is not licensed. Each later layer paints over the earlier ones.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace LSS.GUI.MainWindow
{
    using static M;

    public class PreviewUC : ScrollingChildSkiaWidget
    {
        const int debugGraphHeight = 120;

        SKBitmap watermarkBitmap;

        LedStripSet frame;

        public MainWindow MainWindow => (MainWindow)ParentWindow;

        SKBitmap backgroundBitmap;
        string backgroundPath;

        /// <summary>
        /// Background opacity from 0 to 255, set in SetFrame from the intensity percentage.
        /// </summary>
        byte backgrounAlpha;

        public override bool IsHelpVisible => true;

        public override void OnHelp()
        {
            FenbeRa.GUIUtils.GUIUtils.OpenUrl("docs/mainwindow/preview/index.html", ParentWindow);
        }

        public void SetFrame(LedStripSet frame)
        {
            this.frame = frame;

            var viewSettings = ApplicationController.GetInstance().Context.WEViews;

            // Need to load the background image
            if (viewSettings.BackgroundPath != backgroundPath)
            {
                backgroundPath = viewSettings.BackgroundPath;

                // Copies the image into a bitmap this widget owns. The copy is redone only when
                // the path changes, not when the image alone changes.
                if (viewSettings.PreviewImage != null)
                {
                    var bitmap = new SKBitmap(viewSettings.PreviewImage.Info);
                    viewSettings.PreviewImage.CopyTo(bitmap);

                    backgroundBitmap = bitmap;
                }
                else
                {
                    backgroundBitmap = null;
                }
            }

            // Maps a percentage to a byte, truncating the fraction. For example, 50 gives
            // 50*255/100 = 127.5, stored as 127, and 100 gives 255.
            backgrounAlpha = (byte)((viewSettings.BackgroundIntensityInt * 255) / 100f);
        }

        public override void OnRender(SKCanvas canvas)
        {
            if (backgroundBitmap != null)
            {
                using (var paint = new SKPaint())
                {
                    paint.IsAntialias = false;
                    paint.FilterQuality = SKFilterQuality.Medium;
                    paint.Color = SKColors.White.WithAlpha(backgrounAlpha);

                    float width = backgroundBitmap.Width;
                    float height = backgroundBitmap.Height;

                    // Condition between width and height
                    if (width < height)
                    {
                        // A portrait image is centred horizontally in the unit square at full
                        // height. For a 500x1000 image the offset is 500/2000 = 0.25, so it spans
                        // x from 0.25 to 0.75, which keeps its 1:2 aspect.
                        var leftp = this.Proj(new SKPoint((height - width) / (2 * height), 0));
                        var rightp = Proj(new SKPoint(1 - (((height - width) / (2 * height))), 1));
                        canvas.DrawBitmap(backgroundBitmap, SKRect.Create((float)leftp.X, (float)leftp.Y,
                            (float)rightp.X - (float)leftp.X, (float)rightp.Y - (float)leftp.Y), paint);
                    }
                    else
                    {
                        // A landscape or square image is centred vertically at full width. For
                        // 1600x900 the offset is 700/3200 = 0.21875, so it spans y from 0.21875 to
                        // 0.78125, a height of 0.5625 = 900/1600. A square image gets an offset of
                        // 0.
                        var topp = Proj(new SKPoint(0, (width - height) / (2 * width)));
                        var bottomp = Proj(new SKPoint(1, 1 - (width - height) / (2 * width)));
                        canvas.DrawBitmap(backgroundBitmap, SKRect.Create((float)topp.X, (float)topp.Y,
                            (float)bottomp.X - (float)topp.X, (float)bottomp.Y - (float)topp.Y), paint);
                    }
                }
            }

            bool drawWatermark = false;

            if (frame != null)
            {
                using (LockManager.Instance.ReadLock())
                {
                    // The watermark decision is made only when a frame exists. With no frame, only
                    // the background and any debug charts are drawn.
                    drawWatermark = !AppContext.IsAnyDeviceConnected && !(Loader.GetMode() == Loader.DeviceState.Licensed);

                    AppContext.PreviewRenderer.gog(frame, canvas, new Avalonia.Rect(-1, -1, 2, 2), this);
                }
            }

            if (drawWatermark)
                DrawDemoWatermark(canvas);

            if (AppContext.DebugPresenterTiming)
            {
                // The charts are drawn over everything else and sized to the widget's current
                // bounds.
                var allPresenters = ApplicationController.GetInstance().PresenterTimingLogger;

                if (allPresenters != null)
                {
                    var generalWidth = (int)Bounds.Width;
                    var generalHeight = (int)Bounds.Height;

                    allPresenters.DrawCharts(canvas, generalWidth, generalHeight);
                }
            }
        }

        private void DrawDemoWatermark(SKCanvas canvas)
        {
            // The watermark is created once at 1000x1000 and reused, then stretched over the unit
            // square between Proj(0,0) and Proj(1,1).
            if (watermarkBitmap == null)
                watermarkBitmap = FenbeRa.GUIUtils.GUIUtils.CreateWatermarkImage(1000, 1000);

            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;
                paint.FilterQuality = SKFilterQuality.Medium;
                paint.Color = SKColors.White.WithAlpha(180);

                var topLeft = Proj(new SKPoint(0, 0));
                var bottomRight = Proj(new SKPoint(1, 1));

                canvas.DrawBitmap(watermarkBitmap, SKRect.Create((float)topLeft.X, (float)topLeft.Y,
                    (float)bottomRight.X - (float)topLeft.X, (float)bottomRight.Y - (float)topLeft.Y), paint);
            }
        }
    }
}
