/*
 * Implements the edit tool for a video scene: it highlights scene elements under the pointer,
 * selects them, and moves or resizes the selected one by dragging its body, edges or corners.
 * MousePreviewMove only sets the cursor and the highlight that DrawForeground paints. MouseDown
 * records the press point, the element's rectangle and which handle was hit, and MouseMove and
 * MouseUp turn the pointer offset from that press point into a new rectangle through
 * ProcessMouseMove. Each new rectangle is computed from the rectangle saved at press time, not
 * from the previous step, so recomputing with the same offset gives the same result. Holding Shift
 * scales the element to its image's original aspect ratio, and pressing or releasing Shift
 * mid-drag reapplies the last offset.
 */
using Avalonia;
using Avalonia.Input;
using LSS;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.GUIUtils;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using static LSS.GUI.VideoScenes.VSETool;

namespace LSS.GUI.VideoScenes
{
    /// <summary>
    /// State is shared between events: the press handler fills the capture fields, the move, up and
    /// Shift key handlers read them, and MouseUp clears them.
    /// </summary>
    public class VSETEdit : VSETool
    {
        /// <summary>
        /// Index of the element being dragged, or -1 when no drag is active; MouseMove, MouseUp and
        /// the Shift key handlers skip their work while it is -1.
        /// </summary>
        int capturedElemIndex = -1;
        /// <summary>
        /// Handle grabbed at press time; None makes ProcessMouseMove translate the whole rectangle
        /// instead of resizing it.
        /// </summary>
        VSETool.ControlType capturedControl;

        /// <summary>
        /// Element that DrawForeground highlights, or -1 for none; it is set by MousePreviewMove
        /// and cleared by Unactivate.
        /// </summary>
        int higlightedElemIndex = -1;
        /// <summary>
        /// All outlines the whole rectangle, while an edge or corner value draws only that handle.
        /// </summary>
        VSETool.ControlType highlightedControl;

        /// <summary>
        /// Pointer position at MouseDown; every drag offset is measured from it.
        /// </summary>
        Point pressedMousePos;

        /// <summary>
        /// Element rectangle at MouseDown, the fixed base that ProcessMouseMove adds the total
        /// offset to.
        /// </summary>
        Rect origElemRect;

        /// <summary>
        /// Latest drag offset, kept so KeyDown and KeyRelease can recompute the rectangle when
        /// Shift changes without the pointer moving.
        /// </summary>
        Vector lastMove;

        public VSETEdit()
        {
            OnInit();
        }

        #region Inherited functions

        public override void OnInit()
        {
            base.OnInit();
        }

        public override void OnDeinit()
        {
            base.OnDeinit();
        }

        /// <summary>
        /// Drops any drag and highlight so the tool starts idle when used again.
        /// </summary>
        public override void Unactivate()
        {
            capturedElemIndex = -1;
            capturedControl = ControlType.None;
            pressedMousePos = new Point();
            origElemRect = new Rect();

            higlightedElemIndex = -1;
            highlightedControl = ControlType.None;
        }

        /// <summary>
        /// Takes over the capture and highlight state of another edit tool; a tool of any other
        /// type leaves this one unchanged.
        /// </summary>
        public override void Copy(VSETool tool)
        {
            if (tool is VSETEdit)
            {
                VSETEdit p = tool as VSETEdit;

                capturedElemIndex = p.capturedElemIndex;
                capturedControl = p.capturedControl;
                pressedMousePos = p.pressedMousePos;

                higlightedElemIndex = p.higlightedElemIndex;
                highlightedControl = p.highlightedControl;

                origElemRect = p.origElemRect;
            }
        }

