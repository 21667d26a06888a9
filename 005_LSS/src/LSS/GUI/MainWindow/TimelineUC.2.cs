/*
 * Renders the timeline editor view with SkiaSharp and answers geometry and editing queries about
 * it. Draw paints the panels, alternating track stripes, an optional snap grid, the player's
 * background, each visible event with its graph curve and thumbnail or name, the editor overlay
 * and the position lines. GetVisibleEventBounds and GetTimelineViewport report the same event
 * geometry as data, and ProcessCollision pushes a proposed start time past events on one line.
 * Draw and GetVisibleEventBounds both turn a time into x by subtracting Begin plus
 * startVisibleTime and dividing by Zoom, and get rows from timelineEditor.ConvertY, so the
 * reported rectangles match what is painted. DrawEffect fills the per-scene thumbnail cache
 * scenesPreviews, and ResetPreview removes a scene from it.
 */
using FenbeRa.Performance;
using SkiaSharp;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;
using System;
using System.Collections.Generic;
using FenbeRa.Utilities;
using LSS;
using LSS.Data;
using LSS.Data.Timelines;
using LSS.Data.Timelines.EffectsParameters;
using LSS.Data.Timelines.Graphs;
using LSS.GUI;
using LSS.GUI.Commands;
using LSS.GUI.ControlsEx;
using LSS.GUI.Timelines;
using LSS.GUI.Timelines.Editor;
using LSS.Network;
using Avalonia.Threading;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using System.Collections.Generic;
using System;
using CommunityToolkit.Mvvm.Input;

namespace LSS.GUI.MainWindow;

public partial class TimelineUC : ChildWidget
{
    /// <summary>
    /// Paints one frame into the GL widget's canvas and returns false only when no timeline editor
    /// exists yet. Starting from the saved matrix each time, it shifts the top panel right by the
    /// left panel width and the left panel down by the top panel height. All later drawing uses
    /// content coordinates, with the origin below and right of both panels.
    /// </summary>
    public bool Draw
    (
        ChildGLWidget glWidget,
        SKCanvas canvas,
        Timeline timeline,
        MainWindowModel windowModel)
    {
        Rect contentRect = default;

        // Without an editor there is no ConvertY row mapping, so nothing is drawn and the caller
        // gets false.
        if(timelineEditor == null)
        {
            return false;
        }

        int height;
        int trackHeight = AppContext.WESettings.TrackHeight;
        // Resetting to this saved matrix before each translation places every part on its own
        // offset, so the offsets do not add up.
        var oldMatrix = canvas.TotalMatrix;
        canvas.Translate((float) LeftPanelWidth, 0);
        TopPanel.Draw(canvas, timeline, windowModel);

        canvas.SetMatrix(oldMatrix);
        canvas.Translate(0, (float)TopPanelHeight);
        leftPanel.Draw(canvas, timeline, windowModel);

        canvas.SetMatrix(oldMatrix);
        canvas.Translate((float)LeftPanelWidth, (float)TopPanelHeight);

        contentRect = glWidget.Bounds;
        // The clip comes from the widget bounds minus both panels, so events, grid lines and
        // position lines past the content edge are cut off.
        canvas.ClipRect(SKRect.Create(0, 0, (float)(contentRect.Width - LeftPanelWidth), (float)(contentRect.Height - TopPanelHeight)));
        
        // The context is only checked for null before the selection query in the event loop.
        WindowContext context = this.WindowContext;

        Rect rect = ContentRect;
        // DrawingPointSize sets the insets of the thumbnail box computed for each event.
        float scale = this.WindowContext.DrawingPointSize;

        SKColor backColor = new SKColor(0, 0, 0, 255);
        SKColor lightBackColor = new SKColor(48, 48, 48, 255);
        SKColor lightLightBackColor = new SKColor(64, 64, 64, 255);

        SKPaint backPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = backColor
        };
        // The black fill covers ContentRect and is drawn even with no timeline, so an empty view
        // is cleared.
        using (backPaint)
            canvas.DrawRect(SKRect.Create(0, 0, (float)rect.Width, (float)rect.Height), backPaint);

        // With no timeline only the panels and the black background appear, and the result is
        // still true.
        if (timeline == null)
        {
            canvas.Restore();
            return true;
        }

        // height counts event lines, not pixels. It bounds the stripe, event and highlight loops
        // below.
        height = timeline.GetLines().Count;

