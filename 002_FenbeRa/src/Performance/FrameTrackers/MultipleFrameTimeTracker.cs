/*
 * Renders several FrameTimeTracker instances into one SkiaSharp image. Each tracker gets one
 * horizontal row below a top row that holds a black reference line, and each recorded point is
 * drawn as a vertical tick placed by its time. Reading PreviewBitmap triggers RefreshPreview,
 * which first rebuilds the earliest time per counter across all trackers when relative counter
 * times are on, then picks a time window, then draws each tracker's points that fall inside it.
 * The window comes from DrawLastXUs or else from the span of all trackers, and DrawFromPt and
 * DrawNumOfPoints can narrow it using indices into the first tracker. No locking happens here;
 * StaticTimeTrackers locks around its calls.
 */
using System.Collections.Generic;
using System.Linq;

using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;

using SkiaSharp;

namespace FenbeRa.Performance.FrameTrackers
{
    public class MultipleFrameTimeTracker
    {

        /// <summary>
        /// Wenn true, werden die Differenzzeiten von Punkten gleicher Zähler verglichen. Ansonsten
        /// nur die Vergangenheit
        /// </summary>
        private bool drawRelativeCounterTimes = false;
        public bool DrawRelativeCounterTimes
        {
            get
            {
                return drawRelativeCounterTimes;
            }

            set
            {
                drawRelativeCounterTimes = value;
            }
        }

        private long drawLastXUs;

        public MultipleFrameTimeTracker()
        {
            DrawRelativeCounterTimes = true;
        }

        private SKImage previewBitmap;
        /// <summary>
        /// Every read re-renders the whole image, so the cost of each access grows with the number
        /// of points.
        /// </summary>
        public SKImage PreviewBitmap
        {
            get
            {
                RefreshPreview();
                return previewBitmap;
            }
        }
        /// <summary>
        /// Image width in pixels; the visible time window is stretched across it.
        /// </summary>
        private int bitmapWidth = 60 * 40;

        public int BitmapWidth
        {
            get
            {
                return bitmapWidth;
            }

            set
            {
                bitmapWidth = value;
            }
        }

        /// <summary>
        /// Height of each row; the image holds one row per tracker plus the top row.
        /// </summary>
        private int lineHeight = 20 * 2;

        public int LineHeight
        {
            get
            {
                return lineHeight;
            }

            set
            {
                lineHeight = value;
            }
        }

        /// <summary>
        /// A point's colour is chosen by its counter modulo the array length, so counter 11 reuses
        /// the first colour.
        /// </summary>
        SKColor[] colors = new SKColor[] {
SKColors.Red,
SKColors.Blue,
SKColors.Purple,
SKColors.BlueViolet,
SKColors.Firebrick,
SKColors.Green,
SKColors.LightPink,
SKColors.SlateGray,
SKColors.Moccasin,
SKColors.ForestGreen,
SKColors.Plum

};


        private List<FrameTimeTracker> trackers = new List<FrameTimeTracker>();

        public List<FrameTimeTracker> Trackers
        {
            get
            {
                return trackers;
            }

            set
            {
                trackers = value;
            }
        }

        /// <summary>
        /// Die früheste Zeit aller Zeiten. Da die Zeiten monoton steigen, ist die erste
        /// Zeit jedes Trackers der frühste. Also wird auch der Minimum-Wert benötigt
        /// </summary>
        public long MinTime
        {
            // Returns long.MinValue when no tracker has any points.
            get
            {
                bool lbFirst = false;
                long lnMiN = long.MinValue;
                for (int i = 0; i < trackers.Count; i++)
                {
                    List<long> laTimes = trackers[i].Times;
                    if (laTimes.Count > 0)
                    {
                        if (lbFirst == false)
                        {
                            lnMiN = laTimes[0];
                            lbFirst = true;
                        }
                        else
                        {
                            if (laTimes[0] < lnMiN)
                            {
                                lnMiN = laTimes[0];
                            }
                        }
                    }
                }

                return lnMiN;
            }
        }

        public void AddTracker(FrameTimeTracker t)
        {
            trackers.Add(t);
        }
        /// <summary>
        /// Index into the first tracker's points where the drawn window starts; values of 0 or
        /// below leave the window unnarrowed.
        /// </summary>
        private int drawFromPt = -1;

        public int DrawFromPt
        {
            get
            {
                return drawFromPt;
            }

            set
            {
                drawFromPt = value;
            }
        }

        /// <summary>
        /// Number of points, counted from DrawFromPt, that the window spans; values of 0 or below
        /// disable narrowing.
        /// </summary>
        private int drawNumOfPoints = -1;

