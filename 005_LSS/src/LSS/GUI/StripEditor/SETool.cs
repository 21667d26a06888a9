/*
 * Provides the shared base for strip editor tools. The editor calls the lifecycle hooks, input
 * handlers and draw methods on the active tool, and subclasses override them while reusing the
 * protected hit-testing and drawing helpers defined here. Hit tests read strips and segments from
 * the application context and measure squared distances in workspace units. They accept the
 * nearest candidate only when it lies within half of the mouse sensitivity radius scaled by
 * s_pointSizeCoef. Drawing helpers project workspace coordinates to canvas coordinates through the
 * StripEditorUC taken from the editor context, and rectangle selection ends in a single composite
 * command. SetContexts must run after OnInit, because OnInit clears both contexts and most helpers
 * dereference them.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Collections;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Input;
using Avalonia.ReactiveUI;


using ReactiveUI;

using SkiaSharp;

using LSS.GUI.Mapping;

using System.Drawing;

using FenbeRa.Bezier;
using FenbeRa.Mathematics;

namespace LSS.GUI.StripEditor
{
    /// <summary>
    /// Base tool for the strip editor. It holds the window context, the editor context and the
    /// cached editor control. It exposes virtual lifecycle, input and drawing hooks that do nothing
    /// or very little by default, and it supplies protected helpers for hit testing, rectangle
    /// selection and canvas rendering that derived tools combine in their overrides.
    /// </summary>
    public class SETool : ReactiveObject
    {
        /// <summary>
        /// Cursor
        /// </summary>
        Avalonia.Input.Cursor cursor;
        
        /// <summary>
        /// Context
        /// </summary>
        protected WindowContext context;
        
        /// <summary>
        /// Editor Context
        /// </summary>
        protected EditorContext editorContext;

        /// <summary>
        /// Strip Editor UC
        /// </summary>
        protected StripEditorUC editorUC;

        /// <summary>
        /// Points count for one segment bezier convert on points 
        /// </summary>
        public const int DEFAULT_BEZIER_POINTS_COUNT = 32;

        /// <summary>
        /// Constructor
        /// </summary>
        public SETool()
        {
            // Every tool starts with the default cursor; only derived tools can change it, through
            // the protected setter of Cursor.
            this.Cursor = Avalonia.Input.Cursor.Default;
        }


        /// <summary>
        /// Identifies which of the eight handles around a rectangle is held: four corners and four
        /// edge midpoints.
        /// </summary>
        public enum CapturedRectPoint : uint
        {
            /// <summary>
            /// None is zero, so a default-initialised value of this enum means that no handle is
            /// captured.
            /// </summary>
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
        /// Out code
        /// </summary>
        public enum OutCode : uint
        {
            /// <summary>
            /// CS_INSIDE is zero, so a code built by OR-ing flags onto it stays zero only for a
            /// point inside the rectangle. The horizontal and vertical flags use separate bits, so
            /// they combine; for example, LEFT|TOP gives 9. IsIn relies on bitwise AND and OR of
            /// two such codes.
            /// </summary>
            CS_INSIDE = 0x00000000,
            CS_LEFT = 0x00000001,
            CS_RIGHT = 0x00000002,
            CS_BOTTOM = 0x00000004,
            CS_TOP = 0x00000008,
        }

        /// <summary>
        /// Point size decreaser
        /// </summary>
        protected static float s_pointSizeCoef = 0.8f;

        /// <summary>
        /// Called when Strip Editor activate tool
        /// </summary>
        public virtual void OnInit()
        {
            // Both contexts are cleared when the tool is activated. SetContexts must be called
            // after this method, or every helper that reads context or editorContext will hit a
            // null reference.
            this.editorContext = null;
            this.context = null;
        }

        /// <summary>
        /// Called when Strip Editor deactivate tool
        /// </summary>
        public virtual void OnDeinit()
        {
            // Only the two contexts are cleared here; the cached editorUC keeps the control that
            // was last set by SetContexts.
            this.context = null;
            this.editorContext = null;
        }

        /// <summary>
        /// Called when tool should be activated;
        /// - will be called after OnInit()
        /// </summary>
        public virtual void Activate()
        {
        }

        /// <summary>
        /// Called when tool should be deactivated;
        /// - will be called before OnDeinit()
        /// </summary>
        public virtual void Unactivate()
        {
        }

        /// <summary>
        /// Input cursor
        /// </summary>
        public Avalonia.Input.Cursor Cursor
        {
            get
            {
                return cursor;
            }
            // The setter is protected, so only the tool itself or a derived tool can swap the
            // cursor that the editor shows.
            protected set
            {
                this.cursor = value;
            }
        }

        public WindowContext GetContext()
        {
            return context;
        }

        public EditorContext GetEditorContext()
        {
            return editorContext;
        }
        /// <summary>
        /// Set contexts
        /// </summary>
        /// <param name="context"></param>
        /// <param name="editorContext"></param>
        public void SetContexts(WindowContext context, EditorContext editorContext)
        {
            // All three fields are set together. editorContext must be non-null because the editor
            // control is fetched from it immediately. DrawArrow, DrawRectangle and the projection
            // calls in the draw helpers use the cached editorUC.
            this.context = context;
            this.editorContext = editorContext;
            this.editorUC = editorContext.GetEditorWindow();
        }

        
        /// <summary>
        /// Check pointAddr and mouse position are close
        /// </summary>
        protected bool IsPointOnMousePos(PointAddress pointAddr, float x, float y)
        {
            // The point is resolved through the global workspace in ApplicationController, not
            // through this.context, so the address must be valid there.
            BezierPt point = ApplicationController.GetInstance().Context.Workspace.GetPointByAddress(pointAddr);

            // The hit radius is the mouse sensitivity converted by the editor window and then
            // shrunk by s_pointSizeCoef. For example, if the sensitivity converts to 10, then rad
            // is 8 and the point counts as hit when its squared distance is below 16, which is a
            // distance below 4.
            float rad = (float)editorContext.GetEditorWindow().ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float rad2 = (rad / 2) * (rad / 2);

            float distPow2 = MathUtils.DistPow2(point.Main.X, point.Main.Y, x, y);

            // The comparison is strict, so a point exactly on the half-radius circle is not hit.
            return distPow2 < rad2;
        }

        /// <summary>
        /// Get point by mouse position with ignored point
        /// </summary>
        protected PointAddress GetPointByMousePos(LedStrip strip, float x, float y, PointAddress ignorePointAddr)
        {
            // A null strip yields the empty address instead of an exception.
            if (strip == null)
            {
                return PointAddress.None();
            }
            
            // The strip index comes from the global strip list. A strip that is not in that list
            // gets -1, and the returned address then carries -1 as its strip index.
            int stripIndex = ApplicationController.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
            // minDist starts at float.MaxValue, so the first examined point always becomes the
            // candidate. If no point is examined, the final radius test rejects the result.
            float minDist = float.MaxValue;
            PointAddress pointAddr = PointAddress.None();
            List<Segment> segments = strip.Segments;

            for (int i = 0; i < segments.Count; i++)
            {
                Segment segment1 = segments[i];
                List<BezierPt> points = segment1.Points;
                for (int j = 0; j < points.Count; j++)
                {
                    BezierPt point = points[j];
                    // Only the segment and point indices of ignorePointAddr are compared, not its
                    // strip index. The same segment and point position is therefore skipped
                    // whatever strip the ignored address names.
                    if (ignorePointAddr.segIndex != i || ignorePointAddr.ptIndex != j)
                    {
                        float distPow2 = MathUtils.DistPow2(point.Main.X, point.Main.Y, x, y);
                        // The strict comparison keeps the earlier point when two points are
                        // equally close, so ties resolve in segment order and then point order.
                        if (distPow2 < minDist)
                        {
                            minDist = distPow2;
                            // Both flags are false, so the address names a point's main position
                            // rather than either of its control handles.
                            pointAddr = new PointAddress(stripIndex, i, j, false, false);
                        }
                    }
                }
            }

            // Only the single nearest point is checked against the radius. A nearest point outside
            // half of rad returns the empty address even when the strip has points.
            float rad = (float)editorContext.GetEditorWindow().ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float dist = (float)Math.Sqrt(minDist);
            return dist < rad / 2 ? pointAddr : PointAddress.None();
        }

        /// <summary>
        /// Get point by mouse position with ignored point
        /// </summary>
        protected List<PointAddress> GetPointsByMousePos(LedStrip strip, float x, float y, PointAddress ignorePointAddr)
        {
            // Unlike GetPointByMousePos, this collects every main point inside the radius instead
            // of only the nearest one, and returns an empty list on a null strip.
            List<PointAddress> founded = new List<PointAddress>();
            if (strip == null)
            {
                return founded;
            }
            
            int stripIndex = ApplicationController.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
            float rad = (float)editorContext.GetEditorWindow().ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            // The squared half-radius is compared directly against squared distances, so no square
            // root is needed per point.
            float rad2 = (rad / 2) * (rad / 2);
            List<Segment> segments = strip.Segments;

            for (int i = 0; i < segments.Count; i++)
            {
                Segment segment1 = segments[i];
                List<BezierPt> points = segment1.Points;
                for (int j = 0; j < points.Count; j++)
                {
                    BezierPt point = points[j];
                    if (ignorePointAddr.segIndex != i || ignorePointAddr.ptIndex != j)
                    {
                        float distPow2 = MathUtils.DistPow2(point.Main.X, point.Main.Y, x, y);
                        if (distPow2 < rad2)
                        {
                            // Addresses are appended in segment order and then point order, and
                            // the ignored position is excluded. Both flags are false, so each
                            // address refers to a main point.
                            founded.Add(new PointAddress(stripIndex, i, j, false, false));
                        }
                    }
                }
            }
            return founded;
        }

        /// <summary>
        /// Get point by mouse position with ignored point
        /// </summary>
        protected PointAddress GetEndPointByMousePos(LedStrip strip, float x, float y, PointAddress ignorePointAddr)
        {
            // Only the first and last point of each segment take part, which makes this a hit test
            // for segment endpoints. Unlike the other point lookups, strip is used without a null
            // check.
            StripCollection workspace = ApplicationController.GetInstance().Context.WEStrips;
            int stripIndex = workspace.LEDStrips.IndexOf(strip);
            float minDist = float.MaxValue;
            PointAddress pointAddr = PointAddress.None();
            List<Segment> segments = strip.Segments;

            for (int i = 0; i < segments.Count; i++)
            {
                Segment segment1 = segments[i];
                List<BezierPt> points = segment1.Points;
                int index1 = 0;
                // For a one-point segment index1 and index2 are both zero. The second check then
                // compares the same distance with a strict less-than and leaves the candidate
                // unchanged.
                int index2 = points.Count - 1;

                if (ignorePointAddr.segIndex != i || ignorePointAddr.ptIndex != index1)
                {
                    BezierPt point1 = points[index1];
                    float dist1 = MathUtils.DistPow2(point1.Main.X, point1.Main.Y, x, y);
                    if (dist1 < minDist)
                    {
                        minDist = dist1;
                        pointAddr = new PointAddress(stripIndex, i, index1, false, false);
                    }
                }
                if (ignorePointAddr.segIndex != i || ignorePointAddr.ptIndex != index2)
                {
                    BezierPt point2 = points[index2];
                    float dist2 = MathUtils.DistPow2(point2.Main.X, point2.Main.Y, x, y);
                    if (dist2 < minDist)
                    {
                        minDist = dist2;
                        pointAddr = new PointAddress(stripIndex, i, index2, false, false);
                    }
                }
            }

            // This uses the same acceptance rule as GetPointByMousePos: the nearest endpoint must
            // lie closer than half of the scaled sensitivity radius.
            float rad = (float)editorContext.GetEditorWindow().ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float dist = MathF.Sqrt(minDist);
            return dist < rad / 2 ? pointAddr : PointAddress.None();
        }


        /// <summary>
        /// Get Grid object by (x;y)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        protected int GetGridByMouse(float x, float y)
        {
            // Returns the index of the first grid whose rectangle contains (x, y), or -1 when none
            // does.
            GridCollection workspace = ApplicationController.GetInstance().Context.WEGrids;
            for (int i = 0; i < workspace.Grids.Count; i++)
            {
                PlotElement grid = workspace.Grids[i];
                // FixedGrid instances are skipped, so they are never returned even when the point
                // lies inside them.
                if (!(grid is FixedGrid))
                {
                    // The test is half-open: the start edges are inside and the end edges are
                    // outside. Two grids that share an edge therefore never both claim a point on
                    // that edge.
                    if ((grid.StartPt.X <= x && x < grid.EndPt.X) &&
                        (grid.StartPt.Y <= y && y < grid.EndPt.Y))
                    {
                        // The returned index counts positions in the full Grids list, including
                        // skipped FixedGrid entries, so it can be used directly to index Grids.
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Get Object index by (x; y) position
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        protected GridCell GetObjectByMouse(float x, float y, int ignoreObjIndex)
        {
            // Finds the segment nearest to (x, y) across all strips. It measures distance both to
            // main points and to the span that joins each point to its predecessor, and returns
            // the strip and segment indices as a GridCell, or GridCell.Invalid when the nearest
            // distance is outside the radius.
            float minDist = float.MaxValue;
            GridCell founded = GridCell.Invalid();

            // This overload reads strips from this.context, while most other lookups go through
            // ApplicationController.
            AvaloniaList<LedStrip> strips = context.WEStrips.LEDStrips;
            for (int stripIndex = 0; stripIndex < strips.Count; stripIndex++)
            {
                LedStrip strip1 = strips[stripIndex];
                List<Segment> segments1 = strip1.Segments;
                for (int i = 0; i < segments1.Count; i++)
                {
                    // ignoreObjIndex is matched against the segment index inside every strip. The
                    // segment at that position is therefore skipped in each strip, not just in
                    // one.
                    if (ignoreObjIndex == i)
                    {
                        continue;
                    }
                    Segment segment1 = segments1[i];

                    List<BezierPt> points = segment1.Points;
                    for (int j = 0; j < points.Count; j++)
                    {
                        BezierPt point = points[j];
                        /// Main point
                        float distPow2 = MathUtils.DistPow2(point.Main.X, point.Main.Y, x, y);
                        if (distPow2 < minDist)
                        {
                            minDist = distPow2;
                            founded = new GridCell(stripIndex, i);
                        }

                        /// Control point LEFT
                        if (j != 0)
                        {
                            // Inside this branch j is never zero, so point0 is the preceding point
                            // and the span examined runs from point0 to point.
                            BezierPt point0 = points[j != 0 ? j - 1 : points.Count - 1];
                            // The span type is decided by the preceding point's flags. A curve or
                            // smooth predecessor gives a cubic Bezier built from point0's main and
                            // right handle and point's left handle and main, and its distance is
                            // estimated from 100 samples.
                            if (point0.IsCurve || point0.IsSmooth)
                            {
                                /// Bezier curve
                                float minDistPow2 = MathUtils.BezierDistPow2(point0.Main.X, point0.Main.Y,
                                                                           point0.Right.X, point0.Right.Y,
                                                                           point.Left.X, point.Left.Y,
                                                                           point.Main.X, point.Main.Y,
                                                                           x, y, 100 /* segments */);
                                if (minDistPow2 < minDist)
                                {
                                    minDist = minDistPow2;
                                    founded = new GridCell(stripIndex, i);
                                }
                            }
                            else
                            {
                                // For a linear span the distance is measured to the straight line
                                // between the two main points.
                                float minDistPow2 = MathUtils.DistFromLinePow2(point0.Main.X, point0.Main.Y,
                                                                          point.Main.X, point.Main.Y,
                                                                          x, y);
                                if (minDistPow2 < minDist)
                                {
                                    minDist = minDistPow2;
                                    founded = new GridCell(stripIndex, i);
                                }
                            }
                        }
                    }
                }
            }

            // The square root of the best squared distance is compared with half of the scaled
            // radius. A strip list with no points leaves minDist at MaxValue and returns Invalid.
            float rad = (float)editorContext.GetEditorWindow().ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float dist = MathF.Sqrt(minDist);
            return dist < rad / 2 ? founded : GridCell.Invalid();
        }

        /// <summary>
        /// Get object index by mouse
        /// </summary>
        /// <param name="strip"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="ignoreObjIndex"></param>
        /// <returns></returns>
        protected int GetObjectByMouse(LedStrip strip, float x, float y, int ignoreObjIndex)
        {
            // This is the single-strip variant of the segment hit test. It returns the segment
            // index within strip, or -1 when nothing lies within the radius. strip must be
            // non-null.
            float minDist = float.MaxValue;
            int founded = -1;

            List<Segment> segments1 = strip.Segments;
            for (int i = 0; i < segments1.Count; i++)
            {
                // The segment at ignoreObjIndex is excluded, for example when the segment being
                // dragged must not hit itself.
                if (ignoreObjIndex == i)
                {
                    continue;
                }
                Segment segment1 = segments1[i];

                List<BezierPt> points = segment1.Points;
                for (int j = 0; j < points.Count; j++)
                {
                    BezierPt point = points[j];
                    /// Main point
                    float distPow2 = MathUtils.DistPow2(point.Main.X, point.Main.Y, x, y);
                    if (distPow2 < minDist)
                    {
                        minDist = distPow2;
                        founded = i;
                    }

                    /// Control point LEFT
                    if (j != 0)
                    {
                        // Because j is nonzero here, point0 is always points[j - 1], and the span
                        // tested joins it to the current point.
                        BezierPt point0 = points[j != 0 ? j - 1 : points.Count - 1];
                        // A curve or smooth preceding point means the span is a cubic Bezier,
                        // sampled 100 times to approximate the minimum squared distance to (x, y).
                        if (point0.IsCurve || point0.IsSmooth)
                        {
                            /// Bezier curve
                            float minDistPow2 = MathUtils.BezierDistPow2(point0.Main.X, point0.Main.Y,
                                                                       point0.Right.X, point0.Right.Y,
                                                                       point.Left.X, point.Left.Y,
                                                                       point.Main.X, point.Main.Y,
                                                                       x, y, 100 /* segments */);
                            if (minDistPow2 < minDist)
                            {
                                minDist = minDistPow2;
                                founded = i;
                            }
                        }
                        else
                        {
                            // Otherwise the span is a straight line between the two main points,
                            // and its squared distance is compared on the same scale as the point
                            // distances.
                            float minDistPow2 = MathUtils.DistFromLinePow2(point0.Main.X, point0.Main.Y,
                                                                      point.Main.X, point.Main.Y,
                                                                      x, y);
                            if (minDistPow2 < minDist)
                            {
                                minDist = minDistPow2;
                                founded = i;
                            }
                        }
                    }
                }
            }

            // The same half-radius rule as the other lookups decides whether the nearest segment
            // is returned or -1.
            float rad = (float)editorContext.GetEditorWindow().ConvertFrom(context.MouseSensitive) * s_pointSizeCoef;
            float dist = MathF.Sqrt(minDist);
            return dist < rad / 2 ? founded : -1;
        }

        /// <summary>
        /// Get control point on mouse
        /// </summary>
        protected PointAddress GetControlPointOnMouse(LedStrip strip, float x, float y)
        {
            // Finds the nearest visible Bezier control handle. Only segments that are currently
            // selected and belong to strip are searched, so the handles of unselected segments can
            // never be grabbed.
            float minDist = float.MaxValue;
            bool isRightControl = false;
            List<BezierPt> points = null;

            int segIndex = -1;
            int ptIndex = -1;
            if (strip == null)
            {
                return PointAddress.None();
            }
            int stripIndex = ApplicationController.GetInstance().Context.WEStrips.LEDStrips.IndexOf(strip);
            /// selected segments
            foreach (Segment segment in context.AppContext.GetSelectedSegments())
            {
                // Selected segments from other strips give -1 here and are ignored.
                int sIndex = strip.Segments.IndexOf(segment);
                if (sIndex >= 0)
                {
                    points = segment.Points;
                    // An empty selected segment has no handles and is skipped.
                    if (points.Count == 0)
                    {
                        continue;
                    }

                    for (int i = 0; i < points.Count; i++)
                    {
                        BezierPt point = points[i];
                        // The first point has no predecessor, so its left handle counts only when
                        // the point itself is smooth.
                        BezierPt point0 = i != 0 ? points[i - 1] : null;

                        float dist_l;
                        float dist_r;

                        float lx = point.Left.X;
                        float ly = point.Left.Y;
                        float rx = point.Right.X;
                        float ry = point.Right.Y;


                        /// point control left -> point0 control right
                        if ((point0 != null && (point0.IsCurve || point0.IsSmooth))
                           || point.IsSmooth)
                        {
                            // The left handle is considered when it is shown: when the previous
                            // point starts a curve or smooth span, or when this point is smooth.
                            dist_l = MathUtils.DistPow2(lx, ly, x, y);
                            if (dist_l < minDist)
                            {
                                minDist = dist_l;
                                segIndex = sIndex;
                                ptIndex = i;
                                // A left-handle hit stores true in isRightControl, and a
                                // right-handle hit stores false. The returned address carries this
                                // flag and its negation in that order.
                                isRightControl = true;
                            }
                        }
                        if (point.IsCurve || point.IsSmooth)
                        {
                            // The right handle is considered only when this point starts a curve
                            // or smooth span. Because the comparison is strict, on a tie it cannot
                            // replace a left handle already chosen at the same distance.
                            dist_r = MathUtils.DistPow2(rx, ry, x, y);
                            if (dist_r < minDist)
                            {
                                minDist = dist_r;
                                segIndex = sIndex;
                                ptIndex = i;
                                isRightControl = false;
                            }
                        }
                    }
                }
            }

            {
                // This radius comes from InvProjSize applied to the already scaled sensitivity,
                // while the other lookups scale after ConvertFrom. If no handle was examined,
                // minDist stays at MaxValue and the empty address is returned.
                float rad = (float)editorContext.GetEditorWindow().InvProjSize(context.MouseSensitive * s_pointSizeCoef);
                float dist = MathF.Sqrt(minDist);
                return dist < rad / 2 ? new PointAddress(stripIndex, segIndex, ptIndex, isRightControl, !isRightControl) : PointAddress.None();
            }
        }

        /// <summary>
        /// Draw background
        /// </summary>
        /// <param name="canvas"></param>
        public virtual void DrawBackground(SKCanvas canvas)
        {
            // The base background consists only of the blanking jumps. An override that still
            // wants them must call this base method.
            DrawBlankingJumps(canvas);
        }

        /// <summary>
        /// Draw foreground
        /// </summary>
        /// <param name="canvas"></param>
        public virtual void DrawForeground(SKCanvas canvas)
        {

        }

        /// <summary>
        /// Draw segments
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="canvas"></param>
        /// <param name="color"></param>
        /// <param name="selColor"></param>
        public virtual void DrawSegments(List<Segment> segments, SKCanvas canvas, StripEditorUC editorUC, SKColor color, SKColor selColor)
        {
            // Selection is read once from the global context before the loop, and each segment's
            // colour is chosen by membership in that list.
            List<Segment> selSegments = ApplicationController.GetInstance().Context.GetSelectedSegments();

            using (SKPaint paint = new SKPaint())
            {
                paint.IsAntialias = true;
                // Stroke width and dot radius are both two device pixels expressed in the editor's
                // units through Width1px, so lines keep their on-screen thickness at any zoom.
                paint.StrokeWidth = 2 * editorContext.Width1px;

                paint.FilterQuality = SKFilterQuality.High;
                paint.IsDither = true;

                float pointSize = 2 * editorContext.Width1px;

                for (int i = 0; i < segments.Count; i++)
                {
                    Segment segment = segments[i];

                    if (segment.Points.Count == 0)
                    {
                        continue;
                    }

                    // Selected segments are drawn in selColor and all others in color.
                    paint.Color = selSegments.Contains(segment) ? selColor : color;
                    /// 1 point only
                    if (segment.Points.Count == 1)
                    {
                        // A one-point segment has no span to stroke, so it is drawn as a filled
                        // dot. The style switches back to Stroke for the next multi-point segment.
                        paint.Style = SKPaintStyle.Fill;
                        canvas.DrawCircle(editorUC.Proj(segment.Points[0].MainSK), pointSize, paint);
                        continue;
                    }
                    else
                    {
                        paint.Style = SKPaintStyle.Stroke;
                    }

                    using (SKPath path = new SKPath())
                    {
                        // pt0 trails pt1 by one point, and the type of pt0 decides how the span
                        // from pt0 to pt1 is drawn.
                        BezierPt pt0, pt1 = segment.Points[0];
                        pt0 = pt1;
                        path.MoveTo(editorUC.Proj(pt1.MainSK));


                        for (int j = 1; j < segment.Points.Count; j++)
                        {
                            pt1 = segment.Points[j];
                            // A Linear span draws a straight line to the next main point. Any
                            // other type draws a cubic through pt0's right handle and pt1's left
                            // handle.
                            if (pt0.Type == BezierPt.SegmentType.Linear)
                            {
                                path.LineTo(editorUC.Proj(pt1.MainSK));
                            }
                            else
                            {
                                path.CubicTo(editorUC.Proj(pt0.RightSK),
                                             editorUC.Proj(pt1.LeftSK),
                                             editorUC.Proj(pt1.MainSK));
                            }
                            pt0 = pt1;
                        }
                        // The whole segment is drawn as one path, so antialiasing joins the spans
                        // without overlapping stroke ends.
                        canvas.DrawPath(path, paint);
                    }
                }
            }
        }

        /// <summary>
        /// Draw direction
        /// </summary>
        /// <param name="canvas"></param>
        protected virtual void DrawDirections(SKCanvas canvas, SKPaint paint)
        {

            // The arrow size cap is derived from the point size. For example, with
            // DrawingPointSize 10 and Width1px 1, rad is 10 × 0.8 × 1 × 1.5 = 12, and arrows are
            // at most 12 / 1.6 = 7.5 long.
            float rad = this.context.DrawingPointSize * s_pointSizeCoef * editorContext.Width1px * 1.5f;

            ActionContext mwindow = ApplicationController.GetInstance().Context;
            /// Draw SELECTED segment 'direction
            IAvaloniaReadOnlyList<int> stripIndexes = mwindow.SelStripIndexes;

            AvaloniaList<LedStrip> skeletons = mwindow.WEStrips.LEDStrips;
            // Only strips listed in SelStripIndexes get direction arrows. Each index is used
            // directly to index the strip list.
            foreach (int index in stripIndexes)
            {
                LedStrip strip = skeletons[index];
                for(int i = 0; i < strip.Segments.Count; i++)
                {
                    Segment seg = strip.Segments[i];

                    GridCell pointAddr = new GridCell(index, i);
                    if (strip.IsDigital)
                    {
                        // The colour has three levels. A strip in SelectedStrips whose segment
                        // address is in the segment selection gets the selected-segment colour, a
                        // strip in SelectedStrips otherwise gets the selected-strip colour, and
                        // any other strip gets the base colour. Digital and analog strips use
                        // separate palettes.
                        paint.Color = mwindow.SelectedStrips.Contains(strip) ? (mwindow.InSelSegAddresses(pointAddr) ?
                                                                                      this.editorContext.DigitalSelSegColor :
                                                                                      this.editorContext.DigitalSelColor) :
                                                                                      this.editorContext.DigitalColor;
                    }
                    else
                    {
                        paint.Color = mwindow.SelectedStrips.Contains(strip) ? (mwindow.InSelSegAddresses(pointAddr) ?
                                                                                       this.editorContext.AnalogSelSegColor :
                                                                                       this.editorContext.AnalogSelColor) :
                                                                                       this.editorContext.AnalogColor;
                    }

                    // One arrow is drawn for each pair of consecutive points, so a segment with n
                    // points gets n - 1 arrows and a one-point segment gets none.
                    for (int j = 0; j < seg.Points.Count - 1; j++)
                    {
                        BezierPt point = seg.Points[j];
                        // Despite its name, previousPoint holds the following point, at index j +
                        // 1. It is passed to DrawArrow as pt, and the current point is passed as
                        // previous.
                        BezierPt previousPoint = seg.Points[j + 1];
                        {
                            double x0 = editorUC.ProjX(point.Main.X);
                            double y0 = editorUC.ProjY(point.Main.Y);
                            double x1 = editorUC.ProjX(previousPoint.Main.X);
                            double y1 = editorUC.ProjY(previousPoint.Main.Y);
                            float dist = (float)Math.Sqrt(MathUtils.DistPow2(x0, y0, x1, y1));
                            // The arrow length is the smaller of one third of the projected chord
                            // and rad / 1.6. For example, a 15-pixel chord with rad 12 gives
                            // min(5, 7.5) = 5, which keeps arrows from outgrowing short spans.
                            DrawArrow(canvas, paint, previousPoint, point, MathF.Min(dist / 3, rad / 1.6f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draw direction for selected segments
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="paint"></param>
        protected virtual void DrawDirectionsForSelSegments(SKCanvas canvas, SKPaint paint)
        {
            // This has the same arrow layout and size rule as DrawDirections, but it runs over the
            // selected segments instead of the selected strips and always uses the
            // selected-segment colour.
            float rad = this.context.DrawingPointSize * s_pointSizeCoef * editorContext.Width1px * 1.5f;

            LedStrip strip;

            /// Draw SELECTED segment 'direction
            List<Segment> segments = ApplicationController.GetInstance().Context.GetSelectedSegments();
            Workspace2? ws = ApplicationController.GetInstance().Context.Workspace;

            GridCell addr;
            foreach (Segment segment in segments)
            {
                // Each segment's owning strip is found through its workspace address, because the
                // selection list holds segments without their strip.
                addr = ws.GetAddressBySegment(segment);
                strip = ws.GetStripFromAddress(addr.Row);

                if (strip.IsDigital)
                {
                    paint.Color = this.editorContext.DigitalSelSegColor;
                }
                else
                {
                    paint.Color = this.editorContext.AnalogSelSegColor;
                }

                for (int j = 0; j < segment.Points.Count - 1; j++)
                {
                    BezierPt point = segment.Points[j];
                    BezierPt previousPoint = segment.Points[j + 1];
                    {
                        double x0 = editorUC.ProjX(point.Main.X);
                        double y0 = editorUC.ProjY(point.Main.Y);
                        double x1 = editorUC.ProjX(previousPoint.Main.X);
                        double y1 = editorUC.ProjY(previousPoint.Main.Y);
                        float dist = (float)Math.Sqrt(MathUtils.DistPow2(x0, y0, x1, y1));
                        DrawArrow(canvas, paint, previousPoint, point, MathF.Min(dist / 3, rad / 1.6f));
                    }
                }
            }
        }

        /// <summary>
        /// Draw points
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="paint"></param>
        protected virtual void DrawPoints(SKCanvas canvas, SKPaint paint)
        {
            // Point markers are squares of side DrawingPointSize × 0.8 × Width1px × 0.6. For
            // example, a point size of 10 at Width1px 1 gives squares 4.8 wide.
            float rad = this.context.DrawingPointSize * s_pointSizeCoef * editorContext.Width1px * 0.6f;

            ActionContext mwindow = ApplicationController.GetInstance().Context;
            IAvaloniaReadOnlyList<int> stripIndexes = mwindow.SelStripIndexes;
            AvaloniaList<LedStrip> skeletons = mwindow.WEStrips.LEDStrips;

            foreach(int index in stripIndexes)
            {
                LedStrip strip = skeletons[index];

                for (int i = 0; i < strip.Segments.Count; i++)
                {
                    Segment seg = strip.Segments[i];

                    GridCell pointAddr = new GridCell(index, i);
                    if (strip.IsDigital)
                    {
                        // Unlike DrawDirections, the highlighted colours here apply only to the
                        // strip equal to SelectedStrip, not to every strip in SelectedStrips.
                        paint.Color = mwindow.SelectedStrip == strip ? 
                                        (mwindow.InSelSegAddresses(pointAddr) ? 
                                            this.editorContext.DigitalSelSegColor : 
                                            this.editorContext.DigitalSelColor) : 
                                    this.editorContext.DigitalColor;
                    }
                    else
                    {
                        paint.Color = mwindow.SelectedStrip == strip ? 
                                        (mwindow.InSelSegAddresses(pointAddr) ? 
                                            this.editorContext.AnalogSelSegColor : 
                                            this.editorContext.AnalogSelColor) : 
                                      this.editorContext.AnalogColor;
                    }

                    for (int j = 0; j < seg.Points.Count; j++)
                    {
                        PointF pt = seg.Points[j].Main;

                        // The square is offset by half its side so that it is centred on the
                        // projected main point.
                        canvas.DrawRect((float)editorUC.ProjX(pt.X) - rad / 2,
                                        (float)editorUC.ProjY(pt.Y) - rad / 2,
                                        rad,
                                        rad,
                                        paint);
                    }
                }
            }
        }

        /// <summary>
        /// Draw segment number
        /// </summary>
        protected void DrawSegmentNumber(SKCanvas canvas)
        {
            // radMouse matches the point marker size and moves the label clear of the point it
            // labels.
            float radMouse = this.context.DrawingPointSize * s_pointSizeCoef * editorContext.Width1px * 0.6f;

            List<Segment> segments = ApplicationController.GetInstance().Context.GetSelectedSegments();
            Workspace2? ws = ApplicationController.GetInstance().Context.Workspace;

            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Stroke;
                paint.IsAntialias = true;

                paint.Color = new SKColor(255, 255, 255);
                paint.TextSize = 12;
                string sIndex = "";

                foreach (Segment seg in segments)
                {
                    GridCell addr = ws.GetAddressBySegment(seg);  
                    LedStrip strip = ws.GetStripFromAddress(addr.Row);
                    // The label is the segment's 1-based position within its strip, so the first
                    // segment shows "1".
                    int index = strip.Segments.IndexOf(seg);
                    sIndex = (index + 1).ToString() ?? "";
                    // The label is anchored to the middle sample of the segment's curve rather
                    // than to a point, so it sits on the curve even when the segment is long.
                    Avalonia.Point representativePoint = GetRepresentativePoint(seg);

                    SKRect measure = new SKRect();
                    paint.MeasureText(sIndex, ref measure);
                    // Subtracting radMouse from both projected coordinates places the text up and
                    // to the left of the anchor.
                    float x = (float)editorUC.ProjX((float)representativePoint.X) - radMouse;
                    float y = (float)editorUC.ProjY((float)representativePoint.Y) - radMouse;

                    canvas.DrawText(sIndex, new SKPoint(x, y), paint);
                }
            }
        }

        /// <summary>
        /// Draws blanking jumps on the border of the two segments
        /// </summary>
        protected void DrawBlankingJumps(SKCanvas canvas)
        {
            // Draws a thin straight line for each strip from the last point of each segment to the
            // first point of the next segment, which shows the gap that joins consecutive
            // segments.
            StripEditorUC editorUC = editorContext.GetEditorWindow();
            StripCollection workspace = ApplicationController.GetInstance().Context.WEStrips;

            foreach(LedStrip strip in workspace.LEDStrips)
            {
                // A new paint is created and disposed for each strip, with a one-pixel stroke in
                // the blanking colour.
                using (SKPaint paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Stroke;
                    paint.IsAntialias = true;

                    paint.Color = editorContext.BlankColor;
                    paint.StrokeWidth = editorContext.Width1px;

                    paint.FilterQuality = SKFilterQuality.High;
                    paint.IsDither = true;

                    // The loop starts at the second segment so that each iteration pairs a segment
                    // with its predecessor; a strip with fewer than two segments draws nothing.
                    for (int i = 1; i < strip.Segments.Count; i++)
                    {
                        Segment segment1 = strip.Segments[i - 1];
                        Segment segment2 = strip.Segments[i];
                        // A pair with an empty segment on either side has no endpoint to join and
                        // is skipped.
                        if (segment1.Points.Count == 0 || segment2.Points.Count == 0)
                        {
                            continue;
                        }

                        using (SKPath path = new SKPath())
                        {
                            BezierPt pt1 = segment1.Points[segment1.Points.Count - 1];
                            BezierPt pt2 = segment2.Points[0];
                            path.MoveTo(editorUC.Proj(pt1.MainSK));
                            path.LineTo(editorUC.Proj(pt2.MainSK));
                            canvas.DrawPath(path, paint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mouse double click. Default method
        /// </summary>
        /// <param name="x">1st screen x</param>
        /// <param name="y">1st screen y</param>
        /// <param name="isCtrlPressed">is CTRL key pressed</param>
        /// <param name="isShiftPressed">is SHIFT key pressed</param> 
        public virtual void MouseDoubleClick(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        /// <summary>
        /// Mouse down. Default method
        /// </summary>
        /// <param name="x">1st screen x</param>
        /// <param name="y">1st screen y</param>
        /// <param name="isCtrlPressed">is CTRL key pressed</param>
        /// <param name="isShiftPressed">is SHIFT key pressed</param> 
        public virtual void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        /// <summary>
        /// Mouse move.
        /// </summary>
        /// <param name="x">1st screen x (delta of sp position)</param>
        /// <param name="y">1st screen y (delta of sp position)</param>
        /// <param name="isCtrlPressed">is CTRL key pressed</param>
        /// <param name="isShiftPressed">is SHIFT key pressed</param> 
        public virtual void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        /// <summary>
        /// Mouse up. Default method
        /// </summary>
        /// <param name="x">1st screen x</param>
        /// <param name="y">1st screen y</param>
        /// <param name="isCtrlPressed">is CTRL key pressed</param>
        /// <param name="isShiftPressed">is SHIFT key pressed</param> 
        public virtual void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        /// <summary>
        /// Mouse wheel. Default method
        /// </summary>
        /// <param name="x">1st screen x</param>
        /// <param name="y">1st screen y</param>
        /// <param name="isCtrlPressed">is CTRL key pressed</param>
        /// <param name="isShiftPressed">is SHIFT key pressed</param>
        /// <param name="zDelta">wheel delta</param> 
        public virtual void MouseWheel(float x, float y, bool isCtrlPressed, bool isShiftPressed, Int16 zDelta)
        {
        }

        /// <summary>
        /// Key down
        /// </summary>
        /// <param name="keyEvent"></param>
        /// <param name="mouseX"></param>
        /// <param name="mouseY"></param>
        /// <param name="isCtrlPressed"></param>
        /// <param name="isShiftPressed"></param>
        public virtual void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        /// <summary>
        /// Key release
        /// </summary>
        /// <param name="keyEvent"></param>
        /// <param name="mouseX"></param>
        /// <param name="mouseY"></param>
        /// <param name="isCtrlPressed"></param>
        /// <param name="isShiftPressed"></param>
        public virtual void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        /// <summary>
        /// Mouse preview move. Default method
        /// </summary>
        /// <param name="x">1st screen x</param>
        /// <param name="y">1st screen y</param>
        /// <param name="isCtrlPressed">is CTRL key pressed</param>
        /// <param name="isShiftPressed">is SHIFT key pressed</param>
        /// <returns>true if point hit; false if not</returns>
        public virtual bool MousePreviewMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // The default reports no hit, so a tool that does not override this never claims the
            // pointer during preview.
            return false;
        }

        /// <summary>
        /// Get all points rectangle part
        /// </summary>
        public static Avalonia.Rect GetRectOfPoints(Segment strip)
        {
            // An empty segment gives a zero-sized rectangle at the origin.
            if (strip.Points.Count == 0)
            {
                return new Avalonia.Rect(0, 0, 0, 0);
            }

            // The min/max sentinels are replaced by the first point, so a one-point segment gives
            // a zero-sized rectangle at that point.
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            foreach (BezierPt pt in strip.Points)
            {
                /// X
                if (pt.X < minX)
                {
                    minX = pt.X;
                }
                /// Y
                if (pt.Y < minY)
                {
                    minY = pt.Y;
                }

                /// X
                if (maxX < pt.X)
                {
                    maxX = pt.X;
                }
                /// Y
                if (maxY < pt.Y)
                {
                    maxY = pt.Y;
                }
            }
            // Only the points' X and Y take part; control handles and curve bulges are ignored.
            // For example, points (1,5) and (4,2) give a rectangle at (1,2) with size 3 × 3.
            return new Avalonia.Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Get all points rectangle part
        /// </summary>
        public static Avalonia.Rect GetRectOfPoints(List<Segment> segments)
        {
            // Builds the union of the per-segment point rectangles, growing the bounds edge by
            // edge.
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            foreach (Segment strip in segments)
            {
                // An empty segment contributes the zero rectangle at the origin, so the union then
                // also covers (0,0).
                Avalonia.Rect rect = GetRectOfPoints(strip);
                /// X
                if (rect.Left < minX)
                {
                    minX = (float)rect.Left;
                }
                /// Y
                if (rect.Top < minY)
                {
                    minY = (float)rect.Top;
                }

                /// X
                if (maxX < rect.Right)
                {
                    maxX = (float)rect.Right;
                }
                /// Y
                if (maxY < rect.Bottom)
                {
                    maxY = (float)rect.Bottom;
                }
            }
            return new Avalonia.Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Get all curves rectangle part
        /// </summary>
        public static Avalonia.Rect GetRectOfCurves(Segment strip)
        {
            // The curve is sampled with DEFAULT_BEZIER_POINTS_COUNT points per span, so the
            // rectangle includes curve bulges that lie beyond the main points, within the sampling
            // accuracy.
            List<PointF> points = strip.ConvertToPoints(DEFAULT_BEZIER_POINTS_COUNT);
            
            // A null sample list gives a zero-sized rectangle at the origin.
            if(points == null)
            {
                return new Avalonia.Rect(0, 0, 0, 0);
            }

            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            foreach (PointF pt in points)
            {
                /// X
                if (pt.X < minX)
                {
                    minX = pt.X;
                }
                /// Y
                if (pt.Y < minY)
                {
                    minY = pt.Y;
                }

                /// X
                if (maxX < pt.X)
                {
                    maxX = pt.X;
                }
                /// Y
                if (maxY < pt.Y)
                {
                    maxY = pt.Y;
                }
            }

            // The sample list is cleared after the bounds are read; the returned rectangle holds
            // copied floats, not references into the list.
            points.Clear();
            return new Avalonia.Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Get representative point (point in the middle of the curve)
        /// </summary>
        public static Avalonia.Point GetRepresentativePoint(Segment strip)
        {
            // The middle is taken by sample index, not by measured arc length, from the same
            // sampling as GetRectOfCurves.
            List<PointF> points = strip.ConvertToPoints(DEFAULT_BEZIER_POINTS_COUNT);

            if (points == null)
            {
                return new Avalonia.Point(0, 0);
            }
            /// no points
            if(points.Count == 0)
            {
                return new Avalonia.Point(0, 0);
            }
            /// 1 point
            if (points.Count == 1)
            {
                return new Avalonia.Point(points[0].X, points[0].Y);
            }
            /// 2 points
            if (points.Count == 2)
            {
                // With two samples the result is their midpoint.
                return new Avalonia.Point((points[0].X + points[1].X) / 2d, (points[0].Y + points[1].Y) / 2d);
            }
            /// odd
            /// Ex. Count = 5;
            ///     5 % 2 = 1 - odd
            ///     return points[0, 1, 2, 3, 4][5 / 2 = 2];
            if (points.Count % 2 == 1)
            {
                return new Avalonia.Point(points[points.Count / 2].X, points[points.Count / 2].Y);
            }
            /// even
            /// Ex. Count = 6;
            ///     6 % 2 = 0 - even
            ///     return (points[6 / 2 - 1 = 2] + points[6 / 2 = 3]) / 2;
            return new Avalonia.Point((points[points.Count / 2 - 1].X + points[points.Count / 2].X) / 2d,
                                (points[points.Count / 2 - 1].Y + points[points.Count / 2].Y) / 2d);
        }

        /// <summary>
        /// Get all curves rectangle part
        /// </summary>
        public static Avalonia.Rect GetRectOfCurves(List<Segment> segments)
        {
            // This is the curve counterpart of the point union above. A segment that has a null
            // sample list contributes the origin rectangle.
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;

            foreach (Segment strip in segments)
            {
                Avalonia.Rect rect = GetRectOfCurves(strip);
                /// X
                if (rect.Left < minX)
                {
                    minX = (float)rect.Left;
                }
                /// Y
                if (rect.Top < minY)
                {
                    minY = (float)rect.Top;
                }

                /// X
                if (maxX < rect.Right)
                {
                    maxX = (float)rect.Right;
                }
                /// Y
                if (maxY < rect.Bottom)
                {
                    maxY = (float)rect.Bottom;
                }
            }
            return new Avalonia.Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Select objects by rect intersaction
        /// </summary>
        /// <param name="border"></param>
        /// <param name="isCtrlPressed"></param>
        /// <param name="selectStrips">
        /// true - select strips;
        /// false - select segments
        /// </param>
        protected void SelectObjectsByRect(Avalonia.Rect border, bool isCtrlPressed, bool selectStrips)
        {
            // Collects segment addresses hit by border and turns them into one selection command.
            // A segment is hit when its point bounding box lies inside, when any main point lies
            // inside, or when any sampled piece of its curve crosses the rectangle.
            AvaloniaList<LedStrip> skeletons = ApplicationController.GetInstance().Context.WEStrips.LEDStrips;
            List<GridCell> selSegAddresses = new List<GridCell>();

            // With Ctrl the existing selection is copied first so that new hits add to it; without
            // Ctrl the selection is rebuilt from the hits alone.
            if (isCtrlPressed)
            {
                /// current selection
                foreach (GridCell rObj in ApplicationController.GetInstance().Context.SelSegAddresses)
                {
                    selSegAddresses.Add(rObj);
                }
            }

            /// find all selected objects
            for (int i = 0; i < skeletons.Count; i++)
            {
                List<Segment> segments = skeletons[i].Segments;
                for (int j = 0; j < segments.Count; j++)
                {
                    GridCell rObj = new GridCell(i, j);
                    Segment seg = segments[j];
                    /// points rect (without curves)
                    float minX = float.MaxValue;
                    float minY = float.MaxValue;
                    float maxX = float.MinValue;
                    float maxY = float.MinValue;

                    foreach (BezierPt pt in seg.Points)
                    {
                        if (pt.X < minX)
                        {
                            minX = pt.X;
                        }
                        if (pt.Y < minY)
                        {
                            minY = pt.Y;
                        }
                        if (maxX < pt.X)
                        {
                            maxX = pt.X;
                        }
                        if (maxY < pt.Y)
                        {
                            maxY = pt.Y;
                        }
                    }

                    /// Check all points of strip are IN
                    if (border.Contains(new Avalonia.Point((double)minX, (double)minY)) &&
                        border.Contains(new Avalonia.Point((double)maxX, (double)maxY)))
                    {
                        // Addresses are added only once even when an address is already selected
                        // through Ctrl.
                        if (!selSegAddresses.Contains(rObj))
                        {
                            selSegAddresses.Add(rObj);
                        }
                    }
                    else
                    {
                        /// check some point is IN
                        List<BezierPt> points = seg.Points;
                        // Each main point is checked for containment, and the first point inside
                        // stops the loop.
                        for (int k = 0, size = points.Count; k < size; k++)
                        {
                            PointF pt = points[k].Main;
                            // A point inside border is enough to select the segment and end its
                            // tests.
                            if (border.Contains(new Avalonia.Point((double)pt.X, (double)pt.Y)))
                            {
                                if (!selSegAddresses.Contains(rObj))
                                {
                                    selSegAddresses.Add(rObj);
                                }
                                break;
                            }

                            /// check segments of strip cross with rect
                            List<PointF> converted = seg.ConvertToPoints(DEFAULT_BEZIER_POINTS_COUNT);
                            // Each consecutive pair of curve samples is tested as a line piece
                            // against border; the first crossing selects the segment and leaves
                            // the sample loop.
                            for (int m = 0, convSize = converted.Count - 1; m < convSize; m++)
                            {
                                if (IsIn(border, converted[m], converted[m + 1]))
                                {
                                    if (!selSegAddresses.Contains(rObj))
                                    {
                                        selSegAddresses.Add(rObj);
                                    }
                                    // The sample list is cleared before breaking, and it is also
                                    // cleared after a full pass with no crossing.
                                    converted.Clear();
                                    break;
                                }
                            }
                            converted.Clear();
                        }
                    }
                }
            }

            // When strips are selected, the strip of each hit segment is collected. The command
            // then replaces the strip selection with those strips and selects the hit segments.
            if(selectStrips)
            {
                IAvaloniaReadOnlyList<int> stripIndexes = ApplicationController.GetInstance().Context.SelStripIndexes;
                // getting strip by segment address
                List<int> selStripIndexes = new List<int>();
                foreach (GridCell addr in selSegAddresses )
                {
                    // The strip is resolved from the address row through the workspace and then
                    // located in the global strip list to get its index.
                    LedStrip strip = ApplicationController.GetInstance().Context.Workspace.GetStripFromAddress(addr.Row);
                    int stripIndex = skeletons.IndexOf(strip);
                    // The index list is kept free of duplicates, so a strip with several hit
                    // segments is added once.
                    if (selStripIndexes.IndexOf(stripIndex) == -1)
                    {
                        selStripIndexes.Add(stripIndex);   
                    }
                }

                if (0 < selStripIndexes.Count)
                {
                    // The command is composed of a segment selection reset, a selection clear,
                    // adding the found strips and selecting the hit segments, all under the label
                    // "Select segments".
                    context.ExecuteCommand(new
                            CompositeCommand(new StripIndexArg(-1),
                                  new SelectSegmentCommand(),
                                  new StripIndexArg(-1),
                                  new ClearSelectionCommand(),
                                  new AddStripOperation(selStripIndexes),
                                  new SelectSegmentCommand(selSegAddresses),
                                  true,
                                  "Select segments"), false);
                }
                else if (0 < stripIndexes.Count)
                {
                    // With no hits but an existing strip selection, the first currently selected
                    // strip is added back after the clear, along with the (possibly Ctrl-kept)
                    // segment addresses.
                    context.ExecuteCommand(new
                            CompositeCommand(new StripIndexArg(-1),
                                  new SelectSegmentCommand(),
                                  new StripIndexArg(-1),
                                  new ClearSelectionCommand(),
                                  new AddStripOperation(stripIndexes[0]),
                                  new SelectSegmentCommand(selSegAddresses),
                                  true,
                                  "Select segments"), false);
                }
                else
                {
                    // With no hits and no selected strips, only the segment selection is issued.
                    context.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                  new SelectSegmentCommand(selSegAddresses),
                                  true,
                                  "Select segments"), false);
                }
            }
            else
            {
                // In segment mode, strips are left untouched and only the segment addresses are
                // selected.
                context.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                              new SelectSegmentCommand(selSegAddresses),
                              true,
                              "Select segments"), false);
            }
        }

        /// <summary>
        /// Check is rect and segment cross
        /// </summary>
        protected bool IsIn(Avalonia.Rect border, PointF pt1, PointF pt2)
        {
            // Tests whether the line piece pt1–pt2 touches border, using outcodes for the quick
            // accept and reject cases and one edge intersection test for the rest.
            uint outcodePt1, outcodePt2;
            float rMinX, rMaxX, rMinY, rMaxY;

            float x1 = pt1.X, x2 = pt2.X;
            float y1 = pt1.Y, y2 = pt2.Y;

            outcodePt1 = (uint)ComputeOutcode(border, x1, y1);
            outcodePt2 = (uint)ComputeOutcode(border, x2, y2);

            /// One of the points is inside. Trivially accept
            if (outcodePt1 == 0 || outcodePt2 == 0)
            {
                // If either end is inside, the piece touches the rectangle.
                return true;
            }

            /// Bitwise AND is not 0. Trivially reject
            if ((outcodePt1 & outcodePt2) != 0)
            {
                // If both ends share an outside bit, such as both being LEFT, the piece lies
                // wholly beyond that edge and cannot cross.
                return false;
            }

            {
                uint outcodeOut = (outcodePt1 | outcodePt2);
                // A union of exactly 3 means one end is purely LEFT and the other purely RIGHT,
                // with both Y values in range, so the piece crosses the rectangle horizontally; 12
                // is the vertical equivalent. For example, with a 0..10 square, (-5,5) and (15,5)
                // give codes 1 and 2, and their union is 3.
                if (outcodeOut == 3 || outcodeOut == 12)
                {
                    return true;
                }

                PointF mPt = new PointF();
                PointF mPt1 = new PointF();

                /// Failed both tests, so calculate the line segment to clip
                /// from an outside point to an intersection with clip edge
                rMinX = MathF.Min((float)border.Left, (float)border.Right);
                // The bounds are normalised with Min and Max so that the edge points are built the
                // same way whichever of Top and Bottom holds the smaller value.
                rMaxX = MathF.Max((float)border.Left, (float)border.Right);
                rMinY = MathF.Min((float)border.Bottom, (float)border.Top);
                rMaxY = MathF.Max((float)border.Bottom, (float)border.Top);


                /// At least one Point is outside, compute intersection with one of the edges of the border rectangle
                if ((outcodePt1 & (uint)OutCode.CS_LEFT) != 0)           // First Point of line is left of border
                {
                    // Only pt1's code selects the edge. The checks run in order and each can
                    // overwrite the previous choice, so for a diagonal code such as LEFT|BOTTOM
                    // the BOTTOM or TOP edge wins.
                    mPt = new PointF(rMinX, rMinY);
                    mPt1 = new PointF(rMinX, rMaxY);
                }
                if ((outcodePt1 & (uint)OutCode.CS_RIGHT) != 0)          // First Point of line is right of border
                {
                    mPt = new PointF(rMaxX, rMinY);
                    mPt1 = new PointF(rMaxX, rMaxY);
                }
                if ((outcodePt1 & (uint)OutCode.CS_BOTTOM) != 0)         // First Point of line is below border						
                {
                    mPt = new PointF(rMinX, rMinY);
                    mPt1 = new PointF(rMaxX, rMinY);
                }
                if ((outcodePt1 & (uint)OutCode.CS_TOP) != 0)            // First Point of line is above border
                {
                    mPt = new PointF(rMinX, rMaxY);
                    mPt1 = new PointF(rMaxX, rMaxY);
                }

                // The result is the intersection of the piece with that single chosen edge.
                return IsIntersect(pt1, pt2, mPt, mPt1);
            }
        }

        /// <summary>
        /// Compute code for outside Point of segment
        /// </summary>
        /// <param name="border"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        protected OutCode ComputeOutcode(Avalonia.Rect border, float x, float y)
        {
            // Builds the outcode of (x, y) relative to border, one horizontal flag and one
            // vertical flag at most.
            OutCode code = OutCode.CS_INSIDE;          // initialised as being inside border

            float rMinX = MathF.Min((float)border.Left, (float)border.Right);
            float rMaxX = MathF.Max((float)border.Left, (float)border.Right);
            float rMinY = MathF.Min((float)border.Bottom, (float)border.Top);
            float rMaxY = MathF.Max((float)border.Bottom, (float)border.Top);

            if (x < rMinX)           // to the left of border
                code |= OutCode.CS_LEFT;
            else if (x > rMaxX)      // to the right of border
                code |= OutCode.CS_RIGHT;
            // CS_BOTTOM is set for y below the smaller Y bound and CS_TOP for y above the larger
            // one, so the flag names follow increasing Y, not screen direction.
            if (y < rMinY)           // above the border 
                code |= OutCode.CS_BOTTOM;
            else if (y > rMaxY)      // below the border
                code |= OutCode.CS_TOP;

            // For example, with a rectangle from (0,0) to (10,10), the point (-1,12) gets
            // LEFT|TOP, which is 9.
            return code;                // return calculated outcode value for points
        }

        // Three points are counter-clockwise e.g. the triangle 
        // points are NOT clockwise in terms of our coordinate system
        protected bool Ccw(PointF a, PointF b, PointF c)
        {
            // Compares the two cross-product terms of AB and AC; the strict comparison makes
            // collinear points return false.
            return (c.Y - a.Y) * (b.X - a.X) > (b.Y - a.Y) * (c.X - a.X);
        }

        // Return true if segments AB and CD intersect, notice that shared end point does not count as intersection
        protected bool IsIntersect(PointF a, PointF b, PointF c, PointF d)
        {
            // Two pieces cross when C and D lie on opposite sides of AB and A and B lie on
            // opposite sides of CD. Because Ccw is strict, touching ends and collinear overlaps do
            // not count.
            return Ccw(a, c, d) != Ccw(b, c, d) && Ccw(a, b, c) != Ccw(a, b, d);
        }

        /// <summary>
        /// Draws a two-line arrowhead at the middle of the span that starts at previous and ends at
        /// pt, with wings of length arrowSize in canvas units.
        /// </summary>
        protected void DrawArrow(SKCanvas canvas, SKPaint paint, BezierPt pt, BezierPt previous, float arrowSize)
        {
            PointF direction;

            BezierPt bPt;
            // The midpoint comes from splitting the span at t = 0.5, as a cubic when previous
            // starts a curve or smooth span and as a straight line otherwise, matching how
            // DrawSegments draws the span.
            if (previous.IsCurve || previous.IsSmooth)
            {
                bPt = BezierPt.BezierSegment(previous, pt, 0.5f);
            }
            else
            {
                bPt = BezierPt.LinearSegment(previous, pt, 0.5f);
            }

            /// direction from curve before end Point
            /// arrow wing angle: 30 degrees in radians
            float curWidth = MathF.PI / 6;
            // The vector runs from the split point's main position to its right handle, measured
            // after projection, so the angles are correct on screen.
            float startX = (float)editorUC.ProjX(bPt.Right.X);
            float startY = (float)editorUC.ProjY(bPt.Right.Y);
            float endX = (float)editorUC.ProjX(bPt.Main.X);
            float endY = (float)editorUC.ProjY(bPt.Main.Y);

            float dx = startX - endX;
            float dy = startY - endY;

            // Rotating the vector by π/6 (30 degrees) gives the first wing.
            MathUtils.Rotate(ref dx, ref dy, curWidth);

            // The rotated vector is normalised and then scaled, so the wing length is exactly
            // arrowSize whatever the handle distance.
            direction = MathUtils.GetNormalizedVector(dx, dy);
            direction = new PointF(direction.X * arrowSize, direction.Y * arrowSize);

            // The same vector is rebuilt from the unrotated coordinates, because the rotation
            // above changed dx and dy in place.
            startX = (float)editorUC.ProjX(bPt.Right.X);
            startY = (float)editorUC.ProjY(bPt.Right.Y);
            endX = (float)editorUC.ProjX(bPt.Main.X);
            endY = (float)editorUC.ProjY(bPt.Main.Y);

            dx = startX - endX;
            dy = startY - endY;

            // Rotating by -π/6 gives the second wing, symmetric with the first.
            MathUtils.Rotate(ref dx, ref dy, -curWidth);

            PointF direction2 = MathUtils.GetNormalizedVector(dx, dy);
            direction2 = new PointF(direction2.X * arrowSize, direction2.Y * arrowSize);

            // Both wings start at the projected split point, so their shared apex sits on the
            // curve.
            canvas.DrawLine((float)editorUC.ProjX(bPt.Main.X), (float)editorUC.ProjY(bPt.Main.Y), 
                            (float)editorUC.ProjX(bPt.Main.X) + direction.X, (float)editorUC.ProjY(bPt.Main.Y) + direction.Y, 
                            paint);

            canvas.DrawLine((float)editorUC.ProjX(bPt.Main.X), (float)editorUC.ProjY(bPt.Main.Y), 
                            (float)editorUC.ProjX(bPt.Main.X) + direction2.X, (float)editorUC.ProjY(bPt.Main.Y) + direction2.Y, 
                            paint);
        }

        /// <summary>
        /// Draw control points
        /// </summary>
        protected void DrawControls(BezierPt point1, BezierPt point2)
        {
            // Nothing is drawn unless point1 starts a curve or point2 is smooth.
            if (!point1.IsCurve && !point2.IsSmooth)
            {
                return;
            }

            PointF mainPt1 = point1.Main;
            PointF mainPt2 = point2.Main;

            PointF p1Pt = point1.Left;
            // The handles are copied into new PointF values before they are passed on.
            PointF p1PtNew = new PointF(p1Pt.X, p1Pt.Y);

            PointF p2Pt = point1.Right;
            PointF p2PtNew = new PointF(p2Pt.X, p2Pt.Y);

            // point1's left handle is paired with point1's main point, and point1's right handle
            // is paired with point2's main point.
            DrawControlPoint(mainPt1, p1PtNew, point1.IsSmooth);
            DrawControlPoint(mainPt2, p2PtNew, point2.IsSmooth);
        }

        /// <summary>
        /// Draw control point with line
        /// </summary>
        protected void DrawControlPoint(PointF center, PointF control, bool isSmooth)
        {
        }

        /// <summary>
        /// Draw control left points
        /// </summary>
        protected void DrawControlsLeft(BezierPt? point1, BezierPt? point2)
        {
            // A missing point on either side skips the drawing.
            if (point1 == null || point2 == null)
            {
                return;
            }
            // This uses the same visibility rule as DrawControls.
            if (!point1.IsCurve && !point2.IsSmooth)
            {
                return;
            }

            PointF mainPt1 = point1.Main;
            PointF p1Pt = point1.Left;

            PointF p1PtNew = new PointF(p1Pt.X, p1Pt.Y);

            DrawControlPoint(mainPt1, p1PtNew, point1.IsSmooth);
        }

        /// <summary>
        /// Draw control right points
        /// </summary>
        protected void DrawControlsRight(BezierPt? point1, BezierPt? point2)
        {
            if (point1 == null || point2 == null)
            {
                return;
            }
            if (!point1.IsCurve && !point2.IsSmooth)
            {
                return;
            }

            // The line is anchored at point2's main point and goes to point1's right handle, which
            // is the control that begins the span from point1 to point2.
            PointF mainPt1 = point2.Main;

            PointF p2Pt = point1.Right;
            PointF p2PtNew = new PointF(p2Pt.X, p2Pt.Y);

            DrawControlPoint(mainPt1, p2PtNew, point2.IsSmooth);
        }

        /// <summary>
        /// Draw rectangle
        /// </summary>
        protected void DrawRectangle(SKCanvas canvas, float x1, float y1, float x2, float y2, SKColor color)
        {
            // Draws a stroked outline of the workspace rectangle from (x1, y1) to (x2, y2) with a
            // paint that is created and disposed for each call.
            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Stroke;
                paint.IsAntialias = true;

                paint.Color = color;
                // The corner is projected with ProjX and ProjY and the extent with ProjW and
                // ProjH. A corner pair given in reverse order gives negative sizes.
                canvas.DrawRect((float)editorUC.ProjX(x1), (float)editorUC.ProjY(y1),
                                (float)editorUC.ProjW(x2 - x1), (float)editorUC.ProjH(y2 - y1)
                                , paint);
            }
        }

        /// <summary>
        /// Draw filled rectangle
        /// </summary>
        protected void DrawFilledRectangle(float x1, float y1, float x2, float y2)
        {
        }

        /// <summary>
        /// Draw circle
        /// </summary>
        protected void DrawCircle(float x, float y, bool filled)
        {
        }

        /// <summary>
        /// Draw square
        /// </summary>
        protected void DrawSquare(float x, float y, bool filled)
        {
        }

        /// <summary>
        /// Point size decreaser
        /// </summary>
        public static float GetPointSizeCoef()
        {
            // The coefficient is static, so every tool and every hit-test and drawing helper
            // shares the same value.
            return s_pointSizeCoef;
        }
    }
}
