/*
 * Turns a scrolling, Skia-drawn widget into the strip-scene editor by passing its pointer,
 * keyboard and drag-and-drop events to the tool the SSEContext currently holds. It also draws the
 * scene's LED strips between that tool's background and foreground layers. Every input handler
 * takes the LockManager write lock before it touches the tool, and rendering holds the read lock
 * for the whole frame. The last pointer position is kept in mouseX and mouseY so that key
 * handlers, whose events carry no position, can pass it on. A left press followed by enough
 * movement can become an outgoing drag-and-drop that carries data from the tool.
 */
global using StripSceneEditorUserControl = LSS.GUI.StripScenes.StripSceneEditorUC;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Skia;
using Avalonia.Threading;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;

using static FenbeRa.Bezier.BezierPt;
using static FenbeRa.GUIUtils.GUIUtils;

namespace LSS.GUI.StripScenes;

public class StripSceneEditorUC : ScrollingChildSkiaWidget
{
    /// <summary>
    /// Last pointer position in widget coordinates, updated by every pointer and drag handler;
    /// OnKeyDown and OnKeyUp pass these values to the tool.
    /// </summary>
    float mouseX = 0;
    float mouseY = 0;
    /// <summary>
    /// Position of the last press; StartDragging receives this point rather than the current one,
    /// so a drag is anchored where the button went down.
    /// </summary>
    Point startMovingPos;
    SSEContext editorContext;

    /// <summary>
    /// Set on press and cleared on release or when a drag starts; while it is non-null, a
    /// left-button move may still turn into a drag.
    /// </summary>
    PointerPressedEventArgs? pressedEventArg = null;

    public StripSceneEditorUC()
    {
        editorContext = new SSEContext(this);

        DragDrop.SetAllowDrop(this, true);

        AddHandler(DragDrop.DropEvent, OnDrop);
        AddHandler(DragDrop.DragOverEvent, OnDragOver);
        // DragLeave is not hooked on macOS, so there the tool's DragLeave is never called from
        // this widget and a drag that exits gets no notice.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            AddHandler(DragDrop.DragLeaveEvent, OnDragLeave);
    }

    public override bool IsHelpVisible => true;

    public SSEContext EditorContext => editorContext;

    /// <summary>
    /// Called when the strip-scene window saves. The editor's tools change the scene through
    /// commands as they act, so nothing is left to write here.
    /// </summary>
    public void Save()
    {
    }

    public override void OnHelp()
    {
        FenbeRa.GUIUtils.GUIUtils.OpenUrl("docs/stripscene/copypasteanimations/index.html", ParentWindow);
    }

    /// <summary>
    /// Always reports the Copy effect and records the position, even for non-text data; the tool's
    /// DragOver runs only when the payload contains text.
    /// </summary>
    private void OnDragOver(object? sender, DragEventArgs e)
    {
        var mp = GetMousePosition(e);

        using (LockManager.Instance.WriteLock())
        {
            e.DragEffects = DragDropEffects.Copy;
            mouseX = (float)mp.X;
            mouseY = (float)mp.Y;

            if (!e.Data.Contains(DataFormats.Text))
                return;

            var str = e.Data.GetText();

            editorContext.Tool.DragOver(mouseX, mouseY, str);
        }
    }

    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        var mp = GetMousePosition(e);