        /// <summary>
        /// Hover handling that sets the cursor and the highlight. The cursor is reset to the
        /// default even when the event was already handled, so a resize cursor from an earlier
        /// hover does not linger.
        /// </summary>
        public override void MousePreviewMove(ref bool refHandled, float x, float y,
            bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            this.Cursor = Avalonia.Input.Cursor.Default;
            if (refHandled)
                return;

            refHandled = true;

            ActionContext context = ApplicationController.GetInstance().Context;
            {
                // Handles of the selected element are tested first, so a handle wins over any
                // element body lying under the same point.
                if (context.SelVideoElement != null)
                {
                    ControlType ctrlType = GetControlByMouse(context.SelVideoElement.Rect, x, y);
                    if (ctrlType != ControlType.None)
                    {
                        int selVideoElementIndex = context.SelVideoElementIndex;
                        VideoScene scene = context.VideoSceneForEdit;
                        SceneElement elem = scene.Elements[selVideoElementIndex];

                        // Each edge and corner gets its matching resize cursor.
                        if (ctrlType == ControlType.RightBottom)
                            this.Cursor = new Cursor(StandardCursorType.BottomRightCorner);
                        else if (ctrlType == ControlType.LeftTop)
                            this.Cursor = new Cursor(StandardCursorType.TopLeftCorner);
                        else if (ctrlType == ControlType.LeftBottom)
                            this.Cursor = new Cursor(StandardCursorType.BottomLeftCorner);
                        else if (ctrlType == ControlType.RightTop)
                            this.Cursor = new Cursor(StandardCursorType.TopRightCorner);
                        else if (ctrlType == ControlType.Right)
                            this.Cursor = new Cursor(StandardCursorType.RightSide);
                        else if (ctrlType == ControlType.Bottom)
                            this.Cursor = new Cursor(StandardCursorType.BottomSide);
                        else if (ctrlType == ControlType.Left)
                            this.Cursor = new Cursor(StandardCursorType.LeftSide);
                        else if (ctrlType == ControlType.Top)
                            this.Cursor = new Cursor(StandardCursorType.TopSide);

                        // The highlight stores the handle, so DrawForeground marks only that edge
                        // or corner rather than the whole rectangle.
                        higlightedElemIndex = selVideoElementIndex;
                        highlightedControl = ctrlType;

                        this.editorContext.EditorWindow.Redraw();
                        return;
                    }
                }
            }

            // No handle was hit, so fall back to any elements whose area contains the point.
            IList<int> elements = GetVideoElementsByMouse(x, y);
            if (elements.Count > 0)
            {
                int elemIndex;

                // Among overlapping hits the selected element keeps priority, so hovering it never
                // highlights a neighbour; otherwise GetMinVideoElem picks the one to highlight.
                if (elements.Contains(context.SelVideoElementIndex))
                    elemIndex = context.SelVideoElementIndex;
                else
                    elemIndex = GetMinVideoElem(elements);

                higlightedElemIndex = elemIndex;
                highlightedControl = ControlType.All;

                this.editorContext.EditorWindow.Redraw();
                return;
            }

            // Nothing under the pointer clears the highlight, and the redraw still runs so the old
            // highlight disappears.
            higlightedElemIndex = -1;
            highlightedControl = ControlType.None;

            this.editorContext.EditorWindow.Redraw();
        }       

