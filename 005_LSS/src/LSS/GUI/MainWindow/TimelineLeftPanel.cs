/*
 * Draws and handles the numbered strip to the left of the timeline's tracks, plus an extra row
 * under the last track that adds a new line when clicked. MouseMove turns the pointer's y into a
 * row index and stores it, and Draw reads that index to paint the hover highlight and to color the
 * add row, so both must use the same row mapping. Row L covers content y from L*TrackHeight to
 * (L+1)*TrackHeight and shows label L+1, and row number Tracks.Count is the add row. MouseDown and
 * MouseMove do nothing outside edit mode.
 */
using FenbeRa.SystemUtils;
using SkiaSharp;


namespace LSS.GUI.MainWindow
{
    public class TimelineLeftPanel
    {
        /// <summary>
        /// Owning control; it supplies the panel sizes, the Editor used for y conversion and the
        /// track menu state.
        /// </summary>
        TimelineUC timelineUC;

        /// <summary>
        /// Row the highlight is drawn at, -1 for none. Unlike highlightedLine it survives
        /// MouseLeave, so Draw can still place the highlight while the track menu is open.
        /// </summary>
        int lastHighlightedLine = -1;
        /// <summary>
        /// Row under the pointer, -1 for none; Draw highlights only when this is set or the track
        /// menu is open.
        /// </summary>
        int highlightedLine = -1;
        /// <summary>
        /// When true, MouseLeave keeps the current hover row.
        /// </summary>
        bool contextMenuIsOpened = false;

        public TimelineLeftPanel(TimelineUC timelineUC)
        { this.timelineUC = timelineUC; }

        /// <summary>
        /// SKRect takes left, top, right, bottom: the strip spans x 0 to LeftPanelWidth and starts
        /// below the top panel. With no owner it is an empty rect.
        /// </summary>
        public SKRect Bounds
        {
            get
            {
                if (timelineUC == null) return new SKRect(0, 0, 0, 0);
                return new SKRect
                    (
                    0,
                    (float)timelineUC.TopPanelHeight,
                    (float)timelineUC.LeftPanelWidth,
                    (float)((int)timelineUC.Bounds.Height - timelineUC.TopPanelHeight)
                    );
            }
        }

        public int LastHighlightedLine
        {
            get
            {
                return lastHighlightedLine;
            }
        }

        /// <summary>
        /// Drops both the hover row and the remembered row, so nothing is highlighted until the
        /// next MouseMove.
        /// </summary>
        public void ClearHightlightLines()
        {
            highlightedLine = -1;
            lastHighlightedLine = -1;
        }

        public void MouseDown
            (
            Timeline timeline, 
            double mouseX,
            double mouseY, 
            bool isRightButtonPressed,
            bool isCtrlPressed,
            bool isShiftPressed)
        {
            // Only a left click in edit mode can add a line.
            if (!ApplicationController.GetInstance().Context.EditMode)
                return;

            if (isRightButtonPressed)
                return;

            var editor = timelineUC.Editor;
            int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;

            // InvConvertY maps the screen y back to content y, and integer division picks the row;
            // with TrackHeight 20, content y 45 gives row 2.
            int line = editor.InvConvertY((int)mouseY) / trackHeight;

            // Only the add row, just after the last track, reacts to a click; clicks on track rows
            // do nothing here.
            if (line == timeline.GetTracks().Count)
            { 
                ShowSelection selection;
                Timeline.TryGetSelection(out selection, timeline);
                // Selecting the timeline and inserting a line at index Count run as one composite
                // command labelled "Add new line".
                ApplicationController.GetInstance().ExecuteCommand
                (
                    new CompositeCommand
                    (
                        new SelectTimelineCommand(timeline),
                        new InsertTimelineLineCommand(selection, timeline.GetTracks().Count),
                        true, 
                        "Add new line"
                    ),
                    ActionKind.None,
                    true,
                    false
                );
            }
        }

        public void MouseMove(
            Timeline timeline, 
            double mouseX,
            double mouseY,
            bool isRightButtonPressed, 
            bool isCtrlPressed,
            bool isShiftPressed)
        {
            if (!ApplicationController.GetInstance().Context.EditMode)
                return;

            var editor = timelineUC.Editor;

            int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;

            // Same row mapping as MouseDown, so the highlight matches the row a click would hit.
            int line = editor.InvConvertY((int)mouseY) / trackHeight;

            // Count is included so the add row can be highlighted; rows outside 0..Count clear
            // both indices.
            if (line >= 0 && line <= timeline.GetTracks().Count)
            {
                highlightedLine = line;
                lastHighlightedLine = line;
            }
            else
            {
                highlightedLine = -1;
                lastHighlightedLine = -1;
            }
        }

        public void MouseUp(
            Timeline timeline, 
            double mouseX,
            double mouse,
            bool isRightButtonPressed, 
            bool isCtrlPressed,
            bool isShiftPressedY)
        {
        }

        /// <summary>
        /// Clears only the hover row, so the highlight goes away unless the track menu is open;
        /// nothing changes while contextMenuIsOpened is set.
        /// </summary>
        public void MouseLeave(Timeline timeline)
        {
            if (contextMenuIsOpened)
                return;

            highlightedLine = -1;
        }
        
