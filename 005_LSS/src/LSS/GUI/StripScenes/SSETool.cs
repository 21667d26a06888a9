/*
 * Provides the shared base for the strip scene editor's tools: hit-testing of strip points, end
 * points, Bezier handles and whole segments under the mouse, drawing of selection handles,
 * direction arrows and the jumps between segments, plus bounding-box and rectangle-selection
 * helpers. A tool gets its window and editor contexts through SetContexts, and every hit test and
 * drawing call reads them, so that call must come before any of them. Hit tests take mouse
 * coordinates in model space, compare squared distances against point positions, and only at the
 * end accept the nearest match if it lies within half of a tolerance. That tolerance is derived
 * from the context's MouseSensitive value scaled by the shared point-size coefficient. Drawing
 * goes the other way, projecting model points to screen through the editor control before painting
 * on a Skia canvas. Input and drawing methods are virtual no-ops or minimal defaults for
 * subclasses to override.
 */
using Avalonia;
using Avalonia.Input;
using LSS;
using FenbeRa.Bezier;
using FenbeRa.Mathematics;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LSS.GUI.StripScenes
{
    /// <summary>
    /// Base tool of the strip scene editor; subclasses override the virtual mouse, key, drag and
    /// draw hooks and use the protected hit-test helpers, which all read the contexts set by
    /// SetContexts.
    /// </summary>
    public class SSETool
    {
        /// <summary> Edit the strip viz </summary>
        protected WindowContext context;
        /// <summary>
        /// Editor-level context; supplies the editor window, the colours, the 1-pixel width and the
        /// conversion of mouse sensitivity into model units.
        /// </summary>
        protected SSEContext editorContext;
        /// <summary>
        /// Editor control taken from editorContext.EditorWindow in SetContexts; used for projection
        /// to screen and as the holder of the cursor.
        /// </summary>
        protected StripSceneEditorUC editorUC;

        /// <summary>
        /// Number of samples passed to Segment.ConvertToPoints when a segment's curves are
        /// flattened for bounds and rectangle-selection tests.
        /// </summary>
        public const int DEFAULT_BEZIER_POINTS_COUNT = 32;

        /// <summary>
        /// Nine values: None plus the eight handles of a rectangle, numbered down the left column
        /// (1 to 3), then top and bottom (4, 5), then down the right column (6 to 8).
        /// </summary>
        public enum CapturedRectPoint : uint
        {
            None = 0,
            LeftTop = 1,
            Left = 2,
            LeftBottom = 3,
            Top = 4,
            Bottom = 5,
            RightTop = 6,
            Right = 7,
            RightBottom = 8
        }

        /// <summary>
        /// Shared by all tools: scales both the hit-test tolerance and the drawn point size, so
        /// changing it changes both how large handles look and how close the mouse must be.
        /// </summary>
        protected static float s_pointSizeCoef = 0.8f;

        /// <summary>
        /// Strip passed as highlighted to the draw methods; the base tool highlights nothing.
        /// </summary>
        public virtual LedStrip HighlightedStrip => null;

        public SSETool()
            : base()
        {
            // editorUC is still null at construction, so this assignment goes through the setter's
            // null guard and has no effect on any control.
            Cursor = Cursor.Default;
        }

        /// <summary>
        /// Clears both contexts; editorUC keeps its value, so SetContexts must run again before hit
        /// tests or drawing use the contexts.
        /// </summary>
        public virtual void OnInit()
        { 
            editorContext = null;
            context = null;
        }

        /// <summary>
        /// Same reset as OnInit: both contexts become null while editorUC is left as it is.
        /// </summary>
        public virtual void OnDeinit()
        {
            context = null;
            editorContext = null;
        }

        public virtual void Activate()
        {
        }

        public virtual void Unactivate()
        {
        }


        /// <summary>
        /// Cursor shown over the editor; it is stored on the editor control, not in the tool.
        /// </summary>
        public Cursor Cursor
        {
            get
            {
                // Before SetContexts has supplied the editor control, the default cursor is
                // reported.
                return editorUC is null ? Cursor.Default : editorUC.Cursor;
            }

            // Without an editor control the new cursor is dropped and not remembered for later.
            protected set
            {
                if (editorUC is { })
                    editorUC.Cursor = value;
            }
        }

        public WindowContext GetContext()
        {
            return context;
        }

        public SSEContext GetEditorContext()
        {
            return editorContext;
        }

        /// <summary>
        /// Must be called before any hit test or draw method, since they dereference both contexts
        /// and editorUC; editorContext must be non-null here because EditorWindow is read from it.
        /// </summary>
        public void SetContexts(WindowContext context, SSEContext editorContext)
        {
            this.context = context;
            this.editorContext = editorContext;
            editorUC = editorContext.EditorWindow;
        }

        /// <summary>
        /// Cohen-Sutherland style region code: one bit per side of the rectangle, OR-ed together,
        /// so a point outside a corner carries two bits and 0 means inside.
        /// </summary>
        public enum OutCode : uint
        {
            CS_INSIDE = 0,  // 0000
            CS_LEFT = 1,    // 0001
            CS_RIGHT = 2,   // 0010
            CS_BOTTOM = 4,  // 0100
            CS_TOP = 8      // 1000
        };

        /// <summary>
        /// Tests whether the point at pointAddr lies strictly inside a circle of radius indent / 2
        /// around (x, y), with both sides kept squared to avoid a square root.
        /// </summary>
        protected bool IsPointOnMousePos(PointAddress pointAddr, float x, float y)
        {
            BezierPt pt = ApplicationController.GetInstance().Context.Workspace.GetPointByAddr(pointAddr);
            // The mouse sensitivity is converted into model units by the editor window and then
            // scaled; for example a converted 10 gives indent 8, so the hit radius is 4.
            float indent = (float)editorContext.EditorWindow.ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            // Radius squared: with indent 8 this is 4 * 4 = 16, compared against the squared
            // distance.
            float delta = indent / 2 * (indent / 2);
            float dist = MathUtils.DistPow2(pt.Main.X, pt.Main.Y, x, y);
            return dist < delta;
        }

        /// <summary>
        /// Returns the address of the point nearest to (x, y) among all points of all segments of
        /// the strip, or an empty address when the strip is null or the nearest point is not within
        /// half the tolerance.
        /// </summary>
        protected PointAddress GetPointByMousePos(LedStrip strip, float x, float y, PointAddress ignorePointAddr)
        {
            float minDist;

            if (strip is null)
                return PointAddress.Empty();

            // Position of the strip in the workspace's strip list; it becomes the first part of
            // the returned address and is -1 if the strip is not in that list.
            int index = ApplicationController.GetInstance().Context.
                        WEStrips.LEDStrips.IndexOf(strip);

            minDist = float.MaxValue;
            PointAddress minDistPointAddr = PointAddress.Empty();

            int i, cnt;

            List<Segment> animCollection = strip.Segments;

            for (i = 0, cnt = animCollection.Count; i < cnt; i++)
            {
                Segment strAnim = animCollection[i];

                List<BezierPt> strPts = strAnim.Points;

                int j;
                int cntk;
                for (j = 0, cntk = strPts.Count; j < cntk; j++)
                {
                    BezierPt strPoint = strPts[j];
                    // A point is skipped only when both the ignored address's stripIndex equals
                    // the segment position i and its ptIndex equals j; matching just one of them
                    // does not skip it.
                    if ((ignorePointAddr.stripIndex != i) ||
                        (ignorePointAddr.ptIndex != j))
                    {
                        float dist = MathUtils.DistPow2(strPoint.Main.X, strPoint.Main.Y, x, y);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            minDistPointAddr = new PointAddress(index, i, j);
                        }
                    }
                }
            }

            // Only the single nearest point is range-checked: if it lies 5 units away and indent
            // is 8 (radius 4), the result is empty even though a candidate was found.
            float indent = (float)editorContext.EditorWindow.ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float realDist = MathF.Sqrt(minDist);
            if (realDist < indent / 2)
                return minDistPointAddr;

            return PointAddress.Empty();
        }

        /// <summary>
        /// Unlike GetPointByMousePos, collects every point within the radius instead of only the
        /// nearest; the list is ordered by segment, then by point index, and is empty for a null
        /// strip or no hits.
        /// </summary>
        protected List<PointAddress> GetPointsByMousePos(LedStrip strip, float x, float y, PointAddress ignorePointAddr)
        {
            var pointsAddresses = new List<PointAddress>();
            if (strip is null)
            {
                return pointsAddresses;
            }

            int index = ApplicationController.GetInstance().Context.
                        WEStrips.LEDStrips.IndexOf(strip);

            // Tolerance is computed once up front and kept squared so each point costs only a
            // squared-distance comparison.
            float indent = (float)editorContext.EditorWindow.ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float delta = indent / 2 * (indent / 2);

            List<Segment> animCollection = strip.Segments;

            for (int i = 0; i < animCollection.Count; i++)
            {
                Segment strAnim = animCollection[i];

                List<BezierPt> strPts = strAnim.Points;

                for (int j = 0; j < strPts.Count; j++)
                {
                    BezierPt strPoint = strPts[j];
                    if ((ignorePointAddr.stripIndex != i) ||
                        (ignorePointAddr.ptIndex != j))
                    {
                        float dist = MathUtils.DistPow2(strPoint.Main.X, strPoint.Main.Y, x, y);
                        // Strict comparison: a point exactly on the circle's edge is not included.
                        if (dist < delta)
                        {
                            pointsAddresses.Add(new PointAddress(index, i, j));
                        }
                    }
                }
            }

            return pointsAddresses;
        }

        /// <summary>
        /// Like GetPointByMousePos but considers only the first and last point of each segment, so
        /// interior points can never be returned; strip must be non-null and every segment must
        /// have at least one point, since both are dereferenced without checks.
        /// </summary>
        protected PointAddress GetEndPointByMousePos(LedStrip strip, float x, float y, PointAddress ignorePointAddr)
        {
            int i;
            float minDist;
            List<BezierPt> strPts;
            int j, k;
            PointF pt;

            var strips = ApplicationController.GetInstance().Context.WEStrips;

            var index = strips.LEDStrips.IndexOf(strip);

            minDist = float.MaxValue;
            PointAddress minDistPointAddr = PointAddress.Empty();

            List<Segment> animCollection = strip.Segments;

            for (i = 0; i < animCollection.Count; i++)
            {
                Segment strAnim = animCollection[i];

                strPts = strAnim.Points;

                // j is the first point and k the last; for a one-point segment both are 0 and the
                // same point is tested twice, which does not change the minimum.
                j = 0;
                k = strPts.Count - 1;
                if ((ignorePointAddr.stripIndex != i) ||
                    (ignorePointAddr.ptIndex != j))
                {
                    BezierPt strPoint = strPts[j];
                    pt = strPoint.Main;
                    float dist = MathUtils.DistPow2(pt.X, pt.Y, x, y);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minDistPointAddr = new PointAddress(index, i, j);
                    }
                }

                if ((ignorePointAddr.stripIndex != i) ||
                    (ignorePointAddr.ptIndex != k))
                {
                    BezierPt strPoint = strPts[k];
                    pt = strPoint.Main;
                    float dist = MathUtils.DistPow2(pt.X, pt.Y, x, y);
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minDistPointAddr = new PointAddress(index, i, k);
                    }
                }
            }

            // Same final acceptance as GetPointByMousePos: the nearest end point counts only if
            // its true distance is below indent / 2.
            float indent = (float)editorContext.EditorWindow.ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float realDist = MathF.Sqrt(minDist);
            if (realDist < indent / 2)
                return minDistPointAddr;

            return PointAddress.Empty();
        }

        /// <summary>
        /// Returns the index of the first grid whose box contains (x, y), or -1; grids are checked
        /// in list order, so with overlapping grids the earlier one wins.
        /// </summary>
        protected int GetGridByMouse(float x, float y)
        {
            var grids = ApplicationController.GetInstance().Context.WEGrids;

            for (int i = 0; i < grids.Grids.Count; i++)
            {
                var grid = grids.Grids[i];
                // Ranges are half-open: a point on StartPt is inside, a point on EndPt is not, and
                // a grid whose EndPt is not greater than its StartPt never matches.
                if (grid.StartPt.X <= x && x < grid.EndPt.X &&
                    grid.StartPt.Y <= y && y < grid.EndPt.Y)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Finds the segment nearest to (x, y) across all strips, measuring distance to its points
        /// and to each piece between consecutive points (Bezier or straight), and returns
        /// GridCell(strip index, segment index) or GridCell.Invalid() when nothing is within half
        /// the tolerance.
        /// </summary>
        public GridCell GetObjectByMouse(float x, float y, int ignoreObjIndex = -1)
        {
            PointF pt;
            int j;
            BezierPt secondPt;
            float dist;
            BezierPt firstPt;

            float minDist = float.MaxValue;

            int i;
            int k, cntk;

            var strips = context.WEStrips;

            var strParams = strips.LEDStrips;

            GridCell resVal = GridCell.Invalid();

            Segment strAnim;
            List<BezierPt> strPts;

            for (i = 0; i < strParams.Count; i++)
            {
                LedStrip strParam = strParams[i];

                List<Segment> animCollection = strParam.Segments;

                for (j = 0; j < animCollection.Count; j++)
                {
                    // The ignored index is compared against the segment position j within every
                    // strip, not against the strip index.
                    if (ignoreObjIndex != j)
                    {
                        strAnim = animCollection[j];

                        strPts = strAnim.Points;

                        for (k = 0, cntk = strPts.Count; k < cntk; k++)
                        {
                            firstPt = strPts[k];
                            pt = firstPt.Main;
                            dist = MathUtils.DistPow2(pt.X, pt.Y, x, y);
                            if (dist < minDist)
                            {
                                minDist = dist;
                                resVal = new GridCell(i, j);
                            }

                            // Pieces are formed between point k-1 and point k, so the first point
                            // of a segment only contributes its own distance.
                            if (k != 0)
                            {
                                int prevIndex = k == 0 ? strPts.Count - 1 : k - 1;

                                secondPt = strPts[prevIndex];

                                // Whether the piece is curved is decided by the earlier point: its
                                // Right handle and the later point's Left handle are the two inner
                                // control points of the cubic.
                                if (secondPt.IsCurve || secondPt.IsSmooth)
                                {
                                    pt = secondPt.Main;
                                    float x1 = pt.X;
                                    float y1 = pt.Y;

                                    pt = secondPt.Right;
                                    float x2 = pt.X;
                                    float y2 = pt.Y;

                                    pt = firstPt.Left;
                                    float x3 = pt.X;
                                    float y3 = pt.Y;

                                    pt = firstPt.Main;
                                    float x4 = pt.X;
                                    float y4 = pt.Y;

                                    // Squared distance from (x, y) to the cubic from (x1, y1) to
                                    // (x4, y4), with 100 passed as the final argument to the
                                    // library routine.
                                    dist = MathUtils.BezierDistPow2(
                                            x1, y1, x2, y2,
                                            x3, y3, x4, y4,
                                            x, y, 100);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                        resVal = new GridCell(i, j);
                                    }
                                }
                                else
                                {
                                    // Straight piece: only the two main points are used and the
                                    // handles are ignored.
                                    pt = secondPt.Main;
                                    float x1 = pt.X;
                                    float y1 = pt.Y;

                                    pt = firstPt.Main;
                                    float x2 = pt.X;
                                    float y2 = pt.Y;

                                    dist = MathUtils.DistFromLinePow2(x1, y1, x2, y2, x, y);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                        resVal = new GridCell(i, j);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // All candidates above were compared by squared distance; the square root is taken
            // once here for the tolerance test.
            float indent = (float)editorContext.EditorWindow.ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float realDist = MathF.Sqrt(minDist);
            if (realDist < indent / 2)
                return resVal;

            return GridCell.Invalid();
        }

        /// <summary>
        /// Finds the Bezier handle nearest to (x, y) among the selected segments that belong to
        /// strip, and returns its address with the two handle flags, or an empty address if none
        /// lies within half the tolerance.
        /// </summary>
        protected PointAddress GetControlPointOnMouse(LedStrip strip, float x, float y)
        {
            int i;
            float minDist = float.MaxValue;
            BezierPt pt;
            bool isRight = false;
            List<BezierPt> vertices;
            int minIndex = -1;
            int minPtIndex = -1;

            if (strip is null)
            {
                return PointAddress.Empty();
            }

            int stripIndex = ApplicationController.GetInstance().Context.
                        WEStrips.LEDStrips.IndexOf(strip);

            // Only segments in the application's current selection are searched; selected segments
            // of other strips are skipped by the IndexOf check below.
            List<Segment> strAnims = context.AppContext.GetSelectedSegments();

            foreach (Segment strAnim in strAnims)
            {
                // index is the segment's position within this strip and becomes the segment part
                // of the returned address.
                int index = strip.Segments.IndexOf(strAnim);
                if (index < 0)
                {
                    continue;
                }

                vertices = strAnim.Points;

                if (vertices.Count == 0)
                {
                    continue;
                }

                for (i = 0; i < vertices.Count; i++)
                {
                    pt = vertices[i];
                    BezierPt prev = i != 0 ? vertices[i - 1] : null;

                    PointF p = pt.Left;
                    float p_x = p.X;
                    float p_y = p.Y;

                    p = pt.Right;
                    float q_x = p.X;
                    float q_y = p.Y;

                    // The Left handle counts when the previous point starts a curved piece or when
                    // this point is smooth; for the first point prev is null, so only IsSmooth can
                    // enable it.
                    if ((prev != null && (prev.IsCurve || prev.IsSmooth)) || pt.IsSmooth)
                    {
                        float dist = MathUtils.DistPow2(p_x, p_y, x, y);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            minIndex = index;
                            minPtIndex = i;
                            isRight = true;
                        }
                    }

                    // The Right handle counts only when this point itself starts a curved piece or
                    // is smooth; when both handles qualify and tie, the Left one, tested first, is
                    // kept.
                    if (pt.IsCurve || pt.IsSmooth)
                    {
                        float dist = MathUtils.DistPow2(q_x, q_y, x, y);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            minIndex = index;
                            minPtIndex = i;
                            isRight = false;
                        }
                    }
                }
            }

            {
                // Tolerance here is built with InvProjSize on the already scaled sensitivity,
                // rather than ConvertFrom followed by scaling as in the other hit tests.
                float indent = (float)editorContext.EditorWindow.InvProjSize(context.MouseSensitive * s_pointSizeCoef);
                minDist = MathF.Sqrt(minDist);
                if (minDist < indent / 2)
                    return new PointAddress(stripIndex, minIndex, minPtIndex, isRight, !isRight);
            }

            return PointAddress.Empty();
        }

        /// <summary>
        /// Default background draws only the gaps between consecutive segments of each strip;
        /// overrides that still call the base keep those lines.
        /// </summary>
        public virtual void DrawBackground(SKCanvas canvas, LedStrip highlightedStrip)
        {
            DrawBlankingJumps(canvas);
        }

        public virtual void DrawForeground(SKCanvas canvas, LedStrip highlightedStrip)
        {
        }

        /// <summary>
        /// For each selected or highlighted strip that has segments, draws a filled circle at the
        /// strip's very first point and at its very last point, using the digital or analog
        /// colours.
        /// </summary>
        protected virtual void DrawStartAndEndCircles(SKCanvas canvas, SKPaint paint, LedStrip highlightedStrip)
        {
            var context = ApplicationController.GetInstance().Context;

            // Radius in screen units, e.g. DrawingPointSize 10, coefficient 0.8, Width1px 1 and
            // factor 0.6 give 4.8.
            float pointSize = this.context.DrawingPointSize * s_pointSizeCoef * editorContext.Width1px * 0.6f;

            var selStrips = context.SelStripIndexes;
            var selSegAddr = context.SelSegAddresses;

            var strips = context.WEStrips.LEDStrips;

            for (int i = 0; i < strips.Count; i++)
            {
                LedStrip strip = strips[i];

                bool isHighlighted = highlightedStrip == strip;

                /// if selected or highlighted - draw their start and end handles.
                bool isCurrStripSelected = selStrips.Contains(i);
                // Strips that are neither selected nor highlighted get no end circles at all.
                if (isCurrStripSelected || isHighlighted)
                {
                    if (strip.Segments.Count == 0)
                    {
                        continue;
                    }

                    Segment strStart = strip.Segments[0];
                    Segment strEnd = strip.Segments[strip.Segments.Count - 1];

                    if (strStart.Points.Count == 0 || strEnd.Points.Count == 0)
                    {
                        continue;
                    }

                    // The colour of both circles depends only on whether the strip's first segment
                    // is in the segment selection, even when the last circle belongs to another
                    // segment.
                    GridCell selected0 = new GridCell(i, 0);

                    if (strip.IsDigital)
                    {
                        paint.Color = selSegAddr.Contains(selected0) ?
                                    this.editorContext.DigitalSelSegColor
                                    : this.editorContext.DigitalSelColor;
                    }
                    else
                    {
                        paint.Color = selSegAddr.Contains(selected0) ?
                                    this.editorContext.AnalogSelSegColor
                                    : this.editorContext.AnalogSelColor;
                    }

                    BezierPt ptStart = strStart.Points[0];
                    canvas.DrawCircle(editorUC.Proj(ptStart.MainSK), pointSize, paint);

                    BezierPt ptEnd = strEnd.Points[strEnd.Points.Count - 1];
                    canvas.DrawCircle(editorUC.Proj(ptEnd.MainSK), pointSize, paint);
                }
            }
        }

        /// <summary>
        /// For each selected or highlighted strip, draws an arrow on every piece between
        /// consecutive points of every segment, coloured per segment by whether that segment is in
        /// the segment selection.
        /// </summary>
        protected virtual void DrawDirections(SKCanvas canvas, SKPaint paint, LedStrip highlightedStrip)
        {
            var context = ApplicationController.GetInstance().Context;

            // Upper bound for arrow size in screen units; unlike the end circles there is no 0.6
            // factor.
            float pointSize = this.context.DrawingPointSize * s_pointSizeCoef * editorContext.Width1px;

            var selStrips = context.SelStripIndexes;
            var selSegAddr = context.SelSegAddresses;

            var strParams = context.WEStrips.LEDStrips;

            for (int i = 0; i < strParams.Count; i++)
            {
                LedStrip strParam = strParams[i];

                bool isHighlighted = highlightedStrip == strParam;

                bool isCurrStripSelected = selStrips.Contains(i);
                if (isCurrStripSelected || isHighlighted)
                {
                    for (int j = 0; j < strParam.Segments.Count; j++)
                    {
                        Segment seg = strParam.Segments[j];

                        GridCell selected = new GridCell(i, j);

                        if (strParam.IsDigital)
                        {
                            paint.Color = selSegAddr.Contains(selected) ?
                                        editorContext.DigitalSelSegColor
                                        : editorContext.DigitalSelColor;
                        }
                        else
                        {
                            paint.Color = selSegAddr.Contains(selected) ?
                                        editorContext.AnalogSelSegColor
                                        : editorContext.AnalogSelColor;
                        }

                        // Pieces run from point k to k + 1, so a segment with fewer than two
                        // points draws no arrow.
                        for (int k = 0; k < seg.Points.Count - 1; k++)
                        {
                            BezierPt pt1 = seg.Points[k];
                            BezierPt pt2 = seg.Points[k + 1];

                            float dist = (float)Math.Sqrt(
                                    MathUtils.DistPow2(editorUC.ProjX(pt1.Main.X), editorUC.ProjY(pt1.Main.Y),
                                                        editorUC.ProjX(pt2.Main.X), editorUC.ProjY(pt2.Main.Y))
                                    );

                            // Arguments are later point then earlier point, matching DrawArrow's
                            // (pt, previous); the size is capped so short pieces get small arrows:
                            // a 30-unit piece with pointSize 8 uses 8, a 15-unit piece uses 5.
                            DrawArrow(canvas, paint, pt2, pt1,
                                    MathF.Min(dist / 3, pointSize));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws a thin straight line in BlankColor from the last point of each segment to the
        /// first point of the next segment in the same strip, for every strip regardless of
        /// selection.
        /// </summary>
        protected void DrawBlankingJumps(SKCanvas canvas)
        {
            StripSceneEditorUC editor = editorContext.EditorWindow;

            var strips = ApplicationController.GetInstance().Context.WEStrips;

            foreach (LedStrip strParam in strips.LEDStrips)
            {
                // One paint per strip, disposed when the loop iteration ends; stroke width is one
                // screen pixel as given by Width1px.
                using var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = editorContext.BlankColor,
                    StrokeWidth = editorContext.Width1px,
                    FilterQuality = SKFilterQuality.High,
                    IsDither = true,
                };

                // Starts at 1 so each pair (j - 1, j) is visited once; a strip with 0 or 1 segment
                // draws nothing.
                for (int j = 1; j < strParam.Segments.Count; j++)
                {
                    Segment seg1 = strParam.Segments[j - 1];
                    Segment seg2 = strParam.Segments[j];

                    // A gap next to an empty segment is not bridged to the following non-empty
                    // one; it is simply skipped.
                    if (seg1.Points.Count == 0 || seg2.Points.Count == 0)
                        continue;

                    using var path = new SKPath();

                    BezierPt pt1 = seg1.Points[seg1.Points.Count - 1];
                    BezierPt pt2 = seg2.Points[0];
                    path.MoveTo(editor.Proj(pt1.MainSK));
                    path.LineTo(editor.Proj(pt2.MainSK));

                    canvas.DrawPath(path, paint);
                }
            }
        }

        /** переопределить в потомке */
        public virtual void MouseDoubleClick(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        public virtual void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        public virtual void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        public virtual void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        /// <summary>
        /// No dragging by default: null means there is no data object to drag.
        /// </summary>
        public virtual DataObject StartDragging(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            return null;
        }

        public virtual void MouseWheel(float x, float y, bool isCtrlPressed, bool isShiftPressed, short zDelta)
        {
        }

        public virtual void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        public virtual void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        public virtual void DragOver(float x, float y, string dropData)
        {
        }

        public virtual void Drop(float x, float y, string dropData)
        {
        }

        public virtual void DragLeave()
        {
        }

        /// <summary>
        /// Returning false means the preview move is not handled by the base tool.
        /// </summary>
        public virtual bool MousePreviewMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            return false;
        }

        //----------
        //вспомогательные функции для рисования

        /// <summary> Возвращает прямоугольник по точкам </summary>
        public static Rect GetRectOfPoints(Segment strip)
        {
            // An empty segment yields a zero-size rectangle at the origin rather than an undefined
            // box.
            if (strip.Points.Count == 0)
            {
                return new Rect(0.0, 0.0, 0.0, 0.0);
            }

            // Extremes start at the opposite limits so the first point sets all four; a single
            // point gives a zero-size rectangle at that point.
            float minx = float.MaxValue;
            float miny = float.MaxValue;
            float maxx = float.MinValue;
            float maxy = float.MinValue;

            foreach (BezierPt pt in strip.Points)
            {
                if (pt.X < minx)
                {
                    minx = pt.X;
                }

                if (pt.Y < miny)
                {
                    miny = pt.Y;
                }

                if (maxx < pt.X)
                {
                    maxx = pt.X;
                }

                if (maxy < pt.Y)
                {
                    maxy = pt.Y;
                }
            }

            return new Rect(minx, miny, maxx - minx, maxy - miny);
        }

        /// <summary>
        /// Union of the per-segment point boxes; handles are not included, only the points' own
        /// coordinates.
        /// </summary>
        public static Rect GetRectOfPoints(List<Segment> segments)
        {
            float minx = float.MaxValue;
            float miny = float.MaxValue;
            float maxx = float.MinValue;
            float maxy = float.MinValue;

            foreach(Segment seg in segments)
            {
                // A segment with no points contributes Rect(0, 0, 0, 0), so it pulls the union to
                // include the origin; with an empty list the extremes keep their start values.
                Rect rect = GetRectOfPoints(seg);
                if (rect.Left < minx)
                {
                    minx = (float)rect.Left;
                }

                if (rect.Top < miny)
                {
                    miny = (float)rect.Top;
                }

                if (maxx < rect.Right)
                {
                    maxx = (float)rect.Right;
                }

                if (maxy < rect.Bottom)
                {
                    maxy = (float)rect.Bottom;
                }
            }

            // Width and height are taken from the extremes, e.g. points spanning x 2 to 7 give a
            // width of 5.
            return new Rect(minx, miny, maxx - minx, maxy - miny);
        }

        /// <summary> Возвращает прямоугольник по всем аппроксимированным точкам кривым </summary>
        public static Rect GetRectOfCurves(Segment strip)
        {
            // Bounds of the flattened curve, so bulging curve parts are included, unlike
            // GetRectOfPoints which sees only the stored points.
            List<PointF> pts = strip.ConvertToPoints(DEFAULT_BEZIER_POINTS_COUNT);

            if (pts == null)
            {
                return new Rect(0.0, 0.0, 0.0, 0.0);
            }

            float minx = float.MaxValue;
            float miny = float.MaxValue;
            float maxx = float.MinValue;
            float maxy = float.MinValue;

            foreach (PointF pt in pts)
            {
                if (pt.X < minx)
                {
                    minx = pt.X;
                }

                if (pt.Y < miny)
                {
                    miny = pt.Y;
                }

                if (maxx < pt.X)
                {
                    maxx = pt.X;
                }

                if (maxy < pt.Y)
                {
                    maxy = pt.Y;
                }
            }

            // The sampled list is only needed for this calculation and is emptied before
            // returning.
            pts.Clear();

            return new Rect(minx, miny, maxx - minx, maxy - miny);
        }

        /// <summary>
        /// Union of the per-segment curve boxes, combined the same way as the point-based overload.
        /// </summary>
        public static Rect GetRectOfCurves(List<Segment> segments)
        {
            float minx = float.MaxValue;
            float miny = float.MaxValue;
            float maxx = float.MinValue;
            float maxy = float.MinValue;

            foreach (Segment seg in segments)
            {
                Rect rect = GetRectOfCurves(seg);
                if (rect.Left < minx)
                {
                    minx = (float)rect.Left;
                }

                if (rect.Top < miny)
                {
                    miny = (float)rect.Top;
                }

                if (maxx < rect.Right)
                {
                    maxx = (float)rect.Right;
                }

                if (maxy < rect.Bottom)
                {
                    maxy = (float)rect.Bottom;
                }
            }

            return new Rect(minx, miny, maxx - minx, maxy - miny);
        }

        /// <summary> Выделяет объекты (кривые) попавшие в region, без учета
        /// координат точек управления кривых </summary>
        protected void SelectObjectsByRect(Rect border, bool isCtrlPressed, bool remember)
        {
            // Builds the list of strip rows to select, then replaces the current selection with it
            // in one command.
            var lstSelObjs = ApplicationController.GetInstance().Context.WEStrips.LEDStrips;
            List<int> selectedIndexes = new List<int>();

            for (int i = 0; i < lstSelObjs.Count; i++)
            {
                var animCollection = lstSelObjs[i].Segments;
                for (int j = 0; j < animCollection.Count; j++)
                {
                    var searchValue = new GridCell(i, j);

                    var strAnim = animCollection[j];
                    
                    float minx = float.MaxValue;
                    float miny = float.MaxValue;
                    float maxx = float.MinValue;
                    float maxy = float.MinValue;

                    // Bounding box of the segment's stored points, computed inline as in
                    // GetRectOfPoints.
                    foreach (BezierPt pt in strAnim.Points)
                    {
                        if (pt.X < minx)
                        {
                            minx = pt.X;
                        }

                        if (pt.Y < miny)
                        {
                            miny = pt.Y;
                        }

                        if (maxx < pt.X)
                        {
                            maxx = pt.X;
                        }

                        if (maxy < pt.Y)
                        {
                            maxy = pt.Y;
                        }
                    }

                    // If both corners of the point box lie in the border, the whole segment is
                    // inside and its strip row is selected without further tests.
                    if (border.Contains(new Avalonia.Point(minx, miny)) &&
                        border.Contains(new Avalonia.Point(maxx, maxy)))
                    {
                        if (!selectedIndexes.Contains(searchValue.Row))
                        {
                            selectedIndexes.Add(searchValue.Row);
                        }
                    } else
                    {
                        // Otherwise the segment is selected if any main point is inside the border
                        // or any chord of its flattened curve crosses it.
                        var strPts = strAnim.Points;

                        for (int k = 0; k < strPts.Count; k++)
                        {
                            var strPt = strPts[k].Main;
                            if (border.Contains(new Avalonia.Point(strPt.X, strPt.Y)))
                            {
                                if (selectedIndexes.Contains(searchValue.Row))
                                {
                                    break;
                                }

                                selectedIndexes.Add(searchValue.Row);
                                break;
                            }

                            // Curve sampled into 32 points and each consecutive pair tested as a
                            // straight chord with IsIn; this happens for each point k that lies
                            // outside the border.
                            var pts = strAnim.ConvertToPoints(DEFAULT_BEZIER_POINTS_COUNT);
                            for (int l = 0; l < pts.Count - 1; l++)
                            {
                                if (IsIn(border, pts[l], pts[l + 1]))
                                {
                                    if (!selectedIndexes.Contains(searchValue.Row))
                                    {
                                        selectedIndexes.Add(searchValue.Row);
                                    }
                                    pts.Clear();
                                    break;
                                }
                            }
                            pts.Clear();
                        }
                    }
                }
            }

            // Clearing runs before adding, so strips outside the rectangle lose their selection;
            // remember is passed through to ExecuteCommand together with the composite.
            context.ExecuteCommand(
                new CompositeCommand(
                    new ClearSelectionCommand(),
                    new AddStripOperation(selectedIndexes),
                    true,
                    "Select strips"),
                remember);
        }

        /// <summary>
        /// Tests whether the segment from pt1 to pt2 touches the border, using region codes first
        /// and an edge crossing test only in the undecided cases.
        /// </summary>
        protected bool IsIn(Rect border, PointF pt1, PointF pt2)
        {
            float x1 = pt1.X;
            float y1 = pt1.Y;
            float x2 = pt2.X;
            float y2 = pt2.Y;

            OutCode c1 = ComputeOutcode(border, x1, y1);
            OutCode c2 = ComputeOutcode(border, x2, y2);
            // Either endpoint inside the border settles it.
            if (c1 == 0 || c2 == 0) /// inside
                return true;

            // Both endpoints share an outside side (e.g. both left), so the segment cannot reach
            // the border.
            if ((c1 & c2) != 0) /// outside
                return false;

            /// Проверяем, что прямая проходит через область
            /// Кроме случаев, когда начальная и конечная точка находятся
            /// снаружи и по одну строну области. Этого достаточно.
            OutCode o1 = c1 | c2;
            // One end above and the other below (or one left and the other right) with no other
            // bits means the segment passes straight across the border.
            if (o1 == (OutCode.CS_BOTTOM | OutCode.CS_TOP) || o1 == (OutCode.CS_LEFT | OutCode.CS_RIGHT))
                return true;

            PointF a = default;
            PointF b = default;

            float minx = MathF.Min((float)border.Left, (float)border.Right);
            float maxx = MathF.Max((float)border.Left, (float)border.Right);

            float miny = MathF.Min((float)border.Bottom, (float)border.Top);
            float maxy = MathF.Max((float)border.Bottom, (float)border.Top);

            /// cross test
            if ((c1 & OutCode.CS_LEFT) != 0)
            {
                // The edge to test is picked from pt1's code; when pt1 sits outside a corner,
                // later checks overwrite earlier ones, so top wins over bottom, bottom over right,
                // right over left.
                a = new PointF(minx, miny);
                b = new PointF(minx, maxy);
            }

            if ((c1 & OutCode.CS_RIGHT) != 0)
            {
                a = new PointF(maxx, miny);
                b = new PointF(maxx, maxy);
            }

            if ((c1 & OutCode.CS_BOTTOM) != 0)
            {
                a = new PointF(minx, miny);
                b = new PointF(maxx, miny);
            }

            if ((c1 & OutCode.CS_TOP) != 0)
            {
                a = new PointF(minx, maxy);
                b = new PointF(maxx, maxy);
            }

            // Final answer comes from IsIntersect with the segment endpoints and the chosen border
            // edge.
            return IsIntersect(
                    new PointF(x1, y1), new PointF(x2, y2),
                    new PointF(a.X, a.Y), new PointF(b.X, b.Y));
        }

        // Compute the bit code for a point (x, y) using the clip rectangle
        // bounded diagonally by (xmin, ymin), and (xmax, ymax)
        protected OutCode ComputeOutcode(Rect border, float x, float y)
        {
            // Min and max of each pair of sides are used so the codes work whichever way the
            // rectangle's sides are ordered; e.g. for border (0, 0, 10, 10) the point (-1, 12)
            // gets CS_LEFT | CS_TOP = 9.
            OutCode code = OutCode.CS_INSIDE;

            if (x < MathF.Min((float)border.Left, (float)border.Right))      // left of border
                code |= OutCode.CS_LEFT;
            if (x > MathF.Max((float)border.Left, (float)border.Right))      // right of border
                code |= OutCode.CS_RIGHT;
            if (y < MathF.Min((float)border.Bottom, (float)border.Top))     // below the border
                code |= OutCode.CS_BOTTOM;
            if (y > MathF.Max((float)border.Bottom, (float)border.Top))     // above the border
                code |= OutCode.CS_TOP;

            return code;
        }

        /// <summary>
        /// Orientation test via the sign of a cross product: true when a, b, c turn
        /// counter-clockwise with y up, e.g. a (0, 0), b (1, 0), c (0, 1) gives 1 * 1 &gt; 0 * 0,
        /// so true; collinear points give false.
        /// </summary>
        protected bool Ccw(PointF a, PointF b, PointF c)
        {
            return (c.Y - a.Y) * (b.X - a.X) > (b.Y - a.Y) * (c.X - a.X);
        }

        /// <summary> Проверяет пересечение двух вектров, заданных точками их </summary>
        protected bool IsIntersect(PointF a, PointF b, PointF c, PointF d)
        {
            // Result comes from the single orientation test of a against c and d; b does not take
            // part.
            return Ccw(a, c, d);
        }

        /// <summary>
        /// Draws a two-line arrowhead at the middle of the piece from previous to pt, in screen
        /// coordinates, with wings of length arrowSize.
        /// </summary>
        protected void DrawArrow(SKCanvas canvas, SKPaint paint, BezierPt pt, BezierPt previous, float arrowSize)
        {
            // Splits the piece at t = 0.5 using the curve or the straight line depending on the
            // earlier point; the split point's Main is the arrow tip and its Right handle gives
            // the direction.
            BezierPt antepenultimate = previous.IsCurve || previous.IsSmooth
                    ? BezierPt.BezierSegment(previous, pt, 0.5f)
                    : BezierPt.LinearSegment(previous, pt, 0.5f);

            PointF p1 = antepenultimate.Right;
            PointF p2 = antepenultimate.Main;
            // Half-angle of the arrowhead: 30 degrees.
            float angle = (float)(Math.PI / 6);

            float x = (float)(editorUC.ProjX(p1.X) - editorUC.ProjX(p2.X));
            float y = (float)(editorUC.ProjY(p1.Y) - editorUC.ProjY(p2.Y));
            // The same handle vector is rotated by +30 degrees here and by -30 degrees below,
            // giving the two wings symmetric about the handle direction.
            MathUtils.Rotate(ref x, ref y, angle);

            float x1 = (float)(editorUC.ProjX(antepenultimate.Right.X) - editorUC.ProjX(antepenultimate.Main.X));
            float y1 = (float)(editorUC.ProjY(antepenultimate.Right.Y) - editorUC.ProjY(antepenultimate.Main.Y));
            MathUtils.Rotate(ref x1, ref y1, -angle);

            // Wings are normalised and rescaled so their length is arrowSize regardless of how
            // long the handle is; a zero-length handle gives no usable direction.
            PointF xy = MathUtils.GetNormalizedVector(x, y);
            xy = new PointF(xy.X * arrowSize, xy.Y * arrowSize);

            PointF x1y1 = MathUtils.GetNormalizedVector(x1, y1);
            x1y1 = new PointF(x1y1.X * arrowSize, x1y1.Y * arrowSize);

            // Both wings start from the projected midpoint and end at midpoint plus the scaled
            // wing vector.
            canvas.DrawLine(
                (float)editorUC.ProjX(antepenultimate.Main.X), (float)editorUC.ProjY(antepenultimate.Main.Y),
                (float)editorUC.ProjX(antepenultimate.Main.X) + xy.X, (float)editorUC.ProjY(antepenultimate.Main.Y) + xy.Y,
                paint);

            canvas.DrawLine(
                (float)editorUC.ProjX(antepenultimate.Main.X), (float)editorUC.ProjY(antepenultimate.Main.Y),
                (float)editorUC.ProjX(antepenultimate.Main.X) + x1y1.X, (float)editorUC.ProjY(antepenultimate.Main.Y) + x1y1.Y,
                paint);
        }

        /// <summary>
        /// Exposes the shared coefficient so other code can size points the same way the tools do.
        /// </summary>
        public static float GetPointSizeCoef()
        {
            return s_pointSizeCoef;
        }
    }
}