        using (var lineLightBackPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = lightLightBackColor
        })
        {
            // Rows are numbered from 1 here, so odd numbers are rows 0, 2, 4 in zero-based terms
            // and get the RGB 64 grey. The next loop paints the other rows in RGB 48. ConvertY may
            // reverse direction, so each rectangle uses the min and max of its two edges. A row is
            // skipped when its upper edge is at or below the visible height.
            for (int i = 1; i <= height; i++)
            {
                if (i % 2 != 0)
                {
                    float top = timelineEditor.ConvertY((i - 1) * trackHeight);
                    float bottom = timelineEditor.ConvertY(i * trackHeight);
                    if (Math.Min(top, bottom) < rect.Height)
                        canvas.DrawRect(new SKRect
                            (
                                0, Math.Min(top, bottom),
                                (float)rect.Width, Math.Max(top, bottom)
                            ), lineLightBackPaint);
                }
            }
        }

        using (var lineLightLightBackPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = lightBackColor
        })
        {
            // Same geometry as the loop above with the opposite parity, which completes the
            // alternating stripes.
            for (int i = 1; i <= height; i++)
            {
                if (i % 2 != 1)
                {
                    float top = timelineEditor.ConvertY((i - 1) * trackHeight);
                    float bottom = timelineEditor.ConvertY(i * trackHeight);
                    if (Math.Min(top, bottom) < rect.Height)
                        canvas.DrawRect(new SKRect
                            (
                                0, Math.Min(top, bottom),
                                (float)rect.Width, Math.Max(top, bottom)
                            ), lineLightLightBackPaint);
                }
            }
        }

        // Grid lines appear only when the application context enables them. They are spaced by the
        // snap resolution, so each line marks a time an event can snap to.
        if (ApplicationHost.GetInstance().Context.IsUsedGridInTimeline)
        {
            long gridResolution = GetSnapResolution();
            using (var paint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(lightBackColor.Red, lightBackColor.Green, lightBackColor.Blue, 127)
            })
            {
                // Each grid time maps to x like events do: subtract the first visible time and
                // divide by Zoom, the time units per pixel. For example, Begin 0, startVisibleTime
                // 1000, Zoom 10 and pos 1500 give x = 50.
                for (long pos = timeline.GetTimeGraph().Begin; pos < visibleDuration; pos += gridResolution)
                {
                    var x = (float)((pos - (timeline.GetTimeGraph().Begin + startVisibleTime)) / (double)timeline.GetTimeGraph().Zoom);
                    canvas.DrawLine(new SKPoint(x, 0), new SKPoint(x, (float)rect.Height), paint);
                }
            }
        }

        // The player is looked up for the container's timeline, not necessarily the one displayed.
        // When found, it paints its own background under the events for VisibleTime.
        Timeline t1 = timeline.GetContainer().Timeline;
        TimelinePlayer player = AppContext.GetPlayer(t1);
        if (player != null)
        {
            player.DrawBackground(canvas, 0, 0, (int)rect.Width, (int)rect.Height, VisibleTime);
        }

        // Get main line position
        float linePos = ((float)(timeline.GetDuration() - (timeline.GetTimeGraph().Begin + startVisibleTime))) / (float)timeline.GetTimeGraph().Zoom;
        // linePos is the timeline's end in pixels. A 50-pixel linear gradient runs from black at
        // alpha 70 on that line to transparent toward earlier times, shading the area just before
        // the end.
        using (var causticPaint = new SKPaint())
        {
            var shadowRect = new SKRect(linePos, 0, linePos - 50, (float)rect.Height);
            var shader = SKShader.CreateLinearGradient(new SKPoint(shadowRect.Left, shadowRect.Top), new SKPoint(shadowRect.Right, shadowRect.Top),
                new SKColor[] { new SKColor(0, 0, 0, 70), new SKColor(0, 0, 0, 0) }, null, SKShaderTileMode.Clamp);
            causticPaint.Shader = shader;
            canvas.DrawRect(shadowRect, causticPaint);
        }

        ColorRGBW efForeColor = AppContext.EffectForegroundColor;
        ColorRGBW efBackColor = AppContext.EffectBackgroundColor;
        ColorRGBW selForeColor = AppContext.SelectedEffectColor;
        SKColor skEfForeColor = efForeColor.ToSKColor();
        SKColor skEfBackColor = efBackColor.ToSKColor();
        SKColor skSelForeColor = selForeColor.ToSKColor();

        // A selected event swaps in three colors. The body fill comes from
        // MakeSelectedBackgroundColor with the normal background alpha. The graph fill uses the
        // selected RGB with the normal foreground alpha and W set to 0. The graph outline uses the
        // selected RGB fully opaque.
        var skEfBorderColor = new SKColor(efForeColor.R, efForeColor.G, efForeColor.B, 255);
        ColorRGBW skSelBorderColor = new ColorRGBW(selForeColor);
        skSelBorderColor.A = efForeColor.A;
        skSelBorderColor.W = 0;

        var selectedBackColor = MakeSelectedBackgroundColor(selForeColor, efBackColor.A);

        var skSelIntColor = skSelBorderColor.ToSKColor();
        var skSelLightBackColor = selectedBackColor.ToSKColor();

        var skSelBorderColor2 = new SKColor(selForeColor.R, selForeColor.G, selForeColor.B, 255);

        bool displayInPreview = AppContext.DisplayScenePreviewInShow;
        // Rows are zero-based here. When ConvertY maps them upward, top and bottom are swapped, so
        // the rest of the loop can assume top <= bottom.
        for (int i = 0; i < height; i++)
        {
            float top = timelineEditor.ConvertY(i * trackHeight);
            float bottom = timelineEditor.ConvertY((i + 1) * trackHeight);

            if (bottom < top)
            {
                float tmp = top;
                top = bottom;
                bottom = tmp;
            }

            if (timeline.GetLines().Count > i)
            {
                EventLine timelineLine = timeline.GetLines()[i];
                if (timelineLine.GetEvents().Count != 0)
                {
                    foreach (var ev in timelineLine.GetEvents())
                    {
                        // Event start and end in content pixels, using the same mapping as the
                        // grid. Events ending left of 0 or starting past the visible width are
                        // skipped; partly visible ones are drawn and clipped.
                        float pos1 = (float)((ev.Time - (timeline.GetTimeGraph().Begin + startVisibleTime)) / (double)timeline.GetTimeGraph().Zoom);
                        float pos2 = (float)((ev.Time + ev.Duration - (timeline.GetTimeGraph().Begin + startVisibleTime))
                            / (double)timeline.GetTimeGraph().Zoom);

                        if (pos2 < 0 || rect.Width < pos1)
                        {
                            continue;
                        }
                        // Pulling the right edge in by one pixel leaves a gap between back-to-back
                        // events. For example, an event at 1500 lasting 500, with first visible
                        // time 1000 and Zoom 10, spans x 50 to 99 instead of 100.
                        pos2 -= 1;

                        SKColor borderColor = skEfForeColor;
                        SKColor backColor1 = skEfBackColor;
                        SKColor borderColor2 = skEfBorderColor;

                        // Selection colors need both a window context and IsSelected on the model;
                        // otherwise the default colors stay.
                        if (context != null && this.MainWindowModel.IsSelected(ev))
                        {
                            borderColor = skSelIntColor;
                            backColor1 = skSelLightBackColor;
                            borderColor2 = skSelBorderColor2;
                        }

                        using (var eventBrush = new SKPaint() { Style = SKPaintStyle.Fill, Color = backColor1 })
                        {
                            // The body starts one pixel below the row top, so a one-pixel line of
                            // stripe shows between rows.
                            canvas.DrawRect(new SKRect
                            (
                                pos1,
                                Math.Min(top, bottom) + 1,
                                pos2,
                                Math.Max(top, bottom)
                            ), eventBrush);
                        }

                        // draw graph
                        if (ev.Effect.SelectedGraph != null)
                        {
                            // phaseOriginalMode holds only for a scene effect whose selected graph
                            // is its phase graph with the Original outside type. That graph is
                            // drawn as a sawtooth of scene progress instead of through GetValue.
                            SceneEffect sceneEffect = ev.Effect as SceneEffect;
                            TimeGraph graph = ev.Effect.SelectedGraph.GetGraph();
                            bool phaseOriginalMode =
                                sceneEffect != null &&
                                graph == sceneEffect.PhaseGraph &&
                                graph.Type == TimeGraphOutsideType.Original;

                            // The first pass builds a closed shape filled in borderColor. It
                            // starts at the row bottom, follows the samples, and returns to the
                            // bottom at the last x.
                            using (var lpaint = new SKPaint() { IsAntialias = true })
                            {
                                // The vertical range always includes 0 to 1 and widens to the
                                // graph's own minimum and maximum. For finite bounds, maxLY -
                                // minLY is therefore at least 1.
                                float minLY = Math.Min(0, (float)graph.GetMinimalY());
                                float maxLY = Math.Max(1, (float)graph.GetMaximalY());

                                if(graph.IsAllowedY)
                                {
                                    // There is one sample per pixel of event width, less one. A
                                    // 500-unit event at Zoom 10 gets 49 samples at x offsets 0 to
                                    // 48. Events under two pixels wide give a zero or negative
                                    // count, so the loops add no samples.
                                    int lpoints = (int)(ev.Duration / timeline.GetTimeGraph().Zoom - 1);
                                    SKPath lpath = new SKPath();
                                    if (phaseOriginalMode)
                                    {
                                        long scPeriod = sceneEffect.Scene.Duration;
                                        long graphDur = sceneEffect.Duration;
                                        // A scene duration of zero would make the modulo below
                                        // fail, so in that case this path stays empty and nothing
                                        // is filled.
                                        if (scPeriod > 0)
                                        {
                                            lpath.MoveTo(pos1, bottom);
                                            for (int lp = 0; lp < lpoints; lp++)
                                            {
                                                // Sample lp covers the fraction lp/lpoints of the
                                                // effect's duration, and the modulo wraps it into
                                                // one scene period. With scene duration 1000 and
                                                // effect duration 2500, the halfway sample gives
                                                // prog 1250 and fy 0.25.
                                                double f1 = (double)lp / (double)lpoints;
                                                double prog = f1 * graphDur;
                                                float fy = (float)((long)prog % scPeriod) / (float)scPeriod;
                                                // The value is normalised to the minLY to maxLY
                                                // range, then scaled to trackHeight - 2 pixels above
                                                // the row bottom. For example, 0.5 in range 0 to 1
                                                // with trackHeight 30 lands 14 px above the bottom.
                                                fy = (fy - minLY) / (maxLY - minLY);
                                                fy *= (float)(trackHeight - 2);
                                                lpath.LineTo(pos1 + lp, bottom - fy);
                                            }
                                            lpath.LineTo(pos1 + lpoints, bottom);
                                        }
                                    }
                                    else
                                    {
                                        lpath.MoveTo(pos1, bottom);
                                        for (int lp = 0; lp < lpoints; lp++)
                                        {
                                            float f1 = (float)lp / lpoints;
                                            // Other graphs are sampled through GetValue at
                                            // positions from 0 up to just under 1 along the event.
                                            float fy = (float)graph.GetValue(f1);
                                            fy = (fy - minLY) / (maxLY - minLY);
                                            fy *= trackHeight - 2;
                                            lpath.LineTo(pos1 + lp, bottom - fy);
                                        }
                                        lpath.LineTo(pos1 + lpoints, bottom);
                                    }
                                    lpaint.Color = borderColor;
                                    lpaint.Style = SKPaintStyle.Fill;
                                    canvas.DrawPath(lpath, lpaint);
                                }
                            }

                            // The second pass repeats the same sampling as an open polyline and
                            // strokes it 1.5 px wide in borderColor2, outlining the curve over the
                            // fill.
                            using (var lpaint = new SKPaint() { IsAntialias = true})
                            {
                                float minLY = Math.Min(0, (float)graph.GetMinimalY());
                                float maxLY = Math.Max(1, (float)graph.GetMaximalY());

                                if(graph.IsAllowedY)
                                {
                                    int lpoints = (int)(ev.Duration / timeline.GetTimeGraph().Zoom - 1);
                                    SKPath lpath = new SKPath();
                                    if (phaseOriginalMode)
                                    {
                                        long scPeriod = sceneEffect.Scene.Duration;
                                        long graphDur = sceneEffect.Duration;
                                        if (scPeriod > 0)
                                        {
                                            for (int lp = 0; lp < lpoints; lp++)
                                            {
                                                double f1 = (double)lp / (double)lpoints;
                                                double prog = f1 * graphDur;
                                                float fy = (float)((long)prog % scPeriod) / (float)scPeriod;
                                                fy = (fy - minLY) / (maxLY - minLY);
                                                fy *= trackHeight - 2;
                                                // The outline starts with MoveTo at the first
                                                // sample, so it has no vertical segment rising from
                                                // the row bottom.
                                                if (lp == 0)
                                                    lpath.MoveTo(pos1 + lp, bottom - fy);
                                                else
                                                    lpath.LineTo(pos1 + lp, bottom - fy);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int lp = 0; lp < lpoints; lp++)
                                        {
                                            float f1 = (float)lp / lpoints;
                                            float fy = (float)graph.GetValue(f1);
                                            fy = (fy - minLY) / (maxLY - minLY);
                                            fy *= trackHeight - 2;
                                            if (lp == 0)
                                                lpath.MoveTo(pos1 + lp, bottom - fy);
                                            else
                                                lpath.LineTo(pos1 + lp, bottom - fy);
                                        }
                                    }
                                    lpaint.Color = borderColor2;
                                    lpaint.StrokeWidth = 1.5f;
                                    lpaint.Style = SKPaintStyle.Stroke;
                                    canvas.DrawPath(lpath, lpaint);
                                }
                            }
                        }

                        // The thumbnail box sits at the event's left edge, inset by a quarter of
                        // the drawing point size horizontally and half of it vertically. Its width
                        // is trackHeight less half the point size, so it stays close to square
                        // within the row.
                        SKRect eventBackRect = new SKRect()
                        {
                            Left = pos1 + (float)scale / 4,
                            Top = top + 1 + scale / 2,
                            Right = pos1 + scale / 4 + trackHeight - scale / 2,
                            Bottom = bottom + 1 - scale / 2
                        };

                        // In preview mode the thumbnail and the name beside it are drawn only when
                        // the box ends before the event's right edge. Otherwise only the scene
                        // name is drawn, and DrawSceneName itself hides names that would overrun.
                        if (displayInPreview)
                        {
                            if (eventBackRect.Right < pos2)
                            {
                                DrawEffect(ev, canvas, eventBackRect, pos2);
                            }
                        }
                        else
                        {
                            DrawSceneName(ev, canvas, eventBackRect, pos2);
                        }
                    }
                }
            }
        }

        // The editor overlay is drawn after all events, so it appears on top of them.
        timelineEditor.Draw(canvas, timeline, windowModel);

        // Draw start preview line
        {
            // The red line sits at HighlightTime, or at the left edge once that time has scrolled
            // out of view. It is kept at least one pixel from the edge so it stays visible.
            long previewTime = startVisibleTime <= timeline.GetTimeGraph().HighlightTime ?
                timeline.GetTimeGraph().HighlightTime : startVisibleTime;
            float previewPos = Math.Max(1,
                (float)((previewTime - (timeline.GetTimeGraph().Begin + startVisibleTime)) / (double)timeline.GetTimeGraph().Zoom));

            // Draw highlighted region
            if (timeline.GetDurationMode() == DurationMode.Fixed ||
                IsTimelineOfSceneEvent())
            {
                // These regions apply only to fixed-duration timelines or the timeline of a scene
                // event. x1 to x3 use the event mapping, but x4 divides VisibleDuration by Zoom
                // without the start offset. Each region is painted dark blue only when its start
                // pixel lies left of its end pixel.
                long highlightStart = startVisibleTime;
                long highlightEnd = timeline.GetHighlightStart();
                long highlightEnd2 = timeline.GetDuration();
                long visibleEnd = VisibleDuration;

                float x1 = (float)((highlightStart - (timeline.GetTimeGraph().Begin + startVisibleTime)) / (double)timeline.GetTimeGraph().Zoom);
                float x2 = (float)((highlightEnd - (timeline.GetTimeGraph().Begin + startVisibleTime)) / (double)timeline.GetTimeGraph().Zoom);
                float x3 = (float)((highlightEnd2 - (timeline.GetTimeGraph().Begin + startVisibleTime)) / (double)timeline.GetTimeGraph().Zoom);
                float x4 = (float)(visibleEnd / (double)timeline.GetTimeGraph().Zoom);

                using (var highlightPaint = new SKPaint() { Style = SKPaintStyle.Fill, Color = new SKColor(0, 0, 100) })
                {
                    if (x1 < x2)
                        canvas.DrawRect(new SKRect(x1, x2, x1 + height * trackHeight, x1 + height * trackHeight), highlightPaint);

                    if (x3 < x4)
                        canvas.DrawRect(new SKRect(x3, x4, x3 + height * trackHeight, x4 + height * trackHeight), highlightPaint);
                }
            }

            // Draw item over window
            if (player != null)
            {
                // When a player exists, the model's preview time, clamped to at least 1, gets a
                // grey line separate from the red highlight line drawn last.
                long previewTime2 = Math.Max(1, this.MainWindowModel.PreviewTime);
                float previewPos3 = (float)((previewTime2 - (timeline.GetTimeGraph().Begin + startVisibleTime)) / (double)timeline.GetTimeGraph().Zoom);

                using (var timelineItemPaint = new SKPaint() { Style = SKPaintStyle.Stroke, Color = new SKColor(190, 190, 190), StrokeWidth = 1 })
                {
                    canvas.DrawLine(new SKPoint(previewPos3, 0), new SKPoint(previewPos3, (float)rect.Height), timelineItemPaint);
                }
            }
            using (var linePaint = new SKPaint() { Style = SKPaintStyle.Stroke, Color = new SKColor(255, 0, 0), StrokeWidth = 1 })
            {
                canvas.DrawLine(new SKPoint(previewPos, 0), new SKPoint(previewPos, (float)rect.Height), linePaint);
            }
            canvas.Restore();
            return true;
        }
    }

    /// <summary>
    /// Removes the cached thumbnail for the event's scene, so the next DrawEffect call fetches
    /// SmallPreviewImage again. A scene that is not cached is left as it is.
    /// </summary>
    public void ResetPreview(TimelineEvent ev)
    {
        if (scenesPreviews.ContainsKey(ev.Effect.Scene))
        {
            scenesPreviews.Remove(ev.Effect.Scene);
        }
    }

    /// <summary>
    /// Draws given effect on given rectangle. 
    /// </summary>
    private void DrawEffect(TimelineEvent ev, SKCanvas canvas, SKRect rect, float eventWidth)
    {
        int trackHeight = AppContext.WESettings.TrackHeight;
        SKBitmap effectImage = null;

        // Thumbnails are cached per scene in scenesPreviews on first use. Non-scene effects and
        // scenes without a small preview image return without drawing. They are looked up again on
        // later frames, because nothing is cached for them.
        if (!scenesPreviews.ContainsKey(ev.Effect.Scene))
        {
            // Get image
            if (ev.Effect is SceneEffect)
            {
                SceneEffect se = (SceneEffect)ev.Effect;
                effectImage = se.Scene.SmallPreviewImage;
            }
            if (effectImage == null)
            {
                return;
            }
            scenesPreviews.Add(ev.Effect.Scene, effectImage);
        }

        effectImage = scenesPreviews[ev.Effect.Scene];

        using (var eventBrush = new SKPaint() { Style = SKPaintStyle.Fill, Color = new SKColor(255, 0, 0) })
        {
            // The bitmap is stretched into rect. The name follows 2 px right of the box, with its
            // baseline half a track height below the box top. It is drawn only if its measured
            // width ends before eventWidth, the event's right-edge pixel.
            canvas.DrawBitmap(effectImage, rect, eventBrush);

            if (ev.Effect is SceneEffect)
            {
                SceneEffect se = ev.Effect as SceneEffect;

                eventBrush.TextSize = 11f;
                eventBrush.IsAntialias = true;
                eventBrush.Color = new SKColor(255, 255, 255, 255);
                eventBrush.Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

                string name1 = se.Name;
                float x;
                float y;
                SKRect bounds = new SKRect();
                eventBrush.MeasureText(name1, ref bounds);
                x = rect.Right + 2f;
                y = rect.Top + trackHeight / 2f;

                if (x + bounds.Width < eventWidth)
                {
                    canvas.DrawText(name1, x, y, eventBrush);
                }
            }
        }
    }

    /// <summary>
    /// Draws the scene name 7 px in from the box's left edge, with the same baseline and fit test
    /// as DrawEffect. Events whose effect is not a SceneEffect get no label.
    /// </summary>
    private void DrawSceneName(TimelineEvent ev, SKCanvas canvas, SKRect rect, float eventWidth)
    {
        int trackHeight = AppContext.WESettings.TrackHeight;

        using (var eventBrush = new SKPaint() { Style = SKPaintStyle.Fill, Color = new SKColor(255, 0, 0) })
        {
            if (ev.Effect is SceneEffect)
            {
                SceneEffect se = ev.Effect as SceneEffect;

                eventBrush.TextSize = 11f;
                eventBrush.IsAntialias = true;
                eventBrush.Color = new SKColor(255, 255, 255, 255);
                eventBrush.Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

                string name1 = se.Name;
                float x;
                float y;
                SKRect bounds = new SKRect();
                eventBrush.MeasureText(name1, ref bounds);
                x = rect.Left + 7f;
                y = rect.Top + trackHeight / 2f;

                if (x + bounds.Width < eventWidth)
                {
                    canvas.DrawText(name1, x, y, eventBrush);
                }
            }
        }
    }


    /// <summary>
    /// Returns content-local pixel rectangles of the events that are at least partly visible, keyed
    /// by event. The result is empty when there is no timeline or editor. The mapping matches Draw,
    /// except the right edge keeps the full end without the one-pixel gap, and rows without events
    /// are skipped.
    /// </summary>
    public Dictionary<TimelineEvent, SKRect> GetVisibleEventBounds(Timeline timeline)
    {
        Dictionary<TimelineEvent, SKRect> eventBounds = new Dictionary<TimelineEvent, SKRect>();
        
        if (timeline == null || timelineEditor == null)
            return eventBounds;

        int trackHeight = AppContext.WESettings.TrackHeight;
        long startTime = timeline.GetTimeGraph().Begin + startVisibleTime;
        int zoom = timeline.GetTimeGraph().Zoom;
        int height = timeline.GetLines().Count;
        Rect rect = ContentRect;

        for (int i = 0; i < height; i++)
        {
            if (timeline.GetLines().Count > i)
            {
                EventLine timelineLine = timeline.GetLines()[i];
                if (timelineLine.GetEvents().Count != 0)
                {
                    float top = timelineEditor.ConvertY(i * trackHeight);
                    float bottom = timelineEditor.ConvertY((i + 1) * trackHeight);

                    foreach (var ev in timelineLine.GetEvents())
                    {
                        // Calculate event position and width
                        float pos1 = (ev.Time - startTime) / zoom;
                        // Both edges are measured from the first visible time, Begin plus
                        // startVisibleTime, so 0 is the content's left edge.
                        float pos2 = (ev.Time + ev.Duration - startTime) / zoom;

                        // Skip events outside the visible area
                        if (pos2 < 0 || rect.Width < pos1)
                        {
                            continue;
                        }

                        float actualTop = Math.Min(top, bottom);
                        float actualBottom = Math.Max(top, bottom);

                        // Add event bounds to dictionary
                        eventBounds[ev] = new SKRect(pos1, actualTop, pos2, actualBottom);
                    }
                }
            }
        }

        return eventBounds;
    }
    /// <summary>
    /// Describes the timeline view as nested string-keyed dictionaries. It holds panel rectangles
    /// in MainWindow coordinates, time and zoom state, per-track row extents, visible scene events
    /// and summary counts. The result is empty when the timeline, editor or MainWindow is missing.
    /// </summary>
    public Dictionary<string, object> GetTimelineViewport(Timeline timeline)
    {
        Dictionary<string, object> result = new Dictionary<string, object>();

        if (timeline == null || timelineEditor == null)
            return result;

        // Получаем глобальные координаты MainPanel
        var parentSize = MainWindow;
        if (parentSize == null) return result;

        // TranslatePoint gives this control's origin in MainWindow coordinates, or null when no
        // position can be found. A null result falls back to 0, and panel rectangles are then
        // reported relative to this control.
        var globalPosition = this.TranslatePoint(new Point(0, 0), parentSize);
        float globalX = (float)(globalPosition?.X ?? 0);
        float globalY = (float)(globalPosition?.Y ?? 0);

        int trackHeight = AppContext.WESettings.TrackHeight;
        long startTime = timeline.GetTimeGraph().Begin + startVisibleTime;
        int zoom = timeline.GetTimeGraph().Zoom;
        int height = timeline.GetLines().Count;

        // Основные viewport данные с глобальными координатами (БЕЗ TotalTime)
        result["viewport"] = new Dictionary<string, object>
        {
          { "main_panel", new Dictionary<string, object>
            {
                { "x", (int)(globalX + MainPanel.Bounds.X) },
                { "y", (int)(globalY + MainPanel.Bounds.Y) },
                { "width", (int)MainPanel.Bounds.Width },
                { "height", (int)MainPanel.Bounds.Height }
            }
          },
          { "top_panel", new Dictionary<string, object>
            {
                { "x", (int)(globalX + TopPanel.Bounds.Left) },
                { "y", (int)(globalY + TopPanel.Bounds.Top) },
                { "width", (int)TopPanel.Bounds.Width },
                { "height", (int)TopPanel.Bounds.Height }
            }
          },
          { "left_panel", new Dictionary<string, object>
            {
                { "x", (int)(globalX + LeftPanel.Bounds.Left) },
                { "y", (int)(globalY + LeftPanel.Bounds.Top) },
                { "width", (int)LeftPanel.Bounds.Width },
                { "height", (int)LeftPanel.Bounds.Height }
            }
          },
          { "time_pos", startTime },
          { "visible_start_time", startVisibleTime },
          { "zoom", zoom }
        };

        // Информация о треках
        var tracks = new List<Dictionary<string, object>>();
        // Tracks report raw ConvertY values as y_start and y_end, which may come in either order,
        // and their absolute difference as height. Rows are listed even when they hold no events.
        for (int i = 0; i < height; i++)
        {
            if (timeline.GetLines().Count > i)
            {
                EventLine timelineLine = timeline.GetLines()[i];
                float top = timelineEditor.ConvertY(i * trackHeight);
                float bottom = timelineEditor.ConvertY((i + 1) * trackHeight);

                var trackInfo = new Dictionary<string, object>
                {
                    { "index", i },
                    { "y_start", top },
                    { "y_end", bottom },
                    { "height", Math.Abs(bottom - top) },
                    { "event_count", timelineLine.GetEvents().Count }
                };

                tracks.Add(trackInfo);
            }
        }
        result["tracks"] = tracks;

        // НОВОЕ: Получаем границы всех событий
        var eventBounds = GetVisibleEventBounds(timeline);
        var eventsData = new Dictionary<string, object>();
        // Only scene events are reported, keyed by scene and bank index. Events sharing one scene
        // address overwrite each other, so the last in iteration order wins. Their bounds stay in
        // content-local pixels, unlike the panel rectangles.
        foreach (var kvp in eventBounds)
        {
            var ev = kvp.Key;
            var bounds = kvp.Value;

            if (ev.Effect is SceneEffect)                
            {
                SceneEffect se = (SceneEffect)ev.Effect;
                var address = se.SceneAddress;
                // Создаем ключ для события (можно использовать Scene ID или другой уникальный идентификатор)
                string eventKey = $"scene:{address.SceneIndex},bank:{address.BankIndex}";
                eventsData[eventKey] = new Dictionary<string, object>
                {
                    { "x", bounds.Left },
                    { "y", bounds.Top },
                    { "width", bounds.Right - bounds.Left },
                    { "height", bounds.Bottom - bounds.Top }
                };
            }
        }
        result["events"] = eventsData;

        // Дополнительная информация
        result["metadata"] = new Dictionary<string, object>
        {
          { "duration", timeline.GetDuration() },
          { "markers_count", timeline.GetMarkers().Count },
          { "lines_count", timeline.GetLines().Count },
          { "total_events", timeline.GetTimelineEvents().Count },
          { "highlight_time", timeline.GetTimeGraph().HighlightTime },
          { "line_pos_y", timeline.GetTimeGraph().ScrollValue }
        };

        return result;
    }

    /// <summary>
    /// Moves a proposed start time on line newLineIndex past any event it falls inside. On success
    /// it writes the adjusted time back through refNewTime and returns true. It returns false,
    /// leaving refNewTime untouched, when the time still falls inside an event. Only the start
    /// point is tested, and the tests are strict, so a time equal to an event's start or end counts
    /// as free.
    /// </summary>
    private bool ProcessCollision(ref long refNewTime, int newDuration, int newLineIndex)
    {
        long originalTime = refNewTime;
        long newTime = originalTime;

        // Сначала проверяем канал, в котором планируется разместить событие
        for (int lineIndex = 0; lineIndex < timeline.GetLines().Count; lineIndex++)
        {
            // Every line is walked, but only events on the target line can move the time. Each
            // event is checked once in list order, so moving into an event already passed is not
            // caught in this pass.
            var lineIndexL = timeline.GetLines()[lineIndex];

            foreach (var ev in lineIndexL.GetEvents())
            {
                long evStart = ev.Time;
                long evEnd = ev.Time + ev.Duration;

                // Проверяем коллизии только в целевом канале
                if (lineIndex == newLineIndex)
                {
                    // Если новое время попадает внутрь существующего события, сдвигаем его на конец события
                    if (evStart < newTime && newTime < evEnd)
                    {
                        newTime = evEnd;
                    }
                }
            }
        }

        // Проверяем, не осталось ли пересечения нового тайминга с событиями целевого канала
        for (int i = 0; i < timeline.GetLines().Count; i++)
        {
            // This second pass catches that case. For events [150,300) then [100,200) and start
            // 120, the first pass skips the first event and moves to 200. This pass then finds 200
            // inside [150,300) and rejects it.
            var line = timeline.GetLines()[i];

            foreach (var ev in line.GetEvents())
            {
                long evStart = ev.Time;
                long evEnd = ev.Time + ev.Duration;

                if (i == newLineIndex)
                {
                    if (evStart < newTime && newTime < evEnd)
                    {
                        // Коллизия найдена
                        return false;
                    }
                }
            }
        }

        refNewTime = newTime;
        return true;
    }

    /// <summary>
    /// Collects the effect of each selected event, in the order SelectedEvents yields them, and
    /// hands the list to the timeline editor's Copy.
    /// </summary>
    public void Copy()
    {
        List<EffectBase> shownEvents = new List<EffectBase>();

        var events = this.MainWindowModel.SelectedEvents;
        foreach (var e in events)
        {
            shownEvents.Add(e.Effect);
        }
        timelineEditor.Copy(shownEvents);
    }

    /// <summary>
    /// Builds the same effect list as Copy and hands it to the editor's Cut instead.
    /// </summary>
    public void Cut()
    {
        List<EffectBase> shownEvents = new List<EffectBase>();

        var events = this.MainWindowModel.SelectedEvents;
        foreach (var e in events)
        {
            shownEvents.Add(e.Effect);
        }
        timelineEditor.Cut(shownEvents);
    }
}