        public int DrawNumOfPoints
        {
            get
            {
                return drawNumOfPoints;
            }

            set
            {
                drawNumOfPoints = value;
            }
        }

        /// <summary>
        /// When above zero, the window is this many microseconds ending at the first tracker's last
        /// point, instead of the span of all trackers.
        /// </summary>
        public long DrawLastXUs
        {
            get
            {
                return drawLastXUs;
            }

            set
            {
                drawLastXUs = value;
            }
        }

        /// <summary>
        /// Sets the window to the last numOfPts points of one tracker; e.g. 100 points and numOfPts
        /// 60 give DrawFromPt 40. An index outside the tracker list leaves the settings unchanged.
        /// </summary>
        public void DrawLastNumberOfPts(int numOfPts, int trackerIndex = 0)
        {
            if (!Arrays.IsInArrayRange(trackerIndex, trackers))
            {
                return;
            }

            DrawFromPt = trackers[trackerIndex].TickPoints.Count - numOfPts;
            if (DrawFromPt < 0)
            {
                DrawFromPt = 0;
            }

            DrawNumOfPoints = numOfPts;
        }
        private void RefreshPreview()
        {
            if (DrawRelativeCounterTimes == true)
            {
                RefreshCounterStartTimes();
            }


            int i;
            int laTrI;
            List<FrameTimeTracker.TickPoint> laTi;
            SKCanvas canvas;

            long ctMin, ctMax;
            float lnY;
            using SKSurface sf = SKSurface.Create(new SKImageInfo(BitmapWidth, LineHeight * (trackers.Count + 1)));
            canvas = sf.Canvas;

            canvas.Clear(SKColors.White);

            // A blank snapshot is stored first, so every early return below still leaves a white
            // image of the right size in PreviewBitmap.
            previewBitmap = sf.Snapshot();

            if (trackers.Count == 0)
            {
                return;
            }

            // Nullinie 
            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Stroke;
                paint.Color = SKColors.Black;
                // The reference line runs through the middle of the top row, which no tracker
                // uses.
                canvas.DrawLine(new SKPoint(0, LineHeight / 2), new SKPoint(BitmapWidth, LineHeight / 2), paint);
            }

            ctMin = long.MinValue;
            ctMax = long.MaxValue;

            if (DrawLastXUs > 0)
            {
                if (trackers.Count == 0)
                {
                    return;
                }

                // The window is tied to the first tracker only; the other trackers are placed on
                // the same time axis relative to it.
                ctMax = trackers[0].TickPoints.Last().TimeUs;
                ctMin = ctMax - DrawLastXUs;
            }
            else
            {
                if (GetTimeRange(out ctMin, out ctMax) == false)
                {
                    return;
                }

                // Equal bounds would make the x scaling below divide by zero, so nothing is drawn.
                if (ctMin == ctMax)
                {
                    return;
                }
            }
            // Narrowing applies only when DrawFromPt is above 0, and each bound is replaced only
            // if its index exists. With 100 points, DrawFromPt 40 and 60 points, the start becomes
            // Times[40]; index 100 is out of range, so the end stays unchanged.
            if (DrawFromPt > 0 && DrawNumOfPoints > 0)
            {
                if (DrawFromPt < trackers[0].Times.Count)
                {
                    ctMin = trackers[0].Times[DrawFromPt];
                }

                if (DrawFromPt + DrawNumOfPoints < trackers[0].Times.Count)
                {
                    ctMax = trackers[0].Times[DrawFromPt + DrawNumOfPoints];
                }
            }


