/*
 * Base class for the tools of the video scene editor. It holds the window and editor contexts that
 * SetContexts installs and OnInit and OnDeinit clear, and gives subclasses shared helpers. These
 * helpers find which edge or corner of a rectangle lies under the mouse, which scene elements
 * contain a point and which of those is smallest, and whether a segment touches a rectangle. It
 * also draws element frames and arrowheads on Bezier paths. Input and drawing go through virtual
 * hooks that do nothing here, except DrawForeground.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Avalonia;
using Avalonia.Input;
using FenbeRa.Mathematics;
using FenbeRa.Bezier;
using SkiaSharp;
using Color = SkiaSharp.SKColor;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using LSS.Data.Scenes.VideoScenes;

namespace LSS.GUI.VideoScenes;

public class VSETool
{
    /// <summary>
    /// Handle positions of a rectangle: None means no handle hit, and All is never returned by
    /// GetControlByMouse.
    /// </summary>
    public enum ControlType : uint
    {
        None, LeftTop, Left, LeftBottom, Top, Bottom, RightTop, Right, RightBottom, All
    }

    /// <summary>
    /// Region bits for the segment test; each value is a distinct bit, so ComputeOutcode can OR two
    /// of them for a corner region.
    /// </summary>
    public enum OutCode : uint
    {
        CS_INSIDE = 0,
        CS_LEFT = 1,
        CS_RIGHT = 2, 
        CS_BOTTOM = 4,
        CS_TOP = 8
    };


    /// <summary>
    /// Set by SetContexts and cleared by OnInit and OnDeinit; methods that read these fields throw
    /// while they are null.
    /// </summary>
    protected WindowContext context;
    protected VSEContext editorContext;
    protected VideoSceneEditorUC editorUC;

    public VSETool()
    {
        Cursor = Cursor.Default;
    }

    /// <summary>
    /// Static, so one value is shared by every tool instance; GetPointSizeCoef exposes it.
    /// </summary>
    protected static float s_pointSizeCoef = 0.8f;
    public const int DEFAULT_BEZIER_POINTS_COUNT = 32;

    public virtual void OnInit()
    {
        this.editorContext = null;
        this.context = null;
    }

    public virtual void OnDeinit()
    {
        this.context = null;
        this.editorContext = null;
    }

    public virtual void Activate()
    {

    }

    public virtual void Unactivate()
    {

    }

    public virtual void Copy(VSETool tool)
    {
    }


    public Cursor Cursor { get; protected set; }

    public WindowContext GetContext()
    {
        return context;
    }

    public VSEContext GetEditorContext()
    {
        return editorContext;
    }

    /// <summary>
    /// Call this after OnInit, since OnInit resets both contexts to null; a null editorContext
    /// throws when EditorWindow is read.
    /// </summary>
    public void SetContexts(WindowContext context, VSEContext editorContext)
    {
        this.context = context;
        this.editorContext = editorContext;
        editorUC = editorContext.EditorWindow;
    }




    /// <summary>
    /// Corner squares of side 2*scale are tested before the edge strips of width scale, so a point
    /// near a corner reports the corner even though it also lies on an edge strip. Example: rect
    /// 10,20 to 110,70 with scale 4 gives a LeftTop square over x 6..14, y 16..24, and (9,40) falls
    /// in the Left strip x 8..12.
    /// </summary>
    protected ControlType GetControlByMouse(Rect rect, float x, float y)
    {
        x += editorContext.Width1px;
        y += editorContext.Width1px;

        // The mouse sensitivity is passed through InvProjH, so the hit zones keep the same size
        // whatever the zoom.
        float scale = (float)editorContext.EditorWindow.InvProjH(editorContext.EditorWindow.WindowContext.MouseSensitivity);

        var ctrlType = ControlType.None;

        float left = (float)rect.Left;
        float top = (float)rect.Top;
        float right = (float)rect.Right;
        float bottom = (float)rect.Bottom;

        // When the rectangle has both width and height, all eight handles are tested; a rectangle
        // of zero width and zero height skips every branch and yields None.
        if (left != right && top != bottom)      // ALL
        {
            if (MathUtils.Contains(new Rect(left - scale, top - scale, scale * 2.0f, scale * 2.0f), x, y))
                ctrlType = ControlType.LeftTop;
            else if (MathUtils.Contains(new Rect(left - scale, bottom - scale, scale * 2.0f, scale * 2.0f), x, y))
                ctrlType = ControlType.LeftBottom;
            else if (MathUtils.Contains(new Rect(right - scale, top - scale, scale * 2.0f, scale * 2.0f), x, y))
                ctrlType = ControlType.RightTop;
            else if (MathUtils.Contains(new Rect(right - scale, bottom - scale, scale * 2.0f, scale * 2.0f), x, y))
                ctrlType = ControlType.RightBottom;
            else if (MathUtils.Contains(new Rect(left - scale / 2.0f, top, scale, bottom - top), x, y))
                ctrlType = ControlType.Left;
            else if (MathUtils.Contains(new Rect(left, top - scale / 2.0f, right - left, scale), x, y))
                ctrlType = ControlType.Top;
            else if (MathUtils.Contains(new Rect(left, bottom - scale / 2.0f, right - left, scale), x, y))
                ctrlType = ControlType.Bottom;
            else if (MathUtils.Contains(new Rect(right - scale / 2.0f, top, scale, bottom - top), x, y))
                ctrlType = ControlType.Right;
        }   
        else if(left != right)      // LATS
        {
            if (MathUtils.Contains(new Rect(left - scale / 2.0f, bottom, scale, top - bottom), x, y))
                ctrlType = ControlType.Left;
            else if (MathUtils.Contains(new Rect(right - scale / 2.0f, bottom, scale, top - bottom), x, y))
                ctrlType = ControlType.Right;
        }
        else if(top != bottom)          // LAST
        {
            if (MathUtils.Contains(new Rect(left, top - scale / 2.0f, right - left, scale), x, y))
                ctrlType = ControlType.Top;
            else if (MathUtils.Contains(new Rect(left, bottom - scale / 2.0f, right - left, scale), x, y))
                ctrlType = ControlType.Bottom;
        }

        return ctrlType;
    }

    /// <summary>
    /// Returns the indexes of the edited scene's elements whose Rect contains the point, in scene
    /// order, or an empty list when none do.
    /// </summary>
    protected IList<int> GetVideoElementsByMouse(float x, float y)
    {
        var indexes = new List<int>();
        var videoScene = ApplicationController.GetInstance().Context.VideoSceneForEdit;

        for (int index = 0; index < videoScene.Elements.Count; index++)
        {
            var videoElement = videoScene.Elements[index];
            if (videoElement.Rect.Contains(new Avalonia.Point(x, y)))
                indexes.Add(index);
        }

        return indexes;
    }

    /// <summary>
    /// Returns the index with the smallest Rect area, or -1 for an empty list. Because the
    /// comparison is strict, the first of several equal areas wins. The indexes must be valid for
    /// the current VideoSceneForEdit.
    /// </summary>
    protected int GetMinVideoElem(IList<int> videoElementIndexes)
    {
        ActionContext appContext = ApplicationController.GetInstance().Context;
        VideoScene videoScene = appContext.VideoSceneForEdit;

        double minArea = double.MaxValue;
        int minElemIndex = -1;
        double area;

        foreach (int index in videoElementIndexes)
        {
            var rect = videoScene.Elements[index].Rect;
            area = rect.Width * rect.Height;
            if (area < minArea)
            {
                minElemIndex = index;
                minArea = area;
            }
        }

        return minElemIndex;
    }

    /// <summary>
    /// Same as the list overload, but only the keys are used, so on equal areas the winner depends
    /// on the dictionary's enumeration order.
    /// </summary>
    protected int GetMinVideoElem(IDictionary<int, ControlType> videoElementIndexes)
    {
        ActionContext appContext = ApplicationController.GetInstance().Context;
        VideoScene videoScene = appContext.VideoSceneForEdit;

        double minArea = double.MaxValue;
        int minElemIndex = -1;
        double area;

        foreach (int index in videoElementIndexes.Keys)
        {
            var rect = videoScene.Elements[index].Rect;
            area = rect.Width * rect.Height;
            if (area < minArea)
            {
                minElemIndex = index;
                minArea = area;
            }
        }

        return minElemIndex;
    }


    public virtual void DrawBackground(SKCanvas canvas)
    {
    }

    /// <summary>
    /// Outlines every element of the edited scene. The one compared equal to SelVideoElement gets
    /// SelRectColor and the rest get RectColor. The stroke is two on-screen pixels because its
    /// width is scaled by Width1px.
    /// </summary>
    public virtual void DrawForeground(SKCanvas canvas)
    {
        using var rectPaint = new SKPaint();
        rectPaint.Style = SKPaintStyle.Stroke;
        rectPaint.IsAntialias = true;
        rectPaint.StrokeWidth = 2.0f * editorContext.Width1px;
        rectPaint.FilterQuality = SKFilterQuality.High;
        rectPaint.IsDither = true;

        var appContext = ApplicationController.GetInstance().Context;
        VideoScene videoScene = appContext.VideoSceneForEdit;

        Rect videoElementRect;
        bool selected;

        foreach (var videoElement in videoScene.Elements)
        {
            videoElementRect = videoElement.Rect;

            selected = appContext.SelVideoElement == videoElement;

            rectPaint.Color  = selected
                ? editorContext.SelRectColor 
                : editorContext.RectColor;

            canvas.DrawRect(GUIUtils.RectToSKRect(videoElementRect), rectPaint);
        } 
    }

    public virtual void MouseDoubleClick(float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed) { }
    public virtual void MouseDown(float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed) { }
    public virtual void MouseMove(float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed) { }
    public virtual void MouseUp(float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed) { }
    public virtual void MouseWheel(float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed, short zDelta) { }
    public virtual void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed) { }
    public virtual void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed) { }

    public virtual void MousePreviewMove(ref bool refHandled, float x, float y, bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
    {
    }


    /// <summary>
    /// Results follow the checks below in order: an endpoint inside, a shared outside side, a full
    /// crossing along one axis, then a test against one chosen edge.
    /// </summary>
    protected bool IsIn(Rect border, PointF pt1, PointF pt2)
    {
        // Check if line (x1 ; y1) - (x2 ; y2) intersects (or is inside) clipping rectangle
        // Cohen-Sutherlend algorithm (https://ru.wikipedia.org/wiki/Алгоритм_Коэна_—_Сазерленда)
        // x1 y1 - 1st point
        // x2 y2 - 2nd point
        // xmin ymin xmax ymax - clipping rectangle
        // return true if line is inside (or intersects)

        float x1 = pt1.X, y1 = pt1.Y;
        float x2 = pt2.X, y2 = pt2.Y;

        uint code1 = (uint)ComputeOutcode(border, x1, y1), code2 = (uint)ComputeOutcode(border, x2, y2);

        // One endpoint inside the rectangle is enough.
        if (code1 == 0 || code2 == 0)
            return true;

        // Both endpoints beyond the same side, so the segment cannot reach the rectangle.
        if ((code1 & code2) != 0)
            return false;

        uint codes = code1 | code2;
        // One endpoint strictly left and the other strictly right (or below and above), with no
        // other bits set, means the segment spans the rectangle.
        if (codes == (uint)OutCode.CS_LEFT + (uint)OutCode.CS_RIGHT 
            || codes == (uint)OutCode.CS_BOTTOM + (uint)OutCode.CS_TOP)
            return true;

        //https://e-maxx.ru/algo/segments_intersection_checking - Пересечение отрезков
        PointF pt11 = new PointF(), pt12 = new PointF();

        // Min and max are taken so the test works whichever of Top and Bottom or Left and Right is
        // larger.
        float xMin = MathF.Min((float)border.Left, (float)border.Right);
        float xMax = MathF.Max((float)border.Left, (float)border.Right);
        float yMin = MathF.Min((float)border.Bottom, (float)border.Top);
        float yMax = MathF.Max((float)border.Bottom, (float)border.Top);

        // The edge is chosen from pt1's outcode only, and later checks overwrite earlier ones, so
        // for LEFT|TOP the top edge is used. Example: border 0..10 on both axes, pt1 (-5,5) gives
        // LEFT and pt2 (5,12) gives TOP. Their codes make 9, so the left edge from (0,0) to (0,10)
        // is tested, and the segment crosses it at y 8.5, giving true.
        if ((code1 & (uint)OutCode.CS_LEFT) != 0)
        {
            pt11 = new PointF(xMin, yMin); pt12 = new PointF(xMin, yMax);
        }
        if ((code1 & (uint)OutCode.CS_RIGHT) != 0)
        {
            pt11 = new PointF(xMax, yMin); pt12 = new PointF(xMax, yMax);
        }
        if ((code1 & (uint)OutCode.CS_BOTTOM) != 0)
        {
            pt11 = new PointF(xMin, yMin); pt12 = new PointF(xMax, yMin);
        }
        if ((code1 & (uint)OutCode.CS_TOP) != 0)
        {
            pt11 = new PointF(xMin, yMax); pt12 = new PointF(xMax, yMax);
        }

        return IsIntersect(new PointF(x1, y1), new PointF(x2, y2), pt11, pt12);
    }

    /// <summary>
    /// CS_BOTTOM and CS_TOP refer to smaller and larger y, not to screen direction.
    /// </summary>
    protected VSETool.OutCode ComputeOutcode(Rect border, float x, float y)
    {
        var outcode = VSETool.OutCode.CS_INSIDE;

        if (x < MathF.Min((float)border.Left, (float)border.Right))
            outcode |= VSETool.OutCode.CS_LEFT;

        if (x > MathF.Max((float)border.Left, (float)border.Right))
            outcode |= VSETool.OutCode.CS_RIGHT;

        if (y < MathF.Min((float)border.Bottom, (float)border.Top))
            outcode |= VSETool.OutCode.CS_BOTTOM;

        if (y > MathF.Max((float)border.Bottom, (float)border.Top))
            outcode |= VSETool.OutCode.CS_TOP;

        return outcode;
    }

    /// <summary>
    /// True when the cross product of a→b and a→c is positive. A zero result (collinear points)
    /// counts as false.
    /// </summary>
    protected bool Ccw(PointF a, PointF b, PointF c)
    {
        return (c.Y - a.Y) * (b.X - a.X) > (b.Y - a.Y) * (c.X - a.X);
    }

    /// <summary>
    /// Segments ab and cd intersect when each one's endpoints fall on opposite orientation sides of
    /// the other. Because Ccw folds zero into false, collinear and endpoint-touching cases are not
    /// treated separately.
    /// </summary>
    protected bool IsIntersect(PointF a, PointF b, PointF c, PointF d)
    {
        return Ccw(a, c, d) != Ccw(b, c, d) && Ccw(a, b, c) != Ccw(a, b, d);
    }

    /// <summary>
    /// The arrowhead sits at the midpoint of the segment from previous to pt. It uses a Bezier
    /// split when previous is a curve or smooth point and a linear split otherwise. Its direction
    /// comes from the split point's Main to its Right handle.
    /// </summary>
    protected void DrawArrow(SKCanvas canvas, SKPaint paint, BezierPt pt, BezierPt previous, float arrowSize)
    {
        BezierPt previousRight = previous.IsCurve || previous.IsSmooth 
            ? BezierPt.BezierSegment(previous, pt, 0.5f) : BezierPt.LinearSegment(previous, pt, 0.5f);

        // Each barb is rotated by 30 degrees, one each way.
        float arrowAngle = MathF.PI / 6.0f;

        // The vector is taken in projected screen coordinates, so arrowSize is in screen units
        // regardless of zoom.
        float arrowAX = (float)(editorUC.ProjX(previousRight.Right.X) - editorUC.ProjX(previousRight.Main.X));
        float arrowAY = (float)(editorUC.ProjY(previousRight.Right.Y) - editorUC.ProjY(previousRight.Main.Y));

        MathUtils.Rotate(ref arrowAX, ref arrowAY, arrowAngle);

        float arrowBX = (float)(editorUC.ProjX(previousRight.Right.X) - editorUC.ProjX(previousRight.Main.X));
        float arrowBY = (float)(editorUC.ProjY(previousRight.Right.Y) - editorUC.ProjY(previousRight.Main.Y));

        MathUtils.Rotate(ref arrowBX, ref arrowBY, -arrowAngle);

        // Normalising drops the handle length, so every barb is exactly arrowSize long.
        var vA = MathUtils.GetNormalizedVector(arrowAX, arrowAY);
        vA = new PointF(vA.X * arrowSize, vA.Y * arrowSize);

        var vB = MathUtils.GetNormalizedVector(arrowBX, arrowBY);
        vB = new PointF(vB.X * arrowSize, vB.Y * arrowSize);

        // Both barbs start at the projected midpoint.
        canvas.DrawLine((float)editorUC.ProjX(previousRight.Main.X), (float)editorUC.ProjY(previousRight.Main.Y), (float)editorUC.ProjX(previousRight.Main.X) + vA.X, (float)editorUC.ProjY(previousRight.Main.Y) + vA.Y, paint);
        canvas.DrawLine((float)editorUC.ProjX(previousRight.Main.X), (float)editorUC.ProjY(previousRight.Main.Y), (float)editorUC.ProjX(previousRight.Main.X) + vB.X, (float)editorUC.ProjY(previousRight.Main.Y) + vB.Y, paint);
    }


    public static float GetPointSizeCoef()
    {
        return s_pointSizeCoef;
    }
}