        using (LockManager.Instance.WriteLock())
        {
            mouseX = (float)mp.X;
            mouseY = (float)mp.Y;

            editorContext.Tool.DragLeave();
        }
    }

    /// <summary>
    /// The text is read under the write lock, but Tool.Drop runs after the lock is released; a drop
    /// without text updates the position and returns without calling Drop.
    /// </summary>
    private void OnDrop(object? sender, DragEventArgs e)
    {
        var mp = GetMousePosition(e);

        string str = "";

        using (LockManager.Instance.WriteLock())
        {
            mouseX = (float)mp.X;
            mouseY = (float)mp.Y;

            if (!e.Data.Contains(DataFormats.Text))
                return;

            str = e.Data.GetText();
        }

        editorContext.Tool.Drop(mouseX, mouseY, str);
    }

    protected override void OnScrollGLWidgetPointerDoublePressed(PointerPressedEventArgs e)
    {
        Focus();

        Point p = GetMousePosition(e);

        bool shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
        // Meta counts the same as Control, so either key sets the ctrl flag passed to the tool.
        bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
         (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

        using (LockManager.Instance.WriteLock())
        {
            mouseX = (float)p.X;
            mouseY = (float)p.Y;
            editorContext.Tool.MouseDoubleClick((float)p.X, (float)p.Y, ctrl, shift);
        }
    }

    protected override void OnScrollGLWidgetPointerPressed(PointerPressedEventArgs e)
    {
        Focus();

        Point p = GetMousePosition(e);

        // Stored before the tool sees the press so that a later move can start a drag from this
        // exact point.
        startMovingPos = p;

        bool shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
        bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
         (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

        pressedEventArg = e;

        using (LockManager.Instance.WriteLock())
        {
            mouseX = (float)p.X;
            mouseY = (float)p.Y;
            editorContext.Tool.MouseDown((float)p.X, (float)p.Y, ctrl, shift);
        }
    }

    /// <summary>
    /// Decides whether a left-button move starts a drag or is an ordinary move. A drag is tried
    /// only while a press is pending and the Distance between the current point and the pressed
    /// point is at least WindowContext.MouseSensitivity. For example, with sensitivity 4 and a
    /// distance of 3, no drag is tried and the move falls through to MouseMove.
    /// </summary>
    protected override void OnScrollGLWidgetPointerMoved(PointerEventArgs e)
    {
        bool isLeftPressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;

        if (isLeftPressed && pressedEventArg != null)
        {
            DataObject? dobj = null;

            using (LockManager.Instance.WriteLock())
            {
                var cp = GetPosition(e, this);
                var pp = GetPosition(pressedEventArg, this);

                if (WindowContext.MouseSensitivity <=
                    Distance(cp, pp))
                {
                    bool shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
                    bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                                (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                    // The tool returns null to decline a drag; the move is then handled as a
                    // normal MouseMove below.
                    dobj = editorContext.Tool.StartDragging((float)startMovingPos.X,
                                                             (float)startMovingPos.Y,
                                                             ctrl,
                                                             shift);

                    // Before the drag-and-drop operation starts, the tool gets a MouseUp at the
                    // current position, which closes its press.
                    if (dobj != null)
                    {
                        var xxx = GetMousePosition(e);
                        editorContext.Tool.MouseUp((float)xxx.X,
                                                     (float)xxx.Y,
                                                     ctrl,
                                                     shift);
                    }
                }
            }

            if (dobj != null)
            {
                // Clearing the pending press stops later moves from starting a second drag;
                // DoDragDrop runs outside the lock, its task is discarded, and this move never
                // reaches MouseMove.
                pressedEventArg = null;
                _ = DragDrop.DoDragDrop(e, dobj, DragDropEffects.Copy);

                return;
            }
        }

        using (LockManager.Instance.WriteLock())
        {
            // The cursor follows the tool on every move, so a tool can change it just by changing
            // its own Cursor.
            if (Cursor != editorContext.Tool.Cursor)
                Cursor = editorContext.Tool.Cursor;

            // A held left button gives MouseMove even when no press is pending, as after a drag
            // has started; otherwise the tool gets MousePreviewMove for hovering.
            if (isLeftPressed)
            {
                var p = GetMousePosition(e);

                var shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
                var ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                            (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                mouseX = (float)p.X;
                mouseY = (float)p.Y;

                editorContext.Tool.MouseMove((float)p.X, (float)p.Y, ctrl, shift);
            }
            else
            {

                var p = GetMousePosition(e);

                var shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
                var ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                            (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                mouseX = (float)p.X;
                mouseY = (float)p.Y;

                editorContext.Tool.MousePreviewMove((float)p.X, (float)p.Y, ctrl, shift);
            }
        }
    }

    protected override void OnScrollGLWidgetPointerReleased(PointerReleasedEventArgs e)
    {
        // Cleared first, so a release always ends the chance of a drag, whatever the tool does.
        pressedEventArg = null;

        Point p = GetMousePosition(e);

        bool shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
        bool ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
            (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

        using (LockManager.Instance.WriteLock())
        {
            mouseX = (float)p.X;
            mouseY = (float)p.Y;
            editorContext.Tool.MouseUp((float)p.X, (float)p.Y, ctrl, shift);
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        // Keys already handled by the base class never reach the tool.
        if (e.Handled)
            return;

        using (LockManager.Instance.WriteLock())
        {
            // With no strip selected, key presses are ignored.
            if (!AppContext.IsSomeStripSelected)
                return;

            var shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
            var ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                        (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

            editorContext.Tool.KeyDown(e, mouseX, mouseY, ctrl, shift);
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        // Unlike OnKeyDown, the Handled flag is not checked here, so the tool gets the release
        // even if the base class handled it.
        base.OnKeyUp(e);

        using (LockManager.Instance.WriteLock())
        {
            if (!AppContext.IsSomeStripSelected)
                return;

            var shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
            var ctrl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                        (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

            editorContext.Tool.KeyRelease(e, mouseX, mouseY, ctrl, shift);
        }
    }

    protected override void OnPointerEntered(PointerEventArgs e)
    {
        // On entry the tool's cursor is applied at once, before any move arrives.
        Cursor = editorContext.Tool.Cursor;
        base.OnPointerEntered(e);
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        // On exit the default cursor is restored.
        Cursor = Cursor.Default;
        base.OnPointerExited(e);
    }

    /// <summary>
    /// The read lock is held across all three drawing steps. The tool's background is drawn first
    /// and its foreground last, so tool overlays sit on top of the strips.
    /// </summary>
    public override void OnRender(SKCanvas canvas)
    {
        using var lck = LockManager.Instance.ReadLock();

        var ct = ApplicationController.GetInstance().Context;

        var hs = editorContext.Tool.HighlightedStrip;

        editorContext.Tool.DrawBackground(canvas, hs);

        DrawStrips(canvas);
        editorContext.Tool.DrawForeground(canvas, hs);
    }

    /// <summary>
    /// Draws every segment of every strip in the context's WEStrips, projected through the editor
    /// window. A segment with no points is skipped, one point becomes a filled dot, and two or more
    /// points become a stroked path. Digital and analog strips use separate colors, and each has a
    /// second color for a strip that is selected or under the pointer.
    /// </summary>
    void DrawStrips(SKCanvas canvas)
    {
        var ewin = editorContext.EditorWindow;

        var ct = ApplicationController.GetInstance().Context;

        StripCollection acf = ct.WEStrips;

        var lst = acf.LEDStrips;

        for (int i = 0; i < lst.Count; i++)
        {
            LedStrip s = lst[i];
            // One paint is made per strip and disposed at the end of that strip's loop; color and
            // style are set again for each segment because the paint is shared across them.
            using var p = new SKPaint();
            p.IsAntialias = true;
            p.StrokeWidth = 2 * editorContext.Width1px;
            p.FilterQuality = SKFilterQuality.High;
            p.IsDither = true;

            // The dot radius equals the stroke width, both twice Width1px.
            float kt = 2 * editorContext.Width1px;

            var hoverStrip = editorContext.Tool.HighlightedStrip;

            for (int j = 0; j < s.Segments.Count; j++)
            {
                Segment c = s.Segments[j];

                if (c.Points.Count == 0)
                    continue;

                var isSelected =
                    ct.SelStripIndexes.Contains(i);
                var isHighlighted = hoverStrip == s;

                if (s.IsDigital)
                {
                    p.Color = (isHighlighted || isSelected) ? editorContext.DigitalSelColor
                                                            : editorContext.DigitalColor;
                }
                else
                {
                    p.Color = (isHighlighted || isSelected) ? editorContext.AnalogSelColor
                                                            : editorContext.AnalogColor;
                }

                if (c.Points.Count == 1)
                {
                    p.Style = SKPaintStyle.Fill;

                    var x = c.Points[0];

                    canvas.DrawCircle(ewin.Proj(x.MainSK), kt, p);

                    continue;
                }

                p.Style = SKPaintStyle.Stroke;

                using var path = new SKPath();

                var prevPt = c.Points[0];

                path.MoveTo(ewin.Proj(prevPt.MainSK));

                // The type of the earlier point picks the shape that leads to the next one. For
                // points A (Line), B (any other type) and C, the path runs straight from A to B,
                // then as a cubic from B to C using B's RightSK and C's LeftSK as control points.
                for (int k = 1; k < c.Points.Count; k++)
                {
                    var currPt = c.Points[k];

                    if (prevPt.Type == SegmentType.Line)
                    {
                        path.LineTo(ewin.Proj(currPt.MainSK));
                    }
                    else
                    {
                        path.CubicTo(ewin.Proj(prevPt.RightSK),
                                     ewin.Proj(currPt.LeftSK),
                                     ewin.Proj(currPt.MainSK));
                    }

                    prevPt = currPt;
                }

                canvas.DrawPath(path, p);
            }
        }
    }
}