        /// <summary>
        /// Starts a possible drag and updates the selection, with three outcomes: a handle of the
        /// selected element, an element body, or empty space.
        /// </summary>
        public override void MouseDown(float x, float y,
            bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            // Stored before any branch so all later drag offsets are relative to this press.
            this.pressedMousePos = new Point(x, y);
            

            ActionContext context = ApplicationController.GetInstance().Context;
            {
                if (context.SelVideoElement != null)
                {
                    ControlType ctrlType = GetControlByMouse(context.SelVideoElement.Rect, x, y);
                    if (ctrlType != ControlType.None)
                    {
                        int selVideoElementIndex = context.SelVideoElementIndex;
                        VideoScene scene = context.VideoSceneForEdit;
                        SceneElement elem = scene.Elements[selVideoElementIndex];

                        // Captures the rectangle and the handle; later moves resize from these
                        // values.
                        this.origElemRect = elem.Rect;
                        this.capturedElemIndex = selVideoElementIndex;
                        this.capturedControl = ctrlType;
                        
                        // Re-selects the same element through the window's command pipeline,
                        // passing false in the slot where ProcessMouseMove passes its remember
                        // flag.
                        this.editorUC.WindowContext.ExecuteCommand(new CompositeCommand(new ChangeIndexCommand(-1),
                            new CommandTarget(FrameAddress.Unassigned),
                            new AddressEdit(-1L),
                            new ElementIndexOperand(selVideoElementIndex),
                            true, "Select video element"), false);
                        return;
                    }
                }
            }

            IList<int> elements = GetVideoElementsByMouse(x, y);
            if (elements.Count > 0)
            {
                // Pressing the body of the already selected element starts a move without issuing
                // a selection command. capturedControl is not assigned here, so it keeps the None
                // that MouseUp or Unactivate last set and the drag translates the rectangle.
                if (elements.Contains(context.SelVideoElementIndex))
                {
                    VideoScene scene = context.VideoSceneForEdit;
                    SceneElement elem = scene.Elements[context.SelVideoElementIndex];

                    this.origElemRect = elem.Rect;
                    this.capturedElemIndex = context.SelVideoElementIndex;
                    return;
                }

                // Otherwise the pressed element becomes both the new selection and the drag
                // target, again with capturedControl left as MouseUp set it.
                int elemIndex = GetMinVideoElem(elements);

                // if selected element then choose the selected elem
                if (elements.Contains(context.SelVideoElementIndex))
                    elemIndex = context.SelVideoElementIndex;

                VideoScene videoScene = context.VideoSceneForEdit;
                SceneElement videoElem = videoScene.Elements[elemIndex];

                this.origElemRect = videoElem.Rect;
                this.capturedElemIndex = elemIndex;

                this.editorUC.WindowContext.ExecuteCommand(new CompositeCommand(new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.Unassigned),
                    new AddressEdit(-1L),
                    new ElementIndexOperand(elemIndex),
                    true, "Select video element"), false);
                return;
            }

            // Empty space starts no drag, and sending index -1 clears the selection.
            this.capturedElemIndex = -1;
            this.editorUC.WindowContext.ExecuteCommand(new CompositeCommand(new ChangeIndexCommand(-1),
                new CommandTarget(FrameAddress.Unassigned),
                new AddressEdit(-1L),
                new ElementIndexOperand(-1),
                true, "Unselect all video elements"), false);
        }

        /// <summary>
        /// While a drag is captured, each move recomputes the rectangle from the press point: a
        /// press at (100,50) with the pointer now at (130,40) gives an offset of (30,-10) applied
        /// to origElemRect, sent with remember false as a live preview.
        /// </summary>
        public override void MouseMove(float x, float y,
            bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (this.capturedElemIndex != -1)
            {
                Vector move = new Vector(x - this.pressedMousePos.X, y - this.pressedMousePos.Y);
                this.lastMove = move;
                ProcessMouseMove(this.capturedElemIndex, this.capturedControl, this.origElemRect, move, isShiftPressed,
                    false);
            }
        }

        /// <summary>
        /// Applies the final offset once more, this time with remember set to true, then ends the
        /// drag whether or not anything was captured.
        /// </summary>
        public override void MouseUp(float x, float y,
            bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if(this.capturedElemIndex != -1)
            {
                Vector move = new Vector(x - this.pressedMousePos.X, y - this.pressedMousePos.Y);
                this.lastMove = move;
                ProcessMouseMove(this.capturedElemIndex, this.capturedControl, this.origElemRect, move, isShiftPressed,
                    true);
            }

            this.capturedElemIndex = -1;
            this.capturedControl = ControlType.None;
            this.origElemRect = new Rect();


        }

        /// <summary>
        /// Delete and Ctrl+C or Ctrl+V end the handler early without any action.
        /// </summary>
        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY,
            bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            Key key = keyEvent.Key;

            if (key == Key.Delete)
                return;

            if (isCtrlPressed)
            {
                if (key == Key.C)
                    return;

                if (key == Key.V)
                    return;
            }

