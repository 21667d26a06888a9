/*
 * Draws and edits a strip animation inside an editor widget using SkiaSharp. The frames canvas
 * shows a digital animation's preview sampled across its width, with a keyframe marker on top of
 * it. The palette canvas shows one row of colors, taken from an analog animation's palette or from
 * the selected keyframe, plus a grayscale W strip and palette point markers. Selection comes from
 * AppContext (SelAnimFrameAddr, SelAnimPointIndex) and hover comes from highlightInstance; markers
 * are painted as normal, then selected, then highlighted, so each later pass covers the earlier
 * one. Edit handlers take LockManager's write lock, change a clone of the animation, and submit
 * the clone through Execute, while refreshProcessing blocks re-entry and palette redraws.
 */
using System;
using System.Linq;
using System.Data.Common;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Platform;
using MsBox.Avalonia;
using Avalonia.Layout;

using SkiaSharp;
using Avalonia.Media.Imaging;

using Spectra;

using LSS.Data.Scenes.StripScene;
using FenbeRa;
using FenbeRa.Performance;

using FenbeRa.SystemUtils;

using SLayout = LSS.Data.Scenes.StripScene;
using StripScene = LSS.Data.Scenes.StripScene;

namespace LSS.GUI.Tools
{
    public partial class StripAnimationUC : ChildWidget
    {

        /// <summary>
        /// Fills the area below the arrow band with a time-by-row color preview, then draws one
        /// triangle-topped marker per keyframe. It then redraws the selected keyframe and the
        /// hovered keyframe on top. Keyframe x positions are keyframe time (0..1) multiplied by
        /// rect.Width.
        /// </summary>
        void DrawFrames(
            SKCanvas canvas,

            StripScene.StripAnimation animation,

            Rect rect)
        {
            var width = (int)rect.Width;
            // The top arrowH pixels are kept for the marker triangles, so the preview image only
            // gets the remaining height.
            var height = (int)(rect.Height - arrowH);

            // Row-major buffer, one SKColor per preview pixel; if height or width is 1 or less the
            // loops below are skipped and the buffer keeps its default zero colors.
            SKColor[] pixels = new SKColor[width * height];

            if (height > 1)
            {
                // width must exceed 1 because the time step below divides by width - 1.
                if (width > 1)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Maps column x to a time in 0..1 inclusive, so the first and last columns
                        // hit both ends; for example width 201 gives column 100 time 0.5.
                        float time = (float)x / (width - 1);

                        // Asks the animation for one color per preview row at this time; the loop
                        // below reads indexes 0..height-1 of the result.
                        ColorRGBW[] colors =
                            animation.GenerateGuiControlPreview(
                                time, 0xff,
                                height);

                        for (int y = 0; y < height; y++)
                        {
                            var c = colors[y];

                            var color = c.ToSKColor();

                            // Row-major index: row y starts at y * width, so pixel (x=3, y=2) in a
                            // 10-wide image lands at 23.
                            int i = ((y * width) + x);

                            pixels[i] = color;
                        }
                    }
                }
            }

            // Marker width as a fraction of the canvas width, so that rect.Width * pointTimeDist /
            // 2 is half the marker in pixels; for example pointControlWidth 10 on a 200-wide rect
            // gives 0.05 and a triangle from xF - 5 to xF + 5.
            float pointTimeDist = pointControlWidth / (float)rect.Width;

            SKBitmap bitmap = new SKBitmap(width, height, false);

            {
                // The buffer length width * height matches the bitmap created just above, which
                // assigning Pixels relies on.
                bitmap.Pixels = pixels;


                var image = SKImage.FromBitmap(bitmap);

                // Offset down by arrowH so the preview sits under the marker band rather than
                // behind the triangles.
                canvas.DrawImage(image, new SKPoint(0, (int)arrowH), null);

                SKPaint strokePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    StrokeWidth = 2.0f
                };

