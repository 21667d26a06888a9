/*
 * Draws the time ruler above a timeline and handles input on it. The ruler shows tick marks with
 * time labels, marker flags, the playhead triangle and, when enabled, handles at the two ends of
 * the timeline's range. Draw turns a time into a pixel with (time - now) / Ratio, where now is the
 * state's StartTime plus the owner's VisibleTime. The mouse handlers do the reverse with (mouseX -
 * LeftPanelWidth) * Ratio + now. MouseDown decides what a press captures, the two MouseMove
 * overloads carry the drag or the hover highlight, and MouseUp ends the drag with remember set to
 * true and clears the capture flags. While the pointer is outside the control horizontally, a 20
 * ms timer scrolls the view from the last stored mouseX, and most state changes end in
 * RedrawTimeline.
 */
namespace LSS.GUI.MainWindow
{
    using Avalonia.Input;
    using Avalonia;
    using LSS;
    using LSS.GUI.Timelines;
    using SkiaSharp;
    using System.Collections.Generic;
    using System;
    using System.Timers;

    /// <summary>
    /// Keeps the ruler's interaction state between calls: hover and capture flags, the highlighted
    /// marker index, the last pointer x and the Ctrl state, all shared by the mouse handlers, Draw
    /// and the timer handler.
    /// </summary>
    public class TimelineTopPanel
    {
        /// <summary>
        /// The scroll timer is subscribed here but not started. Only the private MouseMove starts
        /// it, when the pointer leaves the control's width.
        /// </summary>
        public TimelineTopPanel(TimelineUC timelineUC)
        {
            this.timelineUC = timelineUC;
            outsideMovingTimer.Elapsed += OutsideMovingTimer_Elapsed;
        }
        #region fields, constructors, properties, and methods
        /// <summary>
        /// Set by a left press on empty ruler space. While it is set, the private MouseMove drags
        /// the current time with the pointer. MouseDown clears it at its start and MouseUp clears
        /// it.
        /// </summary>
        private bool highlightTimeCaptured;
        /// <summary>
        /// Hover flags for the left and right range handles. The public MouseMove sets them, and
        /// Draw reads them only to choose each handle's color.
        /// </summary>
        private bool highlightedControlLeft;
        private bool highlightedControlRight;
        /// <summary>
        /// Set when a left press lands on a range handle. The private MouseMove and the timer
        /// handler then move that range edge. MouseDown and MouseUp clear them.
        /// </summary>
        private bool capturedControlLeft;
        private bool capturedControlRight;
        /// <summary>
        /// KeyDown and KeyUp keep this flag. It is XORed with the grid setting wherever a time may
        /// be snapped.
        /// </summary>
        private bool ctrlIsDown;
        private bool mouseIsPressed;
        private TimelineUC timelineUC;
        /// <summary>
        /// Interval of 20 ms with AutoReset, so while enabled it fires about 50 times a second.
        /// OutsideMovingTimer_Elapsed derives its scroll step from this Interval.
        /// </summary>
        private readonly System.Timers.Timer outsideMovingTimer = new System.Timers.Timer(20.0) { AutoReset = true, };
        /// <summary>
        /// Last pointer x in owner-control coordinates. The timer handler reads it on every tick,
        /// and MouseUp resets it to 0.
        /// </summary>
        private double mouseX = -1.0;
        /// <summary>
        /// Index into timeline.GetMarkers() of the marker drawn white, or -1 for none.
        /// </summary>
        private int higlightedMarker = -1;
        /// <summary>
        /// Ruler area inside the owner control, starting after the left panel. SKRect takes left,
        /// top, right and bottom, so the third argument is a right edge. With an owner width of
        /// 1000 and a left panel of 200, the rect spans 200 to 800 and its Width is 600. Without an
        /// owner it returns an empty rect.
        /// </summary>
        public SKRect Bounds
        {
            get
            {
                if (timelineUC == null)
                    return new SKRect(0, 0, 0, 0);
                return new SKRect((float)timelineUC.LeftPanelWidth, 0, (float)(timelineUC.Bounds.Width - timelineUC.LeftPanelWidth), (float)timelineUC.TopPanelHeight);
            }
        }
        /// <summary>
        /// Draws in a space whose x origin is the ruler's left edge: the background starts at 0 and
        /// no x adds LeftPanelWidth. Layers go back to front: background, fixed range band, ticks,
        /// marker outlines, marker heads, playhead, then range handles.
        /// </summary>
        public void Draw(SKCanvas canvas, Timeline timeline, MainWindowModel windowModel)
        {
            float x1 = 0, y1 = 0, x2 = 0, y2 = 0, x = 0, y = 0;

            SKRect bounds = Bounds;

            using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColors.Black })
                canvas.DrawRect(0, 0, (float)bounds.Width, (float)bounds.Height, paint);

            // The black background is painted even when there is no timeline, and nothing else is
            // drawn then.
            if (timeline == null) return;

            // Always 0 here. Every x coordinate adds it as a pixel offset.
            var shiftx = 0f;