        public void Draw(SKCanvas canvas, Timeline timeline, MainWindowModel windowModel)
        {
            // The whole paint runs under the shared read lock, so the track count read several
            // times below stays the same.
            using (LockManager.Instance.ReadLock())
            {
                if (timeline == null) return;
                var renderer = timelineUC.Editor;
                if (renderer == null) return;

                bool highlightTrack = highlightedLine != -1 || timelineUC.TrackMenu.IsOpen;

                var bounds = Bounds;
                var trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
                int firstVisibleTrackIndex;
                int lastVisibleTrackIndex;

                // With PrioritizeTopLayers every label from 1 to Count is tried; otherwise only
                // rows in the scrolled range. Example: StartYOffset 100, TrackHeight 20, content
                // height 200 gives labels 5 to min(15, Count).
                if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
                {
                    firstVisibleTrackIndex = 1;
                    lastVisibleTrackIndex = timeline.GetTracks().Count;
                }
                else
                {
                    firstVisibleTrackIndex =
                    System.Math.Max(1, timeline.GetState().StartYOffset / trackHeight);

                    lastVisibleTrackIndex =
                        System.Math.Min((timeline.GetState().StartYOffset +
                        (int)timelineUC.ContentRect.Height) / trackHeight, timeline.GetTracks().Count);
                }

                // The strip is painted two pixels narrower than the panel bounds.
                float width = bounds.Width - 2;

                using (var backgroundPaint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        Color = SKColors.Black
                    })
                    canvas.DrawRect(0, 0, (float)width, (float)bounds.Height, backgroundPaint);

                if (highlightTrack)
                {
                    using (var paint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        Color = new SKColor(64, 64, 64),
                        IsAntialias = true
                    })
                    {
                        // Min and Max keep the rect valid whichever way ConvertY orders the two
                        // edges.
                        float y0 = renderer.ConvertY(lastHighlightedLine * trackHeight);
                        float y1 = renderer.ConvertY((lastHighlightedLine + 1) * trackHeight);
                        var rect = new SKRect(0, System.MathF.Min(y0, y1), width - 1, System.MathF.Max(y0, y1));
                        int defultRadius = 3;
                        canvas.DrawRoundRect(rect, defultRadius, defultRadius, paint);
                    }
                }

                using (var paint = new SKPaint())
                {
                    paint.TextSize = 12;
                    paint.IsAntialias = true;
                    paint.Color = new SKColor(196, 196, 196);
                    var testBounds = new SKRect();
                    // Measuring "50" gives the width of a two-digit label, used to center every
                    // number.
                    paint.MeasureText("50", ref testBounds);
                    int numberWidth = (int)testBounds.Width + (int)testBounds.Left;
                    int numberHeight = (int)testBounds.Height;

                    for (int i = firstVisibleTrackIndex; i <= lastVisibleTrackIndex; i++)
                    {
                        string number = i.ToString();
                        // One-digit labels use half that width; with width 48 and numberWidth 14,
                        // "7" gets x 20 and "12" gets x 17.
                        int x = i < 10 ? (int)(width - numberWidth / 2) / 2 : (int)(width - numberWidth) / 2;
                        // niy0 is the upper screen edge of the row that shows label i; the label
                        // is drawn only when that row's midpoint falls inside the panel height.
                        int niy0 = System.Math.Min(renderer.ConvertY(i * trackHeight), renderer.ConvertY((i - 1) * trackHeight));
                        // The baseline is the row center plus half the text height, which roughly
                        // centers the digits vertically.
                        int y = renderer.ConvertY(i * trackHeight - trackHeight / 2) + numberHeight / 2;

                        if (niy0 + trackHeight / 2 >= 0 && bounds.Height >= niy0 + trackHeight / 2)
                            canvas.DrawText(number, x, y, paint);
                    }
                }

                // In edit mode the add row is filled, brighter when it is the remembered hover
                // row.
                if (ApplicationController.GetInstance().Context.EditMode)
                {
                    using(var paint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        Color = lastHighlightedLine == timeline.GetTracks().Count ? 
                        new SKColor(255, 255, 255) : new SKColor(220, 220, 220),
                        IsAntialias = true
                    })
                    {
                        float y0 = renderer.ConvertY(timeline.GetTracks().Count * trackHeight);
                        float y1 = renderer.ConvertY((timeline.GetTracks().Count + 1) * trackHeight);
                        var rect = new SKRect(0, System.MathF.Min(y0, y1),
                            width - 1, System.MathF.Max(y0, y1));
                        int defultRadius = 3;
                        canvas.DrawRoundRect(rect, defultRadius, defultRadius, paint);
                    }
                }

                // The "+" is centered horizontally and vertically in the add row, in black.
                using (var paint = new SKPaint())
                {
                    paint.TextSize = 20;
                    paint.StrokeWidth = 4;
                    paint.IsAntialias = true;
                    paint.Color = new SKColor(0, 0, 0);
                    var testBounds = new SKRect();
                    paint.MeasureText("+", ref testBounds);
                    int numberWidth = (int)testBounds.Width + (int)testBounds.Left;
                    int numberHeight = (int)testBounds.Height;
                    int x = (int)(width - numberWidth) / 2;
                    int y = renderer.ConvertY((timeline.GetTracks().Count + 1) * trackHeight - trackHeight / 2) + numberHeight / 2;

                    canvas.DrawText("+", x, y, paint);
                }
            }
        }
    }
}