            for (laTrI = 0; laTrI < trackers.Count; laTrI++)
            {
                laTi = trackers[laTrI].TickPoints;
                // Row centres sit one LineHeight apart below the top row: with LineHeight 40,
                // tracker 0 is centred at y 60 and tracker 1 at y 100.
                lnY = LineHeight / 2 + (1 + laTrI) * LineHeight;

                using (SKPaint paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Stroke;
                    paint.Color = SKColors.Black;
                    canvas.DrawText(trackers[laTrI].Name, new SKPoint(5, lnY - 20), paint);
                }

                // Starts at 1 because Durations[i - 1] is the gap ending at point i, so the first
                // point of each tracker is never drawn.
                for (i = 1; i < laTi.Count; i++)
                {
                    long lnT = laTi[i].TimeUs;
                    // Durations are in microseconds; dividing by 1000 prints milliseconds, so
                    // 16667 becomes 16.667.
                    float lnPixD = trackers[laTrI].Durations[i - 1] / 1000.0f;

                    float lnPixDY;
                    lnPixDY = lnY - LineHeight / 2;

                    // Relative mode needs at least two counters. A point later than its counter's
                    // earliest time shows the time since that start and moves its number 9 pixels
                    // down. The point that opened the counter instead shows the gap to the
                    // previous counter's start, if that counter exists.
                    if (DrawRelativeCounterTimes && counterStartTimes.Count > 1)
                    {
                        if (counterStartTimes.ContainsKey(laTi[i].Counter))
                        {
                            if (lnT != counterStartTimes[laTi[i].Counter])
                            {
                                lnPixD = (float)(lnT - counterStartTimes[laTi[i].Counter]) / (float)1000f;
                                lnPixDY += 9;
                            }
                            else
                            {
                                if (counterStartTimes.ContainsKey(laTi[i].Counter - 1))
                                {
                                    lnPixD = (float)(counterStartTimes[laTi[i].Counter] - counterStartTimes[laTi[i].Counter - 1]) / (float)1000f;
                                }

                            }
                        }

                    }


                    // Maps time linearly onto the window: ctMin 0, ctMax 1,000,000 and a point at
                    // 250,000 give 0.25, which is x = 600 on the default 2400-pixel width. Points
                    // outside the window are skipped.
                    float lnRelX = (float)(lnT - ctMin) / (float)(ctMax - ctMin);
                    if (MathUtils.IsInRange(lnRelX, 0, 1) == true)
                    {
                        float lnPix = lnRelX * BitmapWidth;


                        using (SKPaint paint = new SKPaint())
                        {
                            paint.Style = SKPaintStyle.Stroke;
                            paint.Color = colors[laTi[i].Counter % colors.Length];
                            canvas.DrawLine(new SKPoint(lnPix, lnY - 10), new SKPoint(lnPix, lnY + 10), paint);
                        }

                        using (SKPaint paint = new SKPaint())
                        {
                            paint.Style = SKPaintStyle.Fill;
                            paint.Color = colors[laTi[i].Counter % colors.Length];

                            if (trackers[laTrI].DrawNumbers == true)
                            {
                                canvas.DrawText($"{lnPixD}", new SKPoint(lnPix, lnPixDY), paint);
                            }

                            if (trackers[laTrI].DrawText == true && !string.IsNullOrEmpty(laTi[i].Text))
                            {
                                canvas.DrawText($"{laTi[i].Text}", new SKPoint(lnPix, lnY), paint);
                            }

                        }
                    }

                }
            }

            // Taken again after drawing, replacing the blank snapshot.
            previewBitmap = sf.Snapshot();
        }

        /// <summary>
        /// Fills counterStartTimes with the earliest time seen for each counter value across all
        /// trackers, so a counter raised in every tracker at once gets one common start.
        /// </summary>
        private void RefreshCounterStartTimes()
        {

            counterStartTimes.Clear();


            for (int laTrI = 0; laTrI < trackers.Count; laTrI++)
            {
                FrameTimeTracker laTracker = trackers[laTrI];

                for (int laTiI = 0; laTiI < laTracker.TickPoints.Count; laTiI++)
                {
                    FrameTimeTracker.TickPoint laTi = laTracker.TickPoints[laTiI];

                    if (counterStartTimes.ContainsKey(laTi.Counter))
                    {
                        if (counterStartTimes[laTi.Counter] > laTi.TimeUs)
                        {
                            counterStartTimes[laTi.Counter] = laTi.TimeUs;
                        }
                    }
                    else
                    {
                        counterStartTimes.Add(laTi.Counter, laTi.TimeUs);
                    }
                }
            }
        }

        private Dictionary<int, long> counterStartTimes = new Dictionary<int, long>();

        /// <summary>
        /// Takes the earliest first time and the latest last time over all trackers that have
        /// points. When none has any, it returns false and leaves the long.MinValue and
        /// long.MaxValue defaults.
        /// </summary>
        private bool GetTimeRange(out long ctMin, out long ctMax)
        {
            ctMin = long.MinValue;
            ctMax = long.MaxValue;

            bool lbSet = false;

            for (int i = 0; i < trackers.Count; i++)
            {
                List<long> laTimes = trackers[i].Times;
                if (laTimes.Count > 0)
                {
                    if (lbSet == false)
                    {
                        ctMin = laTimes[0];
                        ctMax = laTimes.Last();
                        lbSet = true;
                    }
                    else
                    {
                        if (laTimes[0] < ctMin)
                        {
                            ctMin = laTimes[0];
                        }

                        if (laTimes.Last() > ctMax)
                        {
                            ctMax = laTimes.Last();
                        }
                    }
                }
            }

            return lbSet;
        }
    }
}