            // Pressing Shift mid-drag reruns the last offset with aspect locking on, so the
            // rectangle snaps to the image ratio at once.
            if (this.capturedElemIndex != -1 && (key == Key.LeftShift || key == Key.RightShift))
            {
                this.ProcessMouseMove(this.capturedElemIndex, this.capturedControl, this.origElemRect, this.lastMove,
                    true, false);
            }
        }

        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY,
            bool isLeftButtonPressed, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            Key key = keyEvent.Key;

            // Releasing Shift reruns the same offset with locking off, restoring the free-form
            // size.
            if (this.capturedElemIndex != -1 && (key == Key.LeftShift || key == Key.RightShift))
            {
                this.ProcessMouseMove(this.capturedElemIndex, this.capturedControl, this.origElemRect, this.lastMove,
                    false, false);
            }
        }

        public override void DrawForeground(SKCanvas canvas)
        {
            base.DrawForeground(canvas);

            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Stroke;
                paint.IsAntialias = true;

                paint.FilterQuality = SKFilterQuality.High;
                paint.IsDither = true;

                // Point size
                float pointSize = (float)this.editorContext.EditorWindow.InvProjH(this.editorContext.EditorWindow.WindowContext.PointSize) * 3;
                // Corner marks are pointSize long, three times the window point size converted by
                // InvProjH; handle strokes are 3 and the full outline 2 times Width1px.
                float ctrlSize = 3 * this.editorContext.Width1px;
                float lineWidth = 2 * this.editorContext.Width1px;

                ActionContext context = ApplicationController.GetInstance().Context;
                VideoScene scene = context.VideoSceneForEdit;
                // Walks every element but draws only the highlighted one, so nothing is drawn
                // while the index is -1.
                for (int i = 0; i < scene.Elements.Count; i++)
                {
                    SceneElement elem = scene.Elements[i];

                    Rect prevRect = elem.Rect;

                    float width = pointSize;
                    float height = pointSize;
                    // Corner marks are clipped to the rectangle's size, e.g. pointSize 30 on a
                    // 100×20 rectangle gives marks 30 wide and 20 tall.
                    if (prevRect.Width < pointSize)
                        width = (float)prevRect.Width;

                    if (prevRect.Height < pointSize)
                        height = (float)prevRect.Height;
           

                    if (higlightedElemIndex == i)
                    {
                        SKRect skr = prevRect.RectToSKRect();

                        // Whole-element hover draws the full outline in the rectangle colour,
                        // while handles below use the line colour and thicker stroke.
                        if (this.highlightedControl == ControlType.All)
                        {
                            paint.Color = this.editorContext.HighlightedRectColor;
                            paint.StrokeWidth = lineWidth;
                            canvas.DrawRect(skr, paint);
                        }

                        else if (this.highlightedControl == ControlType.Left)
                        {
                            paint.Color = this.editorContext.HighlightedLineColor;
                            paint.StrokeWidth = ctrlSize;
                            canvas.DrawLine(skr.Left, skr.Top, skr.Left, skr.Bottom, paint);
                        }

                        else if (this.highlightedControl == ControlType.Right)
                        {
                            paint.Color = this.editorContext.HighlightedLineColor;
                            paint.StrokeWidth = ctrlSize;
                            canvas.DrawLine(skr.Right, skr.Top, skr.Right, skr.Bottom, paint);
                        }

                        else if (this.highlightedControl == ControlType.Top)
                        {
                            paint.Color = this.editorContext.HighlightedLineColor;
                            paint.StrokeWidth = ctrlSize;
                            canvas.DrawLine(skr.Left, skr.Top, skr.Right, skr.Top, paint);
                        }

                        else if (this.highlightedControl == ControlType.Bottom)
                        {
                            paint.Color = this.editorContext.HighlightedLineColor;
                            paint.StrokeWidth = ctrlSize;
                            canvas.DrawLine(skr.Left, skr.Bottom, skr.Right, skr.Bottom, paint);
                        }

                        else if (this.highlightedControl == ControlType.LeftTop)
                        {
                            // Corners draw two strokes that start at the corner and run along its
                            // two adjoining edges.
                            paint.Color = this.editorContext.HighlightedLineColor;
                            paint.StrokeWidth = ctrlSize;
                            canvas.DrawLine(skr.Left, skr.Top, skr.Left + width, skr.Top, paint);
                            canvas.DrawLine(skr.Left, skr.Top, skr.Left, skr.Top + height, paint);
                        }

                        else if (this.highlightedControl == ControlType.RightTop)
                        {
                            paint.Color = this.editorContext.HighlightedLineColor;
                            paint.StrokeWidth = ctrlSize;
                            // Right-hand corners subtract width so the horizontal stroke runs back
                            // inside the rectangle.
                            canvas.DrawLine(skr.Right, skr.Top, skr.Right - width, skr.Top, paint);
                            canvas.DrawLine(skr.Right, skr.Top, skr.Right, skr.Top + height, paint);
                        }

                        else if (this.highlightedControl == ControlType.LeftBottom)
                        {
                            paint.Color = this.editorContext.HighlightedLineColor;
                            paint.StrokeWidth = ctrlSize;
                            canvas.DrawLine(skr.Left, skr.Bottom, skr.Left + width, skr.Bottom, paint);
                            // Bottom corners subtract height so the vertical stroke runs upward
                            // inside the rectangle.
                            canvas.DrawLine(skr.Left, skr.Bottom, skr.Left, skr.Bottom - height, paint);
                            
                        }

                        else if (this.highlightedControl == ControlType.RightBottom)
                        {
                            paint.Color = this.editorContext.HighlightedLineColor;
                            paint.StrokeWidth = ctrlSize;
                            canvas.DrawLine(skr.Right, skr.Bottom, skr.Right - width, skr.Bottom, paint);
                            canvas.DrawLine(skr.Right, skr.Bottom, skr.Right, skr.Bottom - height, paint);
                        }
                    }
                }

                
            }
            
        }

        #endregion

        /// <summary>
        /// Builds the new rectangle for the given handle from the rectangle at press and the total
        /// offset, then sends it as a SetVideoElementRectAction. Only the MouseUp call passes
        /// remember as true.
        /// </summary>
        void ProcessMouseMove(int elemIndex, ControlType rectPoint, Rect origElemRect, Vector move, bool isShiftPressed, bool remember)
        {
            ActionContext context = ApplicationController.GetInstance().Context;
            VideoScene scene = context.VideoSceneForEdit;
            // The element is looked up through the capturedElemIndex field; every caller in this
            // class passes that same field as elemIndex.
            SceneElement elem = scene.Elements[capturedElemIndex];

            Rect newElemRect = new Rect();

            double deltaX = move.X;
            double deltaY = move.Y;

            double ratioW = 1.0;
            double ratioH = 1.0;

            {
                // Normalizes the image's original size so the longer side is 1: 1920×1080 gives
                // ratioW 1 and ratioH 0.5625, 1080×1920 gives 0.5625 and 1, and a square gives 1
                // and 1.
                PixelSize size = elem.IG.OriginalSize;

                if (size.Height < size.Width)
                {
                    ratioW = 1.0;
                    ratioH = (double)size.Height / (double)size.Width;
                }
                else
                {
                    ratioW = (double)size.Width / (double)size.Height;
                    ratioH = 1.0;
                }
            }

            // None translates the whole rectangle by the offset and keeps its size.
            if (rectPoint == ControlType.None)
                newElemRect = origElemRect.Translate(move);
            else if (rectPoint == ControlType.RightBottom)
            {
                // Bottom-right resize keeps the top-left corner fixed.
                double w = origElemRect.Width + deltaX;
                double h = origElemRect.Height + deltaY;

                // With Shift the larger dragged dimension sets the scale: 200×100 dragged by
                // (40,10) gives 240×110, and a 1920×1080 image turns that into 240×135.
                if (isShiftPressed)
                {
                    double v = Math.Max(w, h);
                    w = v * ratioW;
                    h = v * ratioH;
                }

                newElemRect = new Rect(origElemRect.X, origElemRect.Y, w, h);

            }
            else if (rectPoint == ControlType.LeftTop)
            {
                // Top-left resize moves the origin with the pointer and shrinks the size by the
                // same amount, keeping the bottom-right corner fixed.
                double x = origElemRect.X + deltaX;
                double y = origElemRect.Y + deltaY;
                double w = origElemRect.Width - deltaX;
                double h = origElemRect.Height - deltaY;

                if (isShiftPressed)
                {
                    double v = Math.Max(w, h);
                    w = v * ratioW;
                    h = v * ratioH;

                    // The origin is recomputed from the scaled size so the bottom-right corner
                    // stays where it was.
                    x = origElemRect.X + (origElemRect.Width - v * ratioW);
                    y = origElemRect.Y + (origElemRect.Height - v * ratioH);
                }

                newElemRect = new Rect(x, y, w, h);

            }
            else if (rectPoint == ControlType.LeftBottom)
            {
                double x = origElemRect.X + deltaX;
                double w = origElemRect.Width - deltaX;
                double h = origElemRect.Height + deltaY;

                if (isShiftPressed)
                {
                    double v = Math.Max(w, h);
                    w = v * ratioW;
                    h = v * ratioH;

                    // Only x is recomputed, so the top-right corner stays fixed and the top edge
                    // never moves.
                    x = origElemRect.X + (origElemRect.Width - v * ratioW);
                }

                newElemRect = new Rect(x, origElemRect.Y, w, h);

            }
            else if (rectPoint == ControlType.RightTop)
            {
                double y = origElemRect.Y + deltaY;
                double w = origElemRect.Width + deltaX;
                double h = origElemRect.Height - deltaY;

                if(isShiftPressed)
                {
                    double v = Math.Max(w, h);
                    w = v * ratioW;
                    h = v * ratioH;
                    // Only y is recomputed, so the bottom-left corner stays fixed.
                    y = origElemRect.Y + (origElemRect.Height - v * ratioH);
                }

                newElemRect = new Rect(origElemRect.X, y, w, h);

            }
            else if (rectPoint == ControlType.Right)
            {
                // Edge drags change one dimension; with Shift the dragged length v scales both
                // ratios, so for a 1920×1080 image a new width of 320 gives 320×180, growing from
                // the fixed top-left corner.
                double w = origElemRect.Width + deltaX;
                if(isShiftPressed)
                {
                    double v = w;
                    newElemRect = new Rect(origElemRect.X, origElemRect.Y, v * ratioW, v * ratioH);
                }
                else
                    newElemRect = new Rect(origElemRect.X, origElemRect.Y, w, origElemRect.Height);
            }
            else if (rectPoint == ControlType.Bottom)
            {
                // With Shift the dragged height v is also multiplied by ratioH, so for a 1920×1080
                // image a height of 180 gives 180×101.25.
                double h = origElemRect.Height + deltaY;

                if (isShiftPressed)
                {
                    double v = h;
                    newElemRect = new Rect(origElemRect.X, origElemRect.Y, v * ratioW, v * ratioH);
                }
                else
                    newElemRect = new Rect(origElemRect.X, origElemRect.Y, origElemRect.Width, h);
            }
            else if (rectPoint == ControlType.Left)
            {
                // The origin moves with the pointer so the right edge stays fixed; with Shift x is
                // recomputed from the scaled width for the same reason, while the height follows
                // the ratio.
                double x = origElemRect.X + deltaX;
                double w = origElemRect.Width - deltaX;

                if (isShiftPressed)
                {
                    double v = w;
                    x = origElemRect.X + (origElemRect.Width - v * ratioW);

                    newElemRect = new Rect(x, origElemRect.Y, v * ratioW, v * ratioH);
                }
                else
                    newElemRect = new Rect(x, origElemRect.Y, w, origElemRect.Height);
            }
            else if (rectPoint == ControlType.Top)
            {
                // The bottom edge stays fixed; with Shift y is recomputed from the scaled height
                // while x stays, so the width changes on the right side.
                double y = origElemRect.Y + deltaY;
                double h = origElemRect.Height - deltaY;

                if(isShiftPressed)
                {
                    double v = h;
                    y = origElemRect.Y + (origElemRect.Height - v * ratioH);

                    newElemRect = new Rect(origElemRect.X, y, v * ratioW, v * ratioH);
                }
                else
                    newElemRect = new Rect(origElemRect.X, y, origElemRect.Width, h);
            }

            // Intermediate calls send the rectangle with remember false, and only the call from
            // MouseUp sends it with true.
            this.editorUC.WindowContext.ExecuteCommand(new SetVideoElementRectAction(elemIndex, newElemRect), remember);
        }
    }


}
