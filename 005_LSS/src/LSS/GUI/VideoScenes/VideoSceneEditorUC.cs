/*
 * Hosts the video scene editor surface. Pointer and key input goes to the current tool of a
 * VSEContext under the global write lock, and OnRender draws under the read lock. A
 * VideoScenePreviewPresenter is registered with the rendering machine's view windows while the
 * control is docked. Bitmaps handed in through RequestForRender are drawn over each scene element.
 * Each frame draws the tool background, element previews, LED strips and the tool foreground in
 * that order, so strips and tool overlays cover the previews. UpdateControls picks the tool class
 * that matches the selected element.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Input.GestureRecognizers;
using Avalonia.Threading;
using Avalonia.Collections;
using static LSS.GUI.VideoScenes.VideoScenePreviewPresenter;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using Avalonia.Controls.Primitives;
using FenbeRa.Bezier;

namespace LSS.GUI.VideoScenes;

public class VideoSceneEditorUC : ScrollingChildSkiaWidget
{
    /// <summary>
    /// Last pointer position, kept so that the key handlers, whose events carry no position, can
    /// pass it to the tool.
    /// </summary>
    private float mouseX, mouseY;
    /// <summary>
    /// Button state is captured at press time, and the move and release handlers pass these stored
    /// values to the tool rather than reading the buttons again.
    /// </summary>
    private bool isLeftPressed = false, isRightPressed = false;

    /// <summary>
    /// Created with this control in the constructor, and every input handler calls the tool it
    /// holds.
    /// </summary>
    private VSEContext editorContext;

    /// <summary>
    /// Holds the latest render request and stays null until the first one arrives, and DrawsPreview
    /// draws nothing while it is null.
    /// </summary>
    private RequestForRender? requestFroRender;

    /// <summary>
    /// Set only between Docked and Undocked.
    /// </summary>
    private VideoScenePreviewPresenter? presenter;

    public VideoSceneEditorUC()
    {
        editorContext = new(this);

        DragDrop.SetAllowDrop(this, true);
    }

    public override void Docked()
    {
        // Docked has to run before Undocked, because Undocked removes the presenter with the
        // null-forgiving operator and then clears it.
        presenter = new VideoScenePreviewPresenter(this);

        ApplicationController.GetInstance().RenderingMachine.Context.GetViewWindows().Add(presenter);
    }

    public override void Undocked()
    {
        ApplicationController.GetInstance().RenderingMachine.Context.GetViewWindows().Remove(presenter!);
        presenter = null;
    }

    public VSEContext EditorContext
    {
        get => editorContext;
    }

    public void RequestForRender(RequestForRender requestFroRender)
    {
        // Each call replaces the previous request, so only the newest set of previews is ever
        // drawn.
        this.requestFroRender = requestFroRender;

        Redraw();
    }

    protected override void OnScrollGLWidgetPointerDoublePressed(PointerPressedEventArgs e)
    {
        // it is VERY IMPORTANT TO SET FOCUS ON THIS CONTROL!
        Focus();

        var pt = GetMousePosition(e);

        var pointerFromMe = e.GetCurrentPoint(this);
        isLeftPressed = pointerFromMe.Properties.IsLeftButtonPressed;
        isRightPressed = e.GetCurrentPoint(this).Properties.IsRightButtonPressed;

        var shiftIsPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

        // Control and Meta both set the same ctrl flag for the tool.
        var ctrlIsPressed = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                            (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

        // The tool changes shared editor state, so the call runs under the write lock, the same
        // lock OnRender waits on through its read lock.
        using (LockManager.Instance.WriteLock())
        {
            mouseX = (float)pt.X;
            mouseY = (float)pt.Y;

            editorContext.Tool.MouseDoubleClick((float)pt.X, (float)pt.Y,
                                            isLeftPressed, isRightPressed,
                                            ctrlIsPressed, shiftIsPressed);
        }
    }

    protected override void OnScrollGLWidgetPointerPressed(PointerPressedEventArgs e)
    {
        // it is VERY IMPORTANT TO SET FOCUS ON THIS CONTROL!
        Focus();

        var pt = GetMousePosition(e);

        var pointerFromMe = e.GetCurrentPoint(this);
        isLeftPressed = pointerFromMe.Properties.IsLeftButtonPressed;
        isRightPressed = e.GetCurrentPoint(this).Properties.IsRightButtonPressed;

        var shiftIsPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

        var ctrlIsPressed = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                            (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

        using (LockManager.Instance.WriteLock())
        {
            mouseX = (float)pt.X;
            mouseY = (float)pt.Y;

            editorContext.Tool.MouseDown((float)pt.X, (float)pt.Y, 
                                         isLeftPressed, isRightPressed, 
                                         ctrlIsPressed, shiftIsPressed);
        }
    }

    protected override void OnScrollGLWidgetPointerMoved(PointerEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The cursor is synced on every move, so a tool switch shows its cursor without the
            // pointer having to leave and re-enter the control.
            if (Cursor != editorContext.Tool.Cursor)
                Cursor = editorContext.Tool.Cursor;

            var pointerFromMe = e.GetCurrentPoint(this);

            bool isPushed = pointerFromMe.Properties.IsLeftButtonPressed;

            var pt = GetMousePosition(e);

            // With the left button held, the move goes to MouseMove as a drag; otherwise it goes
            // to MousePreviewMove as a hover. Both receive the button flags stored at press time.
            if (isPushed)
            {
                var shiftIsPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                var ctrlIsPressed = ((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control) ||
                                     ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

                mouseX = (float)pt.X;
                mouseY = (float)pt.Y;
                editorContext.Tool.MouseMove((float)pt.X, (float)pt.Y, isLeftPressed, isRightPressed, 
                                             ctrlIsPressed, shiftIsPressed);
            }
            else
            {
                var shiftIsPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
                var ctrlIsPressed = ((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control) ||
                                     ((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

                mouseX = (float)pt.X;
                mouseY = (float)pt.Y; 
                
                bool needForRedraw = false;
                editorContext.Tool.MousePreviewMove(ref needForRedraw, (float)pt.X, (float)pt.Y,
                                                    isLeftPressed,
                                                    isRightPressed, ctrlIsPressed, shiftIsPressed);
            }
        }
    }


    protected override void OnScrollGLWidgetPointerReleased(PointerReleasedEventArgs e)
    {
        var pt = GetMousePosition(e);

        var shiftIsPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

        var ctrlIsPressed = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                            (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

        using (LockManager.Instance.WriteLock())
        {
            mouseX = (float)pt.X;
            mouseY = (float)pt.Y;
            // MouseUp gets the flags recorded at press time, before the checks below can clear
            // them.
            editorContext.Tool.MouseUp((float)pt.X, (float)pt.Y, isLeftPressed, isRightPressed, 
                                       ctrlIsPressed, shiftIsPressed);
        }

        var pointerFromMe = e.GetCurrentPoint(this);
        if (pointerFromMe.Properties.IsLeftButtonPressed)
            isLeftPressed = false;

        pointerFromMe = e.GetCurrentPoint(this);
        if (pointerFromMe.Properties.IsRightButtonPressed)
            isRightPressed = false;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        // Keys the base class has already handled never reach the tool.
        if (e.Handled)
            return;

        using (LockManager.Instance.WriteLock())
        {
            var shiftIsPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

            var ctrlIsPressed = 
                (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;                          

            editorContext.Tool.KeyDown(e, mouseX, mouseY, 
                                     isLeftPressed, isRightPressed,
                                     ctrlIsPressed, shiftIsPressed);
        }
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);

        using (LockManager.Instance.WriteLock())
        {
            // Key releases reach the tool only while some strip is selected, whereas OnKeyDown
            // forwards key presses without that check.
            if (!AppContext.IsSomeStripSelected)
                return;

            var shiftIsPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

            var ctrlIsPressed = 
                (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;                          

            editorContext.Tool.KeyRelease(e, mouseX, mouseY, 
                                     isLeftPressed, isRightPressed,
                                     ctrlIsPressed, shiftIsPressed);
        }
    }

    protected override void OnPointerEntered(PointerEventArgs e)
    {
        // Shows the tool's cursor as soon as the pointer enters, and the move handler keeps it in
        // sync after that.
        Cursor = editorContext.Tool.Cursor;

        base.OnPointerEntered(e);
    }


    protected override void OnPointerExited(PointerEventArgs e)
    {
        Cursor = Cursor.Default;

        base.OnPointerExited(e);
    }

    public override void UpdateControls()
    {
        // Nothing is changed while the parent window is closing.
        if (ParentWindow.IsClosing)
            return;

        // VSETEdit is the default tool. For example, a selected element whose IG is an
        // IGColorEffect2D switches to VSETColorEffect2DEdit, and any other element or no selection
        // keeps VSETEdit.
        Type toolType = typeof(VSETEdit);

        if (AppContext.SelVideoElement != null)
        {
            if (AppContext.SelVideoElement.IG is IGColorEffect2D)
                toolType = typeof(VSETColorEffect2DEdit);
        }

        // The tool is replaced only when its type differs, so the current tool keeps its state
        // across repeated UpdateControls calls.
        if (editorContext.Tool.GetType() != toolType)
            editorContext.SetTool(toolType);

        if (editorContext.Tool is VSETColorEffect2DEdit)
        {
            var t = editorContext.Tool as VSETColorEffect2DEdit;

            // The selection is assigned on every call, so the tool follows a newly selected
            // element even when its type stays the same.
            t.VideoElement = AppContext.SelVideoElement;
        }
    }

    public override void OnRender(SKCanvas canvas) 
    {
        using (LockManager.Instance.ReadLock())
        {
            // With no video scene open for editing, the surface draws nothing at all.
            if (ApplicationController.GetInstance().Context.VideoSceneForEdit == null)
                return;

            // The original matrix is restored after each transformed pass, so every pass starts
            // again from the control's own transform.
            var mtx = canvas.TotalMatrix;

            // The canvas scales and then translates, so a scene point p lands at scale × (p +
            // translate). With scale 2 and translate 10, x = 5 is drawn at 30.
            canvas.Scale((float)transformScaleX, (float)transformScaleY);
            canvas.Translate((float)transformTranslateX, (float)transformTranslateY);

            // Bounds and scale are refreshed before anything is drawn in this frame.
            editorContext.UpdateBoundsAndScale(this);

            editorContext.Tool.DrawBackground(canvas);

            canvas.SetMatrix(mtx);

            var context = ApplicationController.GetInstance().Context;

            List<int> rowIndices = new();

            foreach (var addr in context.SelSegAddresses) 
            {
                if (!rowIndices.Contains(addr.Row))
                    rowIndices.Add(addr.Row);
            }

            canvas.Scale((float)transformScaleX, (float)transformScaleY);
            canvas.Translate((float)transformTranslateX, (float)transformTranslateY);

            DrawsPreview(canvas);

            canvas.SetMatrix(mtx);

            // Strips are drawn without the canvas transform, because their points are mapped
            // through EditorWindow.Proj instead.
            DrawStrips(canvas);

            canvas.Scale((float)transformScaleX, (float)transformScaleY);
            canvas.Translate((float)transformTranslateX, (float)transformTranslateY);

            // The foreground is drawn last, so tool overlays sit above the strips.
            editorContext.Tool.DrawForeground(canvas);

            canvas.SetMatrix(mtx);
        }
    }

    private void DrawsPreview(SKCanvas canvas)
    {
        if (!requestFroRender.HasValue)
            return;

        var previews = requestFroRender.Value.previews;

        var videoScene = ApplicationController.GetInstance().Context.VideoSceneForEdit;

        if (videoScene != null)
        {
            var paint = new SKPaint();
            try
            {
                paint.Color = SKColors.White;
                paint.Style = SKPaintStyle.Fill;

                foreach (var videoElement in videoScene.Elements)
                {
                    // The bitmap is looked up by the element's image generator, and elements
                    // without a matching preview are skipped.
                    var found = requestFroRender.Value.FindRenderingPreview(videoElement.IG);

                    if (found.HasValue)
                    {
                        SKBitmap bitmap = found.Value.bitmap;

                        var bounds = videoElement.Rect;

                        // A rectangle with zero width or height is skipped. Otherwise the bitmap
                        // is stretched to fill the element's Rect in scene coordinates, because
                        // this method runs under the scroll transform.
                        if (bounds.Width != 0 && bounds.Height != 0)
                            canvas.DrawBitmap(bitmap, 
                                              new SKRect((float)bounds.Left, (float)bounds.Top, 
                                                        (float)bounds.Right, (float)bounds.Bottom),
                                              paint);

                    }
                }
            }
            finally
            {
                // The paint is disposed even if drawing a bitmap throws.
                paint.Dispose();
            }
        }
    }

    private void DrawStrips(SKCanvas canvas)
    {
        var editWindow = editorContext.EditorWindow;

        var context = ApplicationController.GetInstance().Context;

        var ledStrips = context.WEStrips.LEDStrips;

        // The dot radius for single-point segments, applied after projection, so the dot size does
        // not follow the zoom.
        float radiusCircle = 1.0f;

        SKPaint? paint;

        for (int i = 0; i < ledStrips.Count; i++)
        {
            var strip = ledStrips[i];

            // Each strip gets one paint, shared by all of its segments and disposed in the finally
            // block.
            paint = new SKPaint();
            try
            {
                paint.IsAntialias = true;
                paint.StrokeWidth = 1;

                paint.FilterQuality = SKFilterQuality.High;
                paint.IsDither = true;

                for (int j = 0; j < strip.Segments.Count; j++)
                {
                    var addr = new GridCell(i, j);

                    var segment = strip.Segments[j];

                    if (segment.Points.Count != 0)
                    {
                        // The colour depends only on whether the strip is digital or analog, so
                        // every segment of a strip has the same colour.
                        paint.Color = strip.IsDigital ? editorContext.DigitalColor : editorContext.AnalogColor;

                        // A segment with one point is drawn as a filled dot, and segments with no
                        // points are skipped entirely.
                        if (segment.Points.Count == 1)
                        {
                            paint.Style = SKPaintStyle.Fill;

                            var pt = segment.Points[0];

                            canvas.DrawCircle(editWindow.Proj(pt.MainSK), radiusCircle, paint);
                        }
                        else
                        {
                            paint.Style = SKPaintStyle.Stroke;

                            var path = new SKPath();
                            try
                            {
                                var lastPt = segment.Points[0];

                                var oldPt = lastPt;

                                path.MoveTo(editWindow.Proj(lastPt.MainSK));

                                for (int k = 1; k < segment.Points.Count; k++)
                                {
                                    var curPt = segment.Points[k];

                                    // The type of the previous point decides how the next piece is
                                    // drawn. For points A (Line), B (curve) and C, A to B is a
                                    // straight line, and B to C is a cubic with control points
                                    // B.RightSK and C.LeftSK.
                                    if (oldPt.Type == BezierPt.SegmentType.Line)
                                        path.LineTo(editWindow.Proj(curPt.MainSK));
                                    else
                                    {
                                        path.CubicTo(editWindow.Proj(oldPt.RightSK),
                                                    editWindow.Proj(curPt.LeftSK),
                                                    editWindow.Proj(curPt.MainSK));
                                    }

                                    oldPt = curPt;
                                }

                                // The whole segment is stroked as a single path.
                                canvas.DrawPath(path, paint);
                            }
                            finally
                            {
                                path.Dispose();
                            }
                        }
                    }
                }
            }
            finally
            {
                paint.Dispose();
            }
        }
    }

}