            long currentx;
            // start is the Ratio in time units per pixel, and now is the time at the ruler's left
            // edge. A time t maps to x = (t - now) / start using long division, so x is truncated
            // to a whole pixel before it becomes a float.
            long start = timeline.GetState().Ratio, now =
                timeline.GetState().StartTime + timelineUC.VisibleTime;

            // Time span covered by the ruler width, used as the limit of the tick loop. For
            // example, a width of 600 at ratio 10 gives 6000.
            long maxx = (long)bounds.Width * start;

            long snapResolution = timelineUC.GetSnapResolution();
            long maxY = (long)bounds.Height;

            // Size unit for the marker flags, the playhead and the range handles, taken from the
            // last opened window's context.
            float pointSize = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext.DrawingPointSize;

            // When the duration cannot change automatically, the span from GetRangeStart to
            // GetRangeEnd is shaded in translucent red. The shading covers the bottom 1.5 point
            // sizes of the strip.
            if (!timelineUC.CanAutoChangingDuration)
            {
                x1 = (-now + timeline.GetRangeStart()) / start + shiftx;
                y1 = (float)Bounds.Height - pointSize * 3 / 2;
                
                x2 = (-now + timeline.GetRangeEnd()) / start + shiftx;
                y2 = (float)Bounds.Height;

                using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor(0xFF, 0x00, 0, 90) })
                    canvas.DrawRect(x1, y1, x2 - x1, y2 - y1, paint);
            }

            // currentx is a time offset from the left edge. Starting at -now % snapResolution
            // lines ticks up with multiples of the snap resolution. With now 2500 and snap 1000 it
            // starts at -500, which is the tick for absolute time 2000, just left of the edge. C#
            // keeps the sign of the dividend, so with now -2500 it starts at 500, the tick for
            // -2000.
            for (currentx = -now % snapResolution; currentx < maxx; currentx += snapResolution)
            {
                // Tick length depends on the absolute time currentx + now. Multiples of 20 snaps
                // get a line from 10% of the height plus a label. Other multiples of 10 snaps get
                // a line from 50%. All other ticks get a short line from 90%. With snap 100, time
                // 2000 gets a label, 1000 a medium line and 1100 a short one.
                if ((currentx + now) % (snapResolution * 10) == 0)
                {
                    if ((currentx + now) % (snapResolution * 20) == 0)
                    {
                        using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1, Color = new SKColor(0xC4, 0xC4, 0xC4) })
                            canvas.DrawLine(new SKPoint(currentx / start + shiftx, maxY * 0.1f), new SKPoint(currentx / start + shiftx, maxY), paint);

                        using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor(0xC4, 0xC4, 0xC4), TextSize = 12, IsAntialias = true })
                        {
                            // Labels treat times as milliseconds and show minutes, seconds and
                            // milliseconds. Times before zero take this branch, which prefixes a
                            // minus sign to the text.
                            if (currentx + now < 0)
                            {
                                long minutes = -(long)Math.Floor(-(currentx + now) / 60000.0f),
                                    seconds = (long)Math.Floor(-(currentx + now) / 1000.0f) - minutes * 60,
                                    millies = -(currentx + now) - minutes * 60 * 1000 - seconds * 1000;

                                if (-minutes >= 100)
                                    canvas.DrawText($"-{minutes:D2}:{seconds:D2}:{millies:D3}", currentx / start + 4 + shiftx, maxY * 0.2f + 6, paint);
                                else
                                    canvas.DrawText($"-{minutes:D2}:{seconds:D2}:{millies:D3}", currentx / start + 4 + shiftx, maxY * 0.2f + 6, paint);
                            }
                            else
                            {
                                // For time 65500: minutes = 1, seconds = 65 - 60 = 5 and millies =
                                // 65500 - 60000 - 5000 = 500. It is drawn as 01:05:500, 4 px right
                                // of the tick.
                                long minutes = (long)Math.Floor((currentx + now) / 60000.0f),
                                    seconds = (long)Math.Floor((currentx + now) / 1000.0f) - minutes * 60,
                                    millies = currentx + now - minutes * 60 * 1000 - seconds * 1000;
                                
                                if (minutes >= 100)
                                    canvas.DrawText($"{minutes:D2}:{seconds:D2}:{millies:D3}", currentx / start + 4 + shiftx, maxY * 0.2f + 6, paint);
                                else
                                    canvas.DrawText($"{minutes:D2}:{seconds:D2}:{millies:D3}", currentx / start + 4 + shiftx, maxY * 0.2f + 6, paint);
                            }
                        }
                    }
                    else
                    {
                        using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1, Color = new SKColor(0xC4, 0xC4, 0xC4) })
                            canvas.DrawLine(new SKPoint(currentx / start + shiftx, maxY * 0.5f), new SKPoint(currentx / start + shiftx, maxY), paint);
                    }
                }
                else
                {
                    using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = 1, Color = new SKColor(0xC4, 0xC4, 0xC4) })
                        canvas.DrawLine(new SKPoint(currentx / start + shiftx, maxY * 0.9f), new SKPoint(currentx / start + shiftx, maxY), paint);
                }
            }

            // The first marker pass strokes each flag's outline. The head is 4/3 point size wide
            // and a quarter point size tall, starting 3/4 point size from the top, and a vertical
            // line runs to the bottom. Since x2 equals x1, the two vertical segments coincide.
            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke })
            {
                List<long> markers = timeline.GetMarkers();
                for (int i = 0; i < markers.Count; i++)
                {
                    long marker = markers[i];
                    x1 = (marker - now) / start + shiftx;
                    y1 = pointSize * 3 / 4;
                    x2 = x1;
                    y2 = (float)Bounds.Height;

                    // The highlighted marker is white and the rest are red. The fill pass below
                    // uses the same rule, so each outline matches its head.
                    if (higlightedMarker == i)
                        paint.Color = SKColors.White;
                    else 
                        paint.Color = SKColors.Red;

                    // using var disposes each path at the end of its loop iteration.
                    using var path = new SKPath();
                    
                    path.MoveTo(x1 - (pointSize * 2 / 3), y1);
                    path.LineTo(x1 - (pointSize * 2 / 3), y1 + pointSize / 4);
                    path.LineTo(x1, y1 + pointSize /4);
                    path.LineTo(x1, y2);
                    path.LineTo(x2, y2);
                    path.LineTo(x2, y1 + pointSize /4);
                    path.LineTo(x1 + (pointSize * 2 / 3), y1 + pointSize / 4);
                    path.LineTo(x1 + (pointSize * 2 / 3), y1);
                    path.Close();
                    canvas.DrawPath(path, paint);
                }
            }

            // The second pass fills only the head rectangle of each flag, over the outline drawn
            // above.
            using (var paint = new SKPaint { Style = SKPaintStyle.Fill })
            {
                List<long> marks = timeline.GetMarkers();
                for (int i = 0; i < marks.Count; i++)
                {
                    long mark = marks[i];
                    x = (mark - now) / start + shiftx;
                    y = pointSize * 3 / 4;
                    x2 = x;
                    y2 = (float)Bounds.Height;

                    if (higlightedMarker == i)
                        paint.Color = SKColors.White;
                    else
                        paint.Color = SKColors.Red;

                    using var path = new SKPath();
                    
                    path.MoveTo(x - (pointSize * 2 / 3), y);
                    path.LineTo(x - (pointSize * 2 / 3), y + pointSize / 4);
                    path.LineTo(x + (pointSize * 2 / 3), y + pointSize / 4);
                    path.LineTo(x + (pointSize * 2 / 3), y);
                    path.Close();
                    canvas.DrawPath(path, paint);
                }
            }

            // The playhead is drawn at CurrentTime, but never at a time below VisibleTime. When
            // VisibleTime is greater, VisibleTime is used.
            long visibleTime = timelineUC.VisibleTime <= timeline.GetState().CurrentTime ? timeline.GetState().CurrentTime : timelineUC.VisibleTime;

            // Playhead triangle: its base is 4/3 point size wide at height pointSize, and it
            // points down to the bottom edge at the playhead's x.
            x1 = (visibleTime - now) / start + shiftx - pointSize * 2f / 3;
            y1 = pointSize;

            x2 = (visibleTime - now) / start + shiftx + pointSize * 2f / 3;
            y2 = pointSize;

            x = (visibleTime - now) / start + shiftx;
            y = (float)Bounds.Height;

            using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColors.Red, IsAntialias = true })
            {
                using var path = new SKPath();
                path.MoveTo(x1, y1);
                path.LineTo(x2, y2);
                path.LineTo(x, y);
                path.Close();
                canvas.DrawPath(path, paint);
            }

            // The same antialiased path is stroked after the fill, outlining the triangle in the
            // same red.
            using (var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Red, IsAntialias = true })
            {
                using var path = new SKPath();
                path.MoveTo(x1, y1);
                path.LineTo(x2, y2);
                path.LineTo(x, y);
                path.Close();
                canvas.DrawPath(path, paint);
            }

            bool canCustomChangingDuration = timelineUC.CanCustomChangingDuration;

            
            // Range handles are drawn only when the duration may be changed by hand. They sit in
            // the same bottom 1.5 point sizes as the shaded band.
            if (canCustomChangingDuration)
            {
                x1 = (-now + timeline.GetRangeStart()) / start + shiftx;
                y1 = (float)Bounds.Height - pointSize * 3 / 2;
                
                x2 = (-now + timeline.GetRangeEnd()) / start + shiftx;
                y2 = (float)Bounds.Height;

                // x is reused here as a 2 px inset that keeps each handle's base off the top and
                // bottom of its area.
                x = 2;
                // The left handle's tip is at the range start at mid-height, and its base is half
                // a point size to the right. The right handle mirrors it at the range end.
                var x11 = x1 + shiftx;
                var x12 = x1 + pointSize / 2;
                var x21 = x2 - pointSize / 2 + shiftx;
                var x22 = x2 + shiftx;

                // Red while hovered or captured, white otherwise.
                using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = highlightedControlLeft || capturedControlLeft ? SKColors.Red : SKColors.White, IsAntialias = true })
                {
                    using var path = new SKPath();
                    path.MoveTo(x11, (y1 + y2) / 2);
                    path.LineTo(x12, y1 + x);
                    path.LineTo(x12, y2 - x);
                    path.Close();
                    canvas.DrawPath(path, paint);
                }

                using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = highlightedControlRight || capturedControlRight ? SKColors.Red : SKColors.White, IsAntialias = true })
                {
                    using var path = new SKPath();
                    path.MoveTo(x22, (y1 + y2) / 2);
                    path.LineTo(x21, y1 + x);
                    path.LineTo(x21, y2 - x);
                    // This path is not closed, but a fill closes open contours, so it shows as a
                    // triangle like the left handle.
                    canvas.DrawPath(path, paint);
                }
            }

        }
        /// <summary>
        /// Mouse coordinates are in owner-control space, so marker and handle positions add
        /// LeftPanelWidth. A press first clears any capture left from an earlier drag. Snapping
        /// reads the ctrlIsDown field.
        /// </summary>
        public void MouseDown(double mouseX, double mouseY, bool rightButtonIsDown, bool isCtrlPressed, bool isShiftPressed)
        {   
            mouseIsPressed = true;
            SKRect bounds = Bounds;
            Timeline timeline = timelineUC.Timeline;
            TimelinePlayer timelinePlayer = ApplicationController.GetInstance().Context.GetTimelinePlayer(timeline);
            MainWindow mainWindow = ApplicationController.GetInstance().Context.MainOpenedWindow;
            long start = timeline.GetState().Ratio,
                now = timeline.GetState().StartTime + timelineUC.VisibleTime;
            double leftShift = (double)timelineUC.LeftPanelWidth;

            double sensitiveness = timelineUC.WindowContext.MouseSensitive;

            this.mouseX = mouseX;
            highlightTimeCaptured = false;
            capturedControlLeft = false;
            capturedControlRight = false;

            // A right press edits markers. It does nothing unless the timeline has a show.
            if (rightButtonIsDown)
            {
                if (timeline.GetShow() != null)
                {
                    // The selected effect found here is passed to the marker commands below.
                    Timeline.TryGetSelection(out var selectedEffect, timeline);
                    start = timeline.GetState().Ratio;
                    now = timeline.GetState().StartTime + timelineUC.VisibleTime;
                    List<long> makers = timelineUC.Timeline.GetMarkers();
                    for (int i = 0; i < makers.Count; i++)
                    {
                        long t = makers[i];
                        // A marker is hit when the pointer is within sensitiveness / 4 on either
                        // side of its x and inside the strip's height. With MouseSensitive 8, that
                        // zone is 2 px each way.
                        double x = (-now + t) / start + leftShift;
                        double y1 = 0;
                        double y2 = bounds.Height;
                        double xx1 = x - sensitiveness / 4;
                        double xx2 = x + sensitiveness / 4;
                        if (xx1 <= mouseX && mouseX <= xx2 && y1 <= mouseY && mouseY <= y2)
                        {
                            higlightedMarker = -1;
                            // If this timeline is not the active one, the marker command is
                            // wrapped in one CompositeCommand. That command first selects the
                            // timeline and clears the effect selection. Otherwise
                            // SelectEffectCommand runs alone.
                            if (mainWindow.MainWindowModel.ActiveTimeline != timeline)
                                ApplicationController.GetInstance().ExecuteCommand(
                                                       new CompositeCommand(new SceneSelector(-1, 0, false, true, false),
                                                                            new SelectTimelineCommand(timelineUC.Timeline),
                                                                            new SelectEffectsAction((Effect)null),
                                                                            new SelectEffectCommand(selectedEffect, i),
                                                                            true, "Unselect effect"),
                                                       ActionKind.None, true, false);
                            else
                                ApplicationController.GetInstance().ExecuteCommand(new SelectEffectCommand(selectedEffect, i), ActionKind.None, true, false);
                            // Returning here keeps a hit marker from also getting a new marker at
                            // the pointer below.
                            return;
                        }
                    }

                    // No marker was hit, so the pointer position becomes the time of a new marker.
                    // The pointer offset is cast to long before multiplying, which drops the
                    // fractional pixel. With leftShift 200, mouseX 250.7, ratio 10 and now 1000,
                    // this gives 1500.
                    long currentTime = (long)(mouseX - leftShift) * start + now;

                    // Snapping applies when exactly one of Ctrl and the grid setting is on. Grid
                    // on without Ctrl snaps, grid on with Ctrl does not, and Ctrl alone snaps.
                    if (ctrlIsDown ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                        currentTime = timelineUC.GetSnapTime(currentTime);

                    // Highlights index makers.Count, one past the last existing marker, before the
                    // marker action runs.
                    higlightedMarker = makers.Count;

                    if (mainWindow.MainWindowModel.ActiveTimeline != timeline)
                        ApplicationController.GetInstance().ExecuteCommand(
                                               new CompositeCommand(new SceneSelector(-1, 0, false, true, false),
                                                                    new SelectTimelineCommand(timelineUC.Timeline),
                                                                    new SelectEffectsAction((Effect)null),
                                                                    new TimelineMarkerAction(selectedEffect, currentTime),
                                                                    true, "Unselect effect"),
                                               ActionKind.None, true, false);
                    else
                        ApplicationController.GetInstance().ExecuteCommand(new TimelineMarkerAction(selectedEffect, currentTime), ActionKind.None, true, false);
                }
            }
            else
            {
                // A left press first makes this timeline the active one if it is not already.
                if (mainWindow.MainWindowModel.ActiveTimeline != timeline)
                    ApplicationController.GetInstance().ExecuteCommand(
                                               new CompositeCommand(new SceneSelector(-1, 0, false, true, false),
                                                                    new SelectTimelineCommand(timelineUC.Timeline),
                                                                    new SelectEffectsAction((Effect)null),
                                                                    true, "Unselect effect"),
                                               ActionKind.None, true, false);

                // The marker highlight is cleared here and is set again only if this press hits a
                // marker.
                higlightedMarker = -1;
        
                Timeline.TryGetSelection(out var selectedEffect, timeline);
                List<long> makers = timelineUC.Timeline.GetMarkers();
                for (int i = 0; i < makers.Count; i++)
                {
                    long t = makers[i];
                    double x = (-now + t) / start + leftShift;
                    double y1 = 0;
                    double y2 = bounds.Height;
                    double xx1 = x - sensitiveness / 4;
                    double xx2 = x + sensitiveness / 4;
                    // Clicking a marker jumps the current time to it. The preview moves only when
                    // playback is not running. When it is running, the show is stopped at t after
                    // the sample is played.
                    if (xx1 <= mouseX && mouseX <= xx2 && y1 <= mouseY && mouseY <= y2)
                    {
                        if (!timelinePlayer.IsPlaying)
                        {
                            ApplicationController.GetInstance().
                            RenderingMachine.Context.GetPreviewModel().SetRenderedTimeline(timelineUC.Timeline);
                            ApplicationController.GetInstance().
                            RenderingMachine.Context.GetPreviewModel().SetTime(t);
                            timelineUC.MainWindowModel.PreviewTime = t;
                        }
                        // Each path in this class that moves the current time also resets the
                        // range start to 0 first.
                        timeline.SetRangeStart(0);
                        timeline.GetState().CurrentTime = t;
                        timelinePlayer.PlaySample(t);
                        timelineUC.UpdatePlayerControls();
                        if (timelinePlayer.IsPlaying)
                        {
                            ApplicationController.GetInstance().ExecuteCommand(new StopShowAction(t, true), ActionKind.None, true, false);
                        }
                        higlightedMarker = i;
                        // The redraw is skipped while the scroll timer runs, because the timer
                        // handler redraws on each of its ticks.
                        if (!outsideMovingTimer.Enabled)
                            RedrawTimeline();
                        return;
                    }
                }

                // Each handle's hit zone is sensitiveness / 2 wide, from x11 to x12 on the left
                // and from x21 to x22 on the right. The left zone is tested first, so it wins
                // where the two zones overlap.
                if (timelineUC.CanCustomChangingDuration)
                {
                    double x1 = (-now + timeline.GetRangeStart()) / start + leftShift;
                    double y1 = 0;
                    
                    double x2 = (-now + timeline.GetRangeEnd()) / start + leftShift;
                    double y2 = bounds.Height;

                    double x11 = x1 + leftShift;
                    double x12 = x1 + sensitiveness / 2 + leftShift;
                    double x21 = x2 - sensitiveness / 2 + leftShift;
                    double x22 = x2 + leftShift;

                    if (x11 <= mouseX && mouseX <= x12 && y1 <= mouseY && mouseY <= y2)
                    {
                        // The private MouseMove is called right after capturing, so the edge moves
                        // to the press position without waiting for the first move event.
                        capturedControlLeft = true;
                        MouseMove(mouseX, false, ctrlIsDown);
                        return;
                    }
                    else if (x21 <= mouseX && mouseX <= x22 && y1 <= mouseY && mouseY <= y2)
                    {
                        capturedControlRight = true;
                        MouseMove(mouseX, false, ctrlIsDown);
                        return;
                    }
                }

                // A press on empty ruler space scrubs. Here the cast comes after the multiply, so
                // mouseX 250.7 with the values above gives 1507.
                long currentTime = (long)((mouseX - leftShift) * start + now);

                if (ctrlIsDown ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                    currentTime = timelineUC.GetSnapTime(currentTime);

                if (!timelinePlayer.IsPlaying)
                {
                    ApplicationController.GetInstance().
                    RenderingMachine.Context.GetPreviewModel().SetRenderedTimeline(timelineUC.Timeline);
                    ApplicationController.GetInstance().
                    RenderingMachine.Context.GetPreviewModel().SetTime(currentTime);
                    timelineUC.MainWindowModel.PreviewTime = currentTime;
                }
                timeline.SetRangeStart(0);
                timeline.GetState().CurrentTime = currentTime;
                // Playback is stopped at the new time before PlaySample plays the sample there.
                if (timelinePlayer.IsPlaying)
                {
                    ApplicationController.GetInstance().ExecuteCommand(new StopShowAction(currentTime, true), ActionKind.None, true, false);
                }
                timelinePlayer.PlaySample(currentTime);
                timelineUC.UpdatePlayerControls();
                // From here until MouseUp, the private MouseMove drags the current time with the
                // pointer.
                highlightTimeCaptured = true;
                RedrawTimeline();
            }
        }
        /// <summary>
        /// Runs a drag step first through the private overload, with remember false. Only when
        /// nothing is captured does it go on to hover highlighting of the range handles and
        /// markers.
        /// </summary>
        public void MouseMove(double mouseX, double mouseY, bool rightButtonIsDown, bool isCtrlPressed, bool isShiftPressed)
        {
            SKRect bounds = Bounds;
            double leftShift = (double)timelineUC.LeftPanelWidth;

            double sensitiveness = timelineUC.WindowContext.MouseSensitive;
            
            this.mouseX = mouseX;
            highlightedControlLeft = false;
            highlightedControlRight = false;

            Timeline timeline = timelineUC.Timeline;
            long start = timeline.GetState().Ratio,
                now = timeline.GetState().StartTime + timelineUC.VisibleTime;
            // A drag is in progress, so the hover highlight is cleared instead of updated.
            if (MouseMove(mouseX, false, ctrlIsDown))
            {
                higlightedMarker = -1;
                return;
            }

            // Uses the same hit zones as MouseDown. Hovering a handle clears the marker highlight,
            // so only one element is highlighted.
            if (timelineUC.CanCustomChangingDuration)
            {
                double x1 = (-now + timeline.GetRangeStart()) / start + leftShift;
                double y1 = 0;
                
                double x2 = (-now + timeline.GetRangeEnd()) / start + leftShift;
                double y2 = bounds.Height;

                double x11 = x1 + leftShift;
                double x12 = x1 + sensitiveness / 2 + leftShift;
                double x21 = x2 - sensitiveness / 2 + leftShift;
                double x22 = x2 + leftShift;

                if (x11 <= mouseX && mouseX <= x12 && y1 <= mouseY && mouseY <= y2)
                {
                    higlightedMarker = -1;
                    highlightedControlLeft = true;
                    RedrawTimeline();
                    return;
                }
                else if (x21 <= mouseX && mouseX <= x22 && y1 <= mouseY && mouseY <= y2)
                {
                    higlightedMarker = -1;
                    highlightedControlRight = true;
                    RedrawTimeline();
                    return;
                }
                // No handle is hovered. The redraw removes a handle highlight left from the
                // previous move, since both flags were reset above. The markers are tested next.
                RedrawTimeline();
            } 

            // Hover uses the same ±sensitiveness / 4 zone and order as a left click, so the white
            // marker is the one a click would hit.
            List<long> makers = timelineUC.Timeline.GetMarkers();
            for (int i = 0; i < makers.Count; i++)
            {
                long t = makers[i];
                double x = (-now + t) / start + leftShift;
                double y1 = 0;
                double y2 = bounds.Height;
                double xx1 = x - sensitiveness / 4;
                double xx2 = x + sensitiveness / 4;
                if (xx1 <= mouseX && mouseX <= xx2 && y1 <= mouseY && mouseY <= y2)
                {
                    higlightedMarker =  i;
                    RedrawTimeline();
                    return;
                }
            }

            // Redraws only when the highlight actually changes, not on every move over empty
            // space.
            if (higlightedMarker != -1)
            {
                higlightedMarker =  -1;

                RedrawTimeline();
            }
        }
        /// <summary>
        /// The final private MouseMove passes remember true. PlaySample is skipped, and a handle
        /// drag's AdjustDurationCommand runs with that flag. Then every capture is released and the
        /// scroll timer is stopped.
        /// </summary>
        public void MouseUp(double mouseX, double mouseY, bool rightButtonIsDown, bool isCtrlPressed, bool isShiftPressed)
        {
            MouseMove(mouseX, true, ctrlIsDown);

            this.mouseX = 0;
            highlightTimeCaptured = false;
            capturedControlLeft = false;
            capturedControlRight = false;

            if (outsideMovingTimer.Enabled)
                outsideMovingTimer.Stop();

            mouseIsPressed = false;
        }
        /// <summary>
        /// Only the marker highlight is cleared. The handle hover flags and any captures are left
        /// unchanged.
        /// </summary>
        public void MouseLeave()
        {
            if (higlightedMarker != -1)
            {
                higlightedMarker = -1;
                RedrawTimeline();
            }
        }
        /// <summary>
        /// Applies one drag step for whatever MouseDown captured. It returns true when something
        /// was captured, and false lets the caller treat the move as a hover. On every call,
        /// captured or not, it may also start or stop the scroll timer.
        /// </summary>
        bool MouseMove(double mouseX, bool remember, bool ctrlIsDown)
        {
            WindowContext windowContext = timelineUC.WindowContext;
            Timeline timeline = timelineUC.Timeline;
            TimelinePlayer timelinePlayer = ApplicationController.GetInstance().Context.GetTimelinePlayer(timeline);
            double leftShift = timelineUC.LeftPanelWidth;
            // currentTime is the pointer time, capped at maxTime (the time at the strip's right
            // edge) and raised to at least VisibleTime. With leftShift 200, ratio 10, now 1000 and
            // width 600, mouseX 900 gives 8000, which is capped to 7000.
            long start = timeline.GetState().Ratio,
                now = timeline.GetState().StartTime + timelineUC.VisibleTime,
                currentTime = (long)((mouseX - leftShift) * start) + now,
                visibleTime = timelineUC.VisibleTime, 
                maxTime = (long)((double)Bounds.Width * start) + now;

            if (maxTime < currentTime)
                currentTime = maxTime;

            if (currentTime < visibleTime)
                currentTime = visibleTime;

            if (currentTime < timelineUC.VisibleTime)
                currentTime = timelineUC.VisibleTime;

            Rect rect = timelineUC.Bounds;

            // Only x is checked, against the owner control's full width. Leaving it on either side
            // starts the timer, and coming back stops it. The Enabled checks make Start and Stop
            // run only when that changes.
            var locationPoint = new Rect(0, 0, rect.Width, 1).Contains(new Point(mouseX, 0));
            if (outsideMovingTimer.Enabled)
            {
                if (locationPoint) 
                    outsideMovingTimer.Stop();
            }
            else
            {
                if (!locationPoint)
                    outsideMovingTimer.Start();
            }

            // Dragging the playhead: snap the time, move the preview unless playing, and set the
            // current time. A sample plays only on moves before the mouse is released.
            if (highlightTimeCaptured)
            {

                if (ctrlIsDown ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                    currentTime = timelineUC.GetSnapTime(currentTime);

                if (!timelinePlayer.IsPlaying)
                {
                    ApplicationController.GetInstance().
                    RenderingMachine.Context.GetPreviewModel().SetRenderedTimeline(timelineUC.Timeline);
                    ApplicationController.GetInstance().
                    RenderingMachine.Context.GetPreviewModel().SetTime(currentTime);
                    timelineUC.MainWindowModel.PreviewTime = currentTime;
                }
                timeline.SetRangeStart(0);
                timeline.GetState().CurrentTime = currentTime;
                if (!remember) timelinePlayer.PlaySample(currentTime);
                timelineUC.UpdatePlayerControls();
                                
                if (!outsideMovingTimer.Enabled)
                    RedrawTimeline();

                return true;
            }
            else if (capturedControlLeft)
            {

                // Left handle drag: the time is snapped, then kept at or below the range end so
                // the start cannot pass it.
                if (ctrlIsDown ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                    currentTime = timelineUC.GetSnapTime(currentTime);

                
                if (timeline.GetRangeEnd() < currentTime)
                    currentTime = timeline.GetRangeEnd();

                if (!timelinePlayer.IsPlaying)
                {
                    ApplicationController.GetInstance().
                    RenderingMachine.Context.GetPreviewModel().SetRenderedTimeline(timelineUC.Timeline);
                    ApplicationController.GetInstance().
                    RenderingMachine.Context.GetPreviewModel().SetTime(currentTime);
                    timelineUC.MainWindowModel.PreviewTime = currentTime;
                }
                timeline.SetRangeStart(0);
                timeline.GetState().CurrentTime = currentTime;
                if (!remember) timelinePlayer.PlaySample(currentTime);
                timelineUC.UpdatePlayerControls();

                Timeline.TryGetSelection(out var selectedEffect, timeline);
                // AdjustDurationCommand receives the new time in the start position and -1 in the
                // end position, and the right-handle branch swaps them. remember is passed as
                // ExecuteCommand's second argument, so only the call from MouseUp passes true.
                windowContext.ExecuteCommand(new AdjustDurationCommand(selectedEffect, currentTime, -1),
                                             remember); 

                RedrawTimeline();

                return true;
            }
            else if (capturedControlRight)
            {

                if (ctrlIsDown ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                    currentTime = timelineUC.GetSnapTime(currentTime);

                // Right handle drag: the time is kept at or above the range start.
                if (currentTime < timeline.GetRangeStart()) currentTime = timeline.GetRangeStart();
                        
                if (!timelinePlayer.IsPlaying)
                {
                    ApplicationController.GetInstance().
                    RenderingMachine.Context.GetPreviewModel().SetRenderedTimeline(timelineUC.Timeline);
                    ApplicationController.GetInstance().
                    RenderingMachine.Context.GetPreviewModel().SetTime(currentTime);
                    timelineUC.MainWindowModel.PreviewTime = currentTime;
                }
                timeline.SetRangeStart(0);
                timeline.GetState().CurrentTime = currentTime;
                if (!remember) timelinePlayer.PlaySample(currentTime);
                timelineUC.UpdatePlayerControls();
                Timeline.TryGetSelection(out var selectedEffect, timeline);
                windowContext.ExecuteCommand(new AdjustDurationCommand(selectedEffect, -1, currentTime),
                                             remember);    
                RedrawTimeline();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing without an owner or a main window. Otherwise it redraws both the timeline
        /// and the previews, since the handlers here also move the preview time.
        /// </summary>
        protected void RedrawTimeline()
        {
            if (timelineUC == null) return;
            if (timelineUC.AppContext.MainWindow == null) return;

            MainWindow mainWindow = timelineUC.AppContext.MainWindow;
            mainWindow.RedrawTimeline();
            mainWindow.RedrawPreviews();
        }
        #endregion
        #region code
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread. Bounds is therefore read
        /// here, and the rest is posted to the UI dispatcher. The posted lambda reads mouseX,
        /// ctrlIsDown and the capture flags when it runs.
        /// </summary>
        public void OutsideMovingTimer_Elapsed(Object source, ElapsedEventArgs e)
        {
            var bounds = Bounds;
            UiDispatcher.Post2((state) =>
            {
                long ratio = timelineUC.Timeline.GetState().Ratio,
                    startTimeX = timelineUC.Timeline.GetState().StartTime + timelineUC.VisibleTime;

                Timeline timeline;

                // Ticks per second: 1000 / 20 = 50 at the field's interval.
                double freq = 1000 / (double)outsideMovingTimer.Interval;

                // shift scrolls the view by 0.75 of the visible span per second. With width 600
                // and ratio 10 the span is 6000, so each tick shifts round(0.75 * 6000 / 50) = 90,
                // which is 4500 per second.
                long startTime = timelineUC.Timeline.GetState().StartTime + timelineUC.VisibleTime,
                    startTime2 = startTime,
                    endTimeXAll = (long)bounds.Width * ratio + startTime,
                    currentTime = (long)mouseX * ratio + startTime,
                    shift = (long)Math.Round(0.75f * (endTimeXAll - startTime2) / freq);

                if (currentTime < timelineUC.VisibleTime) currentTime = timelineUC.VisibleTime;

                // Pointer left of the view: scroll back, but not below VisibleTime, and put the
                // current time at the new left edge. StartTime stores the edge time minus
                // VisibleTime, matching how now is built elsewhere. With the pointer inside the
                // view the tick returns without changes, and the timer keeps running.
                if (currentTime < startTime)
                {
                    startTimeX -= shift;
                    if (startTimeX < timelineUC.VisibleTime) startTimeX = timelineUC.VisibleTime;
                    currentTime = startTimeX;
                    timelineUC.Timeline.GetState().StartTime = startTimeX - timelineUC.VisibleTime;
                }
                else if (endTimeXAll < currentTime)
                {
                    // Pointer right of the view: scroll forward and put the current time at the
                    // new right edge.
                    startTimeX += shift;
                    timelineUC.Timeline.GetState().StartTime = startTimeX - timelineUC.VisibleTime;
                    currentTime = (long)bounds.Width * ratio + startTimeX;
                }
                else return;

                timeline = timelineUC.Timeline;
                TimelinePlayer timelinePlayer = ApplicationController.GetInstance().Context.GetTimelinePlayer(timeline);
                // This is the time at the new right edge. VisibleDuration only grows here, so
                // scrolling forward lengthens it to reach that edge.
                long endTime2ew = timelineUC.Timeline.GetState().StartTime +
                    timelineUC.VisibleTime + endTimeXAll - startTime2;

                if (timelineUC.VisibleDuration < endTime2ew)
                    timelineUC.VisibleDuration = endTime2ew;

                if (ctrlIsDown ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                    currentTime = timelineUC.GetSnapTime(currentTime);

                // If a range handle is held, its edge is set to the scrolled time. With nothing
                // captured, a tick still scrolls the view and moves the current time.
                if (capturedControlLeft) timeline.SetRangeStart(currentTime);
                else if (capturedControlRight) timeline.SetRangeEnd(currentTime);

                // Unlike the mouse paths, this moves the preview without checking IsPlaying.
                ApplicationController.GetInstance().RenderingMachine.Context.GetPreviewModel().SetRenderedTimeline(timelineUC.Timeline);
                ApplicationController.GetInstance().RenderingMachine.Context.GetPreviewModel().SetTime(currentTime);
                timelineUC.MainWindowModel.PreviewTime = currentTime;

                timeline.SetRangeStart(0);
                timeline.GetState().CurrentTime = currentTime;

                timelinePlayer.PlaySample(currentTime);
                timelineUC.UpdatePlayerControls();
                // The scroll position changed, so the horizontal scrollbar is refreshed along with
                // the player controls.
                timelineUC.UpdateHScrollbar();
                RedrawTimeline();
            }, null);
        }
        /// <summary>
        /// Either Ctrl key sets the flag, and other keys are ignored. KeyUp clears it for either
        /// key, so releasing one Ctrl while the other is still held clears it too.
        /// </summary>
        protected void KeyDown(Key key)
        {
            if (key == Key.LeftCtrl || key == Key.RightCtrl)
                ctrlIsDown = true; 
        }
        protected void KeyUp(Key key)
        {
            if (key == Key.LeftCtrl || key == Key.RightCtrl)
                ctrlIsDown = false;
        }
        #endregion
    }
}