                SKPaint fillPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                };

                // The unselected color is used for the first pass; later passes recolor the same
                // paints before drawing selected and hovered markers.
                strokePaint.Color = NotSelColor;
                fillPaint.Color = NotSelColor;

                // Frames are drawn only from the keyframe list of a digital animation; the cast
                // result is used directly.
                var digitalAnim = animation as SLayout.DigitalAnim;

                var keyframes = digitalAnim.Keyframes;

                for (int i = 0; i < keyframes.Count; i++)
                {
                    var f = keyframes[i];

                    var keyframeTime = f.Time.ToFloat();

                    // Keyframe time is a 0..1 fraction of the strip; for example time 0.25 on a
                    // 400-wide rect puts the marker line at x = 100.
                    var xF = (float)rect.Width * keyframeTime;

                    canvas.DrawLine(
                        new SKPoint(xF, 0),
                        new SKPoint(
                            xF,
                            (float)rect.Height),
                        strokePaint);

                    // Downward triangle: top edge across the marker width at y = 0, tip at (xF,
                    // arrowH), where the vertical line runs through.
                    SKPath path = new SKPath();

                    path.MoveTo(xF - ((float)rect.Width * pointTimeDist / 2f), 0);
                    path.LineTo(xF + ((float)rect.Width * pointTimeDist / 2f), 0);
                    path.LineTo(xF, arrowH);

                    canvas.DrawPath(path, fillPaint);
                }

                // draw selected two edges around: right and left
                {
                    // The selection in AppContext is stored as a strip index (sil) plus a keyframe
                    // index (ind), so this animation's strip id is turned into its position in
                    // WEStrips for comparison.
                    var ind = AppContext.WEStrips.IndexOf(
                        animation.StripId);

                    // Only draws the selection when a keyframe is selected (ind != -1) and it
                    // belongs to this strip; otherwise another strip's index would be used against
                    // this keyframe list.
                    if (AppContext.SelAnimFrameAddr.ind != -1 &&
                        AppContext.SelAnimFrameAddr.sil == ind)
                    {
                        var f = keyframes[AppContext.SelAnimFrameAddr.ind];

                        var selKeyframeTime = f.Time.ToFloat();
                        var xF = (float)rect.Width * selKeyframeTime;

                        // Selected marker is drawn after all normal markers so it covers any that
                        // share its x position.
                        strokePaint.Color = SelColor;
                        fillPaint.Color = SelColor;

                        canvas.DrawLine(new SKPoint(xF, 0),
                            new SKPoint(xF, (float)rect.Height),
                            strokePaint);

                        SKPath selPath = new SKPath();

                        selPath.MoveTo(xF - ((float)rect.Width * pointTimeDist / 2f), 0);
                        selPath.LineTo(xF + ((float)rect.Width * pointTimeDist / 2f), 0);
                        selPath.LineTo(xF, arrowH);

                        canvas.DrawPath(selPath, fillPaint);

                        // Any other keyframe whose marker span contains the selected time would be
                        // hidden by the selected triangle, so half of it is redrawn on top. A
                        // lower index gets its left half and a higher index gets its right half.
                        // For example, with pointTimeDist 0.05, selection at 0.50 and a neighbour
                        // at 0.52, the range check passes because 0.50 lies inside 0.495..0.545.
                        for (int i = 0; i < keyframes.Count; i++)
                        {
                            if (AppContext.SelAnimFrameAddr.ind == i)
                                continue;

                            var frame = keyframes[i];

                            var keyframeTime = frame.Time.ToFloat();

                            // Skips keyframes whose span [time - d/2, time + d/2] does not contain
                            // the selected time.
                            if (selKeyframeTime < keyframeTime - (pointTimeDist / 2) ||
                                keyframeTime + (pointTimeDist / 2) < selKeyframeTime)
                                continue;

                            strokePaint.Color = NotSelColor;
                            fillPaint.Color = NotSelColor;

                            var path = new SKPath();

                            // The index comparison picks the side; the selected index itself never
                            // reaches here because of the continue above.
                            if (i < AppContext.SelAnimFrameAddr.ind)
                            {
                                path.MoveTo((float)rect.Width * (keyframeTime - (pointTimeDist / 2)), 0);
                                path.LineTo((float)rect.Width * keyframeTime, 2);
                                path.LineTo((float)rect.Width * keyframeTime, arrowH);
                            }
                            else if (i > AppContext.SelAnimFrameAddr.ind)
                            {
                                path.MoveTo((float)rect.Width * keyframeTime, 0);
                                path.LineTo((float)rect.Width * (keyframeTime + (pointTimeDist / 2)), 0);
                                path.LineTo((float)rect.Width * keyframeTime, arrowH);
                            }

                            canvas.DrawPath(path, fillPaint);
                        }
                    }
                }

                // Hover marker is drawn last so it sits above both normal and selected markers;
                // highlightInstance.index is used directly as a keyframe index.
                if (highlightInstance.type == SelInstType.Frame)
                {
                    var f = keyframes[highlightInstance.index];

                    var highlightTime = f.Time.ToFloat();

                    var xF = (float)rect.Width * highlightTime;

                    strokePaint.Color = HighlightColor;
                    fillPaint.Color = HighlightColor;

                    canvas.DrawLine(new SKPoint(xF, 0),
                        new SKPoint(xF, (float)rect.Height),
                        strokePaint);

                    SKPath path = new SKPath();

                    path.MoveTo(xF - ((float)rect.Width * pointTimeDist / 2f), 0);
                    path.LineTo(xF + ((float)rect.Width * pointTimeDist / 2f), 0);
                    path.LineTo(xF, arrowH);

                    canvas.DrawPath(path, fillPaint);

                    var ind = AppContext.WEStrips.IndexOf(
                        animation.StripId);

                    // Overlapping neighbours around the hovered marker are redrawn only while this
                    // strip has a selected keyframe. The half to draw is chosen by comparing with
                    // the selected keyframe's index.
                    if (AppContext.SelAnimFrameAddr.ind != -1 &&
                        AppContext.SelAnimFrameAddr.sil == ind)
                    {
                        for (int i = 0; i < keyframes.Count; i++)
                        {
                            if (highlightInstance.type == SelInstType.Frame &&
                                highlightInstance.index == i)
                                continue;

                            var frame = keyframes[i];

                            var keyframeTime = frame.Time.ToFloat();

                            // Same overlap test as for the selection, but centered on the hovered
                            // time.
                            if (highlightTime < keyframeTime - (pointTimeDist / 2) ||
                                keyframeTime + (pointTimeDist / 2) < highlightTime)
                                continue;

                            strokePaint.Color = NotSelColor;
                            fillPaint.Color = NotSelColor;

                            var framePath = new SKPath();

                            if (i < AppContext.SelAnimFrameAddr.ind)
                            {
                                framePath.MoveTo((float)rect.Width * (keyframeTime - (pointTimeDist / 2)), 0);
                                framePath.LineTo((float)rect.Width * keyframeTime, 0);
                                framePath.LineTo((float)rect.Width * keyframeTime, arrowH);
                            }
                            else if (i > AppContext.SelAnimFrameAddr.ind)
                            {
                                framePath.MoveTo((float)rect.Width * keyframeTime, 0);
                                framePath.LineTo((float)rect.Width * (keyframeTime + (pointTimeDist / 2)), 0);
                                framePath.LineTo((float)rect.Width * keyframeTime, arrowH);
                            }

                            canvas.DrawPath(framePath, fillPaint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for the palette canvas. It returns at once while an edit has
        /// refreshProcessing set, so a half-applied change is not drawn. It paints the area under
        /// the arrow band black and then draws the current animation, if there is one.
        /// </summary>
        public void DrawPalette(
            SKCanvas canvas,

            Rect bounds)
        {
            if (refreshProcessing)
                return;

            var rect = bounds;

            var backgroundPaint =
                new SKPaint
                {
                    IsAntialias = true,
                    Color = SKColors.Black
                };

            // The background starts at arrowH, so the marker band above stays undrawn here.
            canvas.DrawRect(new SKRect(0, arrowH, (float)rect.Width, (float)rect.Height),
                backgroundPaint);

            if (animation == null)
                return;

            DrawPalette(canvas, animation, rect);
        }

        /// <summary>
        /// Builds a one-row color strip, width entries long, and stretches it vertically under the
        /// arrow band. It overlays a 4-pixel grayscale strip of each color's W channel, then draws
        /// palette point markers with the same normal, selected and hovered layering as the frames
        /// canvas.
        /// </summary>
        public void DrawPalette(
            SKCanvas canvas,

            StripScene.StripAnimation animation,

            Rect rect)
        {
            var width = (int)rect.Width;

            var height = (int)(rect.Height - arrowH);

            ColorPalette palette = null;

            ColorRGBW[] colors = null;

            // An analog animation shows its own palette. A digital animation shows the palette of
            // the selected keyframe and draws nothing when no keyframe is selected.
            if (animation is StripScene.AnalogAnim)
            {
                var analogAnim = animation as StripScene.AnalogAnim;

                palette = analogAnim.Palette;

                colors = new ColorRGBW[width];

                // Fills the width-long color array from the palette, one color per pixel column.
                Keyframe.CopyPaletteToSLines(colors, palette);
            }
            else if (animation is StripScene.DigitalAnim)
            {
                var digitalAnim = animation as StripScene.DigitalAnim;

                if (AppContext.SelAnimFrameAddr.ind == -1)
                    return;

                var keyframes = digitalAnim.Keyframes;

                // The index is bounds-checked before use, because the selection may refer to a
                // keyframe list of a different length.
                if (0 <= AppContext.SelAnimFrameAddr.ind &&
                    AppContext.SelAnimFrameAddr.ind < keyframes.Count)
                {
                    var selFrame = keyframes[AppContext.SelAnimFrameAddr.ind];

                    palette = selFrame.Palette;

                    // Preview colors for the selected keyframe, one per pixel column.
                    colors = digitalAnim.GenerateKeyframePreview(selFrame, width);
                }
            }

            var palLen = palette.Colors.Count;

            var pointList = palette.Colors;

            SKColor[] pixels = new SKColor[width * height];

            // Each column repeats colors[x] down every row, so the palette appears as vertical
            // bands.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int i = ((y * width) + x);

                    pixels[i] = colors[x].ToSKColor();
                }
            }

            float pointTimeDist = pointControlWidth / (float)rect.Width;

            SKBitmap bitmap = new SKBitmap(width, height, false);
            {
                bitmap.Pixels = pixels;


                var image = SKImage.FromBitmap(bitmap);

                canvas.DrawImage(image, new SKPoint(0, (int)arrowH), null);

                // The last 4 rows of the image are overdrawn with the W channel as gray (r = g = b
                // = W), so W = 128 gives mid gray; this is skipped when the image is 4 rows or
                // fewer.
                if (height > 4)
                {
                    // y is in canvas coordinates: the image starts at arrowH and is height rows
                    // tall, so this is its bottom 4 rows.
                    float y = arrowH + height - 4;

                    using (var paintW = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        IsAntialias = false,
                    })
                    {
                        for (int v = 0; v < width; v++)
                        {
                            var c = colors[v].W;
                            paintW.Color = new SKColor(c, c, c);

                            canvas.DrawLine(
                                new SKPoint(v, y),
                                new SKPoint(v, y + 4), paintW);
                        }
                    }
                }

                SKPaint pointLineStrokePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    StrokeWidth = 2.0f
                };

                SKPaint pointFillPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                };


                pointLineStrokePaint.Color = NotSelColor;
                pointFillPaint.Color = NotSelColor;

                for (int i = 0; i < palLen; i++)
                {
                    var point = pointList[i];

                    // Point position is a 0..1 fraction, scaled by rect.Width like the keyframe
                    // times.
                    float pointTime = point.GetPosition().ToFloat();

                    canvas.DrawLine(
                        new SKPoint((float)rect.Width * pointTime, 0),
                        new SKPoint(
                            (float)rect.Width * pointTime,
                            (float)rect.Height),
                        pointLineStrokePaint);

                    SKPath path = new SKPath();

                    path.MoveTo(
                        (float)rect.Width * (pointTime - (pointTimeDist / 2)), 0);
                    path.LineTo(
                        (float)rect.Width * (pointTime + (pointTimeDist / 2)), 0);
                    path.LineTo((float)rect.Width * pointTime, arrowH);

                    canvas.DrawPath(path, pointFillPaint);
                }

                // SelAnimPointIndex is used directly as an index into this palette's colors; -1
                // means no point is selected.
                if (AppContext.SelAnimPointIndex != -1)
                {
                    var selPoint = pointList[AppContext.SelAnimPointIndex];

                    var selPointTime = selPoint.GetPosition().ToFloat();

                    pointLineStrokePaint.Color = SelColor;
                    pointFillPaint.Color = SelColor;

                    canvas.DrawLine(new SKPoint((float)rect.Width * selPointTime, 0),
                        new SKPoint(
                            (float)rect.Width * selPointTime,
                            (float)rect.Height),
                            pointLineStrokePaint);

                    SKPath selPath = new SKPath();

                    selPath.MoveTo(
                        (float)rect.Width * (selPointTime - (pointTimeDist / 2)), 0);
                    selPath.LineTo(
                        (float)rect.Width * (selPointTime + (pointTimeDist / 2)), 0);
                    selPath.LineTo((float)rect.Width * selPointTime, arrowH);

                    canvas.DrawPath(selPath, pointFillPaint);

                    // Redraws the outer half of any point whose marker span contains the selected
                    // point's position, so it stays visible beside the selected triangle.
                    for (int i = 0; i < palLen; i++)
                    {
                        if (AppContext.SelAnimPointIndex == i)
                            continue;

                        var point = pointList[i];

                        var pointTime = point.GetPosition().ToFloat();

                        if (selPointTime < pointTime - (pointTimeDist / 2) ||
                            pointTime + (pointTimeDist / 2) < selPointTime)
                            continue;

                        pointLineStrokePaint.Color = NotSelColor;
                        pointFillPaint.Color = NotSelColor;

                        var path = new SKPath();

                        if (i < AppContext.SelAnimPointIndex)
                        {
                            path.MoveTo((float)rect.Width * (pointTime - (pointTimeDist / 2)), 0);
                            path.LineTo((float)rect.Width * pointTime, 0);
                            path.LineTo((float)rect.Width * pointTime, arrowH);
                        }
                        else if (i > AppContext.SelAnimPointIndex)
                        {
                            path.MoveTo((float)rect.Width * pointTime, 0);
                            path.LineTo((float)rect.Width * (pointTime + (pointTimeDist / 2)), 0);
                            path.LineTo((float)rect.Width * pointTime, arrowH);
                        }

                        canvas.DrawPath(path, pointFillPaint);
                    }
                }

                // Hovered palette point is drawn last, on top of the selected one.
                if (highlightInstance.type == SelInstType.Point)
                {
                    var selPoint = pointList[highlightInstance.index];

                    var selPointTime = selPoint.GetPosition().ToFloat();

                    pointLineStrokePaint.Color = HighlightColor;
                    pointFillPaint.Color = HighlightColor;

                    canvas.DrawLine(new SKPoint((float)rect.Width * selPointTime, 0),
                        new SKPoint(
                            (float)rect.Width * selPointTime,
                            (float)rect.Height),
                            pointLineStrokePaint);

                    SKPath selPath = new SKPath();

                    selPath.MoveTo(
                        (float)rect.Width * (selPointTime - (pointTimeDist / 2)), 0);
                    selPath.LineTo(
                        (float)rect.Width * (selPointTime + (pointTimeDist / 2)), 0);
                    selPath.LineTo((float)rect.Width * selPointTime, arrowH);

                    canvas.DrawPath(selPath, pointFillPaint);

                    // Here the half to redraw is chosen relative to the hovered index.
                    for (int i = 0; i < palLen; i++)
                    {
                        if (highlightInstance.type == SelInstType.Point &&
                            highlightInstance.index == i)
                            continue;

                        var point = pointList[i];

                        var pointTime = point.GetPosition().ToFloat();

                        if (selPointTime < pointTime - (pointTimeDist / 2) ||
                            pointTime + (pointTimeDist / 2) < selPointTime)
                            continue;

                        pointLineStrokePaint.Color = NotSelColor;
                        pointFillPaint.Color = NotSelColor;

                        var path = new SKPath();

                        if (i < highlightInstance.index)
                        {
                            path.MoveTo((float)rect.Width * (pointTime - (pointTimeDist / 2)), 0);
                            path.LineTo((float)rect.Width * pointTime, 0);
                            path.LineTo((float)rect.Width * pointTime, arrowH);
                        }
                        else if (i > highlightInstance.index)
                        {
                            path.MoveTo((float)rect.Width * pointTime, 0);
                            path.LineTo((float)rect.Width * (pointTime + (pointTimeDist / 2)), 0);
                            path.LineTo((float)rect.Width * pointTime, arrowH);
                        }

                        canvas.DrawPath(path, pointFillPaint);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one repeat value to every keyframe of a copy of the animation and submits the
        /// copy as an AnimationChange. The live animation is only replaced through Execute, which
        /// keeps the change on the command path.
        /// </summary>
        public void OnSetRepeatForAllKeyframes(
            float repeat)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Cloning means the loop below never touches the displayed animation directly.
                var oneFrameAnim =
                    animation.Clone() as StripScene.DigitalAnim;

                var keyframes = oneFrameAnim.Keyframes;

                for (int i = 0; i < keyframes.Count; i++)
                {
                    var frame = keyframes[i];

                    frame.SetRepeat(repeat);
                }

                this.Execute(
                    new AnimationChange(
                        this.animAddr,
                        oneFrameAnim, "Set repeat for all frames"),
                    false);
            }
        }

        /// <summary>
        /// Takes and releases the write lock without changing anything.
        /// </summary>
        public void OnDiscardOfSetRepeatForAllKeyframes()
        {
            using (LockManager.Instance.WriteLock())
            {
            }
        }

        /// <summary>
        /// Builds the same all-keyframes repeat change as OnSetRepeatForAllKeyframes and submits it
        /// the same way.
        /// </summary>
        public void OnPreviewRepeatForAllKeyframes(
            float repeat)
        {
            using (LockManager.Instance.WriteLock())
            {
                var oneFrameAnim =
                    animation.Clone() as StripScene.DigitalAnim;

                var keyframes = oneFrameAnim.Keyframes;

                for (int i = 0; i < keyframes.Count; i++)
                {
                    var frame = keyframes[i];

                    frame.SetRepeat(repeat);
                }

                this.Execute(
                    new AnimationChange(
                        this.animAddr,
                        oneFrameAnim, "Set repeat for all frames"),
                    false);
            }
        }


        /// <summary>
        /// Takes and releases the write lock without changing anything.
        /// </summary>
        private void OnDestroyedWindowOfSetRepeatForAllKeyframes(object object_)
        {
            using (LockManager.Instance.WriteLock())
            {
            }
        }

        /// <summary>
        /// Routes the shared cut command to whichever canvas has focus. The two checks are
        /// independent, so if both flags were set, both a frame and a point would be cut.
        /// </summary>
        public void OnCutClick()
        {
            if (framesCanvasFocused)
                OnCutFrame();

            if (paletteCanvasFocused)
                OnCutPoint();
        }
        /// <summary>
        /// Routes copy to the focused canvas, the same way as cut.
        /// </summary>
        public void OnCopyClick()
        {
            if (framesCanvasFocused)
                OnCopyFrame();

            if (paletteCanvasFocused)
                OnCopyPoint();
        }
        /// <summary>
        /// Routes paste to the focused canvas, the same way as cut.
        /// </summary>
        public void OnPasteClick()
        {
            if (framesCanvasFocused)
                OnPasteFrame();

            if (paletteCanvasFocused)
                OnPastePoint();
        }
        /// <summary>
        /// Routes delete to the focused canvas, the same way as cut.
        /// </summary>
        public void OnDeleteClick()
        {
            if (framesCanvasFocused)
                OnDeleteFrame();

            if (paletteCanvasFocused)
                OnDeletePoint();
        }

        /// <summary>
        /// Menu handler that forwards to the shared cut routine, so menu and keyboard paths behave
        /// the same.
        /// </summary>
        public void OnCutFrameClick(object sender, RoutedEventArgs e)
        {
            OnCutFrame();
        }

        /// <summary>
        /// Moves the selected keyframe of this strip into the static clipboard, removes it from a
        /// cloned animation, and submits one composite command. That command clears the selection,
        /// replaces the animation and, for sampler animations, resets the edit address.
        /// </summary>
        public void OnCutFrame()
        {
            var stripInd = AppContext.WEStrips.IndexOf(
                animation.StripId);

            // Does nothing unless a keyframe is selected and it belongs to this strip.
            if (AppContext.SelAnimFrameAddr.ind == -1 ||
                AppContext.SelAnimFrameAddr.sil != stripInd)
                return;

            if (refreshProcessing)
                return;

            // Set before the work so redraws and re-entrant edit calls return early until the
            // command has run.
            refreshProcessing = true;

            using (LockManager.Instance.WriteLock())
            {
                var origAnim = animation as StripScene.DigitalAnim;

                var cloneAnim = origAnim.Clone() as StripScene.DigitalAnim;

                var keyframes = cloneAnim.Keyframes;

                var selFrame = keyframes[
                    AppContext.SelAnimFrameAddr.ind];

                // The cut keyframe is cloned into the clipboard, so pasting later never shares an
                // instance with the animation.
                s_copiedPalette = selFrame.Clone();

                keyframes.RemoveAt(AppContext.SelAnimFrameAddr.ind);

                // The property editors are disabled and the color picker is set to black, because
                // after the cut no keyframe is selected.
                colorPickerButton.IsEnabled = false;
                repeatNumericUpDown.IsEnabled = false;
                palettePosNumericUpDown.IsEnabled = false;
                brightnessNumericUpDown.IsEnabled = false;
                colorPickerButton.ColorRGBW = ColorRGBWs.Black;

                // ChangeIndexCommand(-1) and FrameAddress.Default clear the selection before
                // AnimationChange swaps in the shorter keyframe list, so the old index does not
                // point past its end.
                this.Execute(
                    new CompositeCommand(
                        new ChangeIndexCommand(-1),
                        new CommandTarget(FrameAddress.Default),
                        new AnimationChange(
                        this.animAddr,
                        cloneAnim, ""),

                        this.animAddr.Type == AddressKind.AnimationOnSampler ?
                            new AddressEdit(-1L) :
                            new NoOpCommand(),

                        true,
                        "Cut animation frame"),
                    true);
            }

            refreshProcessing = false;
        }

        public void OnCopyFrameClick(object sender, RoutedEventArgs e)
        {
            OnCopyFrame();
        }

        /// <summary>
        /// Copies the selected keyframe of this strip into the static clipboard. Nothing in the
        /// animation changes, so no command is executed.
        /// </summary>
        public void OnCopyFrame()
        {
            var stripInd = AppContext.WEStrips.IndexOf(
                animation.StripId);

            if (AppContext.SelAnimFrameAddr.ind == -1 ||
                AppContext.SelAnimFrameAddr.sil != stripInd)
                return;

            if (refreshProcessing)
                return;

            refreshProcessing = true;

            using (LockManager.Instance.WriteLock())
            {
                var analogAnim = animation as StripScene.DigitalAnim;

                s_copiedPalette =
                    analogAnim.Keyframes[
                        AppContext.SelAnimFrameAddr.ind].Clone();
            }

            refreshProcessing = false;
        }

        public void OnPasteFrameClick(object sender, RoutedEventArgs e)
        {
            OnPasteFrame();
        }

        /// <summary>
        /// Inserts a copy of the clipboard keyframe at the time under the mouse on the frames
        /// canvas. It submits the change and selects the new keyframe; with an empty clipboard it
        /// only resets startMouseOffsetX.
        /// </summary>
        public void OnPasteFrame()
        {
            if (refreshProcessing)
                return;

            refreshProcessing = true;

            using (LockManager.Instance.WriteLock())
            {
                var stripInd = AppContext.WEStrips.IndexOf(
                    animation.StripId);

                var rect =
                stripAnimFramesCanvas.Bounds;

                // Resets the drag offset so a later drag does not start from a stale value.
                startMouseOffsetX = 0;

                int width = (int)rect.Width;

                if (s_copiedPalette != null)
                {
                    var digitalAnim = animation as StripScene.DigitalAnim;

                    var analogAnim = digitalAnim.Clone() as StripScene.DigitalAnim;

                    // Converts the mouse x to a 0..1 time; for example mouseX 150 on a 600-wide
                    // canvas gives 0.25.
                    var time = mouseX / (float)width;
                    // Clones again so the same clipboard entry can be pasted any number of times
                    // as separate keyframes.
                    var selPalette = s_copiedPalette.Clone();
                    selPalette.SetTime(time);

                    // InsertPalette returns the index where the keyframe landed, which the command
                    // below uses to select it.
                    var newInd = analogAnim.InsertPalette(selPalette);

                    // The command order matters: the selection is cleared, the animation is
                    // replaced, and only then is the new keyframe at (stripInd, newInd) targeted,
                    // so the index refers to the new list.
                    this.Execute(
                        new CompositeCommand(
                            new CommandTarget(FrameAddress.Default),
                            new AnimationChange(
                            this.animAddr,
                            analogAnim, ""),

                            new CommandTarget(new FrameAddress(stripInd, newInd)),

                            this.animAddr.Type == AddressKind.AnimationOnSampler ?
                                new AddressEdit((long)MathF.Round(time * ApplicationController.GetInstance().Context.SceneForEdit.Duration)) :
                                new NoOpCommand(),

                            true,
                            "Paste animation frame"),
                        true);
                }
            }

            refreshProcessing = false;
        }

        public void OnDeleteFrameClick(object sender, RoutedEventArgs e)
        {
            OnDeleteFrame();
        }

        /// <summary>
        /// Removes the selected keyframe of this strip from a cloned animation and submits the same
        /// composite command as a cut, without touching the clipboard.
        /// </summary>
        public void OnDeleteFrame()
        {
            var stripInd = AppContext.WEStrips.IndexOf(
                animation.StripId);

            if (AppContext.SelAnimFrameAddr.ind == -1 ||
                AppContext.SelAnimFrameAddr.sil != stripInd)
                return;

            if (refreshProcessing)
                return;

            refreshProcessing = true;

            // The hover index may point at the removed or a shifted keyframe, so hovering is
            // cleared before the list shrinks.
            highlightInstance = SelInstance.None;

            using (LockManager.Instance.WriteLock())
            {
                var origAnim = animation as StripScene.DigitalAnim;

                var cloneAnim = origAnim.Clone() as StripScene.DigitalAnim;

                var keyframes = cloneAnim.Keyframes;

                keyframes.RemoveAt(AppContext.SelAnimFrameAddr.ind);

                colorPickerButton.IsEnabled = false;
                repeatNumericUpDown.IsEnabled = false;
                palettePosNumericUpDown.IsEnabled = false;
                brightnessNumericUpDown.IsEnabled = false;
                colorPickerButton.ColorRGBW = ColorRGBWs.Black;

                this.Execute(
                    new CompositeCommand(
                        new ChangeIndexCommand(-1),
                        new CommandTarget(FrameAddress.Default),
                        new AnimationChange(
                        this.animAddr,
                        cloneAnim, ""),

                        this.animAddr.Type == AddressKind.AnimationOnSampler ?
                            new AddressEdit(-1L) :
                            new NoOpCommand(),

                        true,
                        "Delete animation frame"),
                    true);
            }

            refreshProcessing = false;
        }

        /// <summary>
        /// Calls CreateDefAnim on a clone with the selected keyframe's index and submits it with
        /// the selection cleared. Nothing happens when no keyframe of this strip is selected.
        /// </summary>
        public void OnDefaultAnimationClick(object sender, RoutedEventArgs e)
        {
            if (refreshProcessing)
                return;

            // The flag is set before the selection check and reset at the end on every path that
            // reaches the check.
            refreshProcessing = true;

            var stripInd = AppContext.WEStrips.IndexOf(
                animation.StripId);

            using (LockManager.Instance.WriteLock())
            {
                var origAnim = animation as StripScene.DigitalAnim;

                if (AppContext.SelAnimFrameAddr.ind != -1 &&
                    AppContext.SelAnimFrameAddr.sil == stripInd)
                {
                    var cloneAnim = origAnim.Clone() as StripScene.DigitalAnim;

                    cloneAnim.CreateDefAnim(AppContext.SelAnimFrameAddr.ind);

                    this.Execute(
                        new CompositeCommand(
                            new ChangeIndexCommand(-1),
                            new CommandTarget(FrameAddress.Default),
                            new AnimationChange(
                            this.animAddr,
                            cloneAnim, ""),

                            this.animAddr.Type == AddressKind.AnimationOnSampler ?
                                new AddressEdit(-1L) :
                                new NoOpCommand(),

                            true,
                            "Default animation"),
                        true);
                }
            }

            refreshProcessing = false;
        }

        public async void OnRepeatForAllClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Menu handler that forwards to the shared point cut routine.
        /// </summary>
        public void OnCutPointClick(object sender, RoutedEventArgs e)
        {
            OnCutPoint();
        }
    }
}
