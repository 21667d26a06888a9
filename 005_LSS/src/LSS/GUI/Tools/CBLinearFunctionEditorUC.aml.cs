/*
 * Draws and edits a piecewise linear mapping whose X and Y both run from 0 to 255. The canvas
 * paints the mapping's points and the segments between them, and pointer input selects, drags,
 * adds and removes points. Positions pass through ConvertFromMouse and ConvertToMouse, which inset
 * the 0..255 range by half a point size on every side and flip Y so that 255 is at the top. Edits
 * never touch the context's Mapping directly: they change a clone and hand it to the parent
 * editor's OnChanged, then refresh the selected-point properties and redraw as needed. Pointer
 * handlers hold a write lock from the shared lock manager, and rendering holds its read lock.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Skia;
using Avalonia.Threading;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Reactive.Linq;

namespace LSS.GUI.Tools
{
    /// <summary>
    /// Gets its Context, which holds the Mapping, the selection and hover indices and the enabled
    /// state, from the CBLinearFunctionEditorUC set through ParentWidget.
    /// </summary>
    public class CBLinearFunctionCanvas : ChildGLWidget
    {
        // Nothing else sets the curve's colours (left unset they drew it transparent): the editors'
        // selection and highlight colours beside it (VSEContext, StripAnimationUC), white for the
        // curve and its points, the blank grey while the editor is disabled.
        SKColor selColor = new SKColor(187, 67, 196), highligtedColor = new SKColor(255, 64, 64),
            notSelColor = SKColors.White, disabledColor = new SKColor(80, 80, 80);
        /// <summary>
        /// pressed stays true from a left press until the release or a double tap; while it is
        /// false, pointer moves only update the hover highlight. doubleClicked is set by a double
        /// tap and makes moves do nothing. The next release that reaches it clears it and skips the
        /// drag update.
        /// </summary>
        bool pressed, doubleClicked;
        /// <summary>
        /// Position of the last press in control pixels; a double tap adds its new point here.
        /// </summary>
        Avalonia.Point lastClickPos;

        /// <summary>
        /// Set on a left press that hits a point. mouseStart is the press position, used for the
        /// drag dead zone. mouseOffset is the point's value minus the value at the pressed
        /// position, so a drag keeps the grab offset instead of snapping the point's centre to the
        /// cursor.
        /// </summary>
        Avalonia.Point mouseStart, mouseOffset;

        CBLinearFunctionEditorUC parentWidget;

        /// <summary>
        /// Null while no parent editor is attached.
        /// </summary>
        public CBLinearFunctionEditorUC.Context_? Context => parentWidget?.Context;

        public CBLinearFunctionEditorUC ParentWidget
        {
            get => parentWidget;
            set
            {
                // Assigning the same editor again skips the redraw.
                if (parentWidget == value)
                    return;
                parentWidget = value;
                Redraw();
            }
        }

        /// <summary>
        /// Adds a point at the last press position, converted to function values and truncated to
        /// ints (127.5 becomes 127). The point goes into a clone, so the current Mapping changes
        /// only if OnChanged applies it.
        /// </summary>
        private void OnDoubleTapped(object? sender, RoutedEventArgs e)
        {
            if (!IsEnabled)
                return;
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (Context == default)
                    return;
                doubleClicked = true;
                pressed = false;
                Avalonia.Point point = this.ConvertFromMouse(new Avalonia.Point(this.lastClickPos.X, this.lastClickPos.Y));
                FenbeRa.Laser.LinearFunction linearFunction = this.Context.Mapping!.Clone();
                linearFunction.AddPoint(new Avalonia.PixelPoint((int) point.X, (int) point.Y));
                parentWidget!.OnChanged(linearFunction);
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
        {
            if (!Context.IsEnabled)
                return;
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (Context == default)
                    return;

                var point = mouseEvent.GetPosition(this);
                double x = point.X, y = point.Y;
                point = mouseEvent.GetPosition(this);
                lastClickPos = new Avalonia.Point(x, y);
                if (Context.Mapping == null)
                    return;
                // Returns -1 when no point lies within half a point size of the press.
                var selIndex = GetPointByMouse(new Avalonia.Point(x, y));
                if (mouseEvent.GetCurrentPoint(this).Properties.IsRightButtonPressed)
                {
                    // Removal stops at one point because DrawPoints reads Points[0] and the last
                    // point to draw the flat ends of the curve.
                    if (Context.Mapping.Points.Length <= 1)
                        return;
                    FenbeRa.Laser.LinearFunction linearFunction = Context.Mapping.Clone();
                    linearFunction.RemovePoint(selIndex);
                    parentWidget!.OnChanged(linearFunction);
                    // If the removed point was the selected one, the selection is dropped so the
                    // bound X, Y and limit fields stop showing it.
                    if (Context.SelPointIndex == selIndex)
                    {
                        Context.SelPointIndex = -1;
                        Context.RaisePropertyChanged(nameof(Context.SelPointX));
                        Context.RaisePropertyChanged(nameof(Context.SelPointY));
                        Context.RaisePropertyChanged(nameof(Context.MinPointX));
                        Context.RaisePropertyChanged(nameof(Context.MaxPointX));
                    }
                    Redraw();
                }
                else if (mouseEvent.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                {
                    // The selection follows the press even when nothing is hit; in that case -1
                    // clears it and the drag setup is skipped.
                    pressed = true;
                    Context.SelPointIndex = selIndex;
                    if (Context.SelPointIndex == -1)
                    {
                        Context.RaisePropertyChanged(nameof(Context.SelPointX));
                        Context.RaisePropertyChanged(nameof(Context.SelPointY));
                        Context.RaisePropertyChanged(nameof(Context.MinPointX));
                        Context.RaisePropertyChanged(nameof(Context.MaxPointX));
                        Redraw();
                        return;
                    }

                    // Prepare for mouse move by saving original vars.
                    mouseStart = new Avalonia.Point(x, y);
                    Avalonia.Point point2 = ConvertFromMouse(new Avalonia.Point(x, y));
                    var mousePoint = Context.Mapping.Points[Context.SelPointIndex];
                    // Example: a point at (100, 50), pressed where the cursor converts to (98.3,
                    // 51.2), gives an offset of (1.7, -1.2). ProcessMouseEvent adds the offset
                    // back, so the point moves only by the pointer's travel.
                    mouseOffset = new Avalonia.Point(mousePoint.X - point2.X, mousePoint.Y - point2.Y);
                    Context.RaisePropertyChanged(nameof(Context.SelPointX));
                    Context.RaisePropertyChanged(nameof(Context.SelPointY));
                    Context.RaisePropertyChanged(nameof(Context.MinPointX));
                    Context.RaisePropertyChanged(nameof(Context.MaxPointX));
                    Redraw();
                }
            }
        }

        protected override void OnPointerMoved(PointerEventArgs mouseEvent)
        {
            if (!Context.IsEnabled)
                return;
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (Context == default)
                    return;
                var point = mouseEvent.GetPosition(this);
                double x = point.X, y = point.Y;
                point = mouseEvent.GetPosition(this);
                if (doubleClicked)
                    return;
                if (Context.Mapping == null)
                    return;
                if (!pressed)
                {
                    // Without a press, moving only changes which point is drawn highlighted.
                    Context.HighlightedPointIndex = GetPointByMouse(new Avalonia.Point(x, y));
                    Redraw();
                    return;
                }

                if (Context.SelPointIndex == -1)
                    return;
                // Half the configured sensitivity is a per-axis dead zone around the press. With
                // sensitivity 6, the pointer must move 3 pixels or more along X or Y before the
                // point moves, so a plain click does not nudge it. Moves that come back inside the
                // zone are ignored too.
                double sensitive = WindowContext.MouseSensitive / 2.0;
                if (Math.Abs(x - mouseStart.X) < sensitive && Math.Abs(y - mouseStart.Y) < sensitive)
                    return;
                ProcessMouseEvent(x, y, remember: false);
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs mouseEvent)
        {
            if (!Context.IsEnabled)
                return;
            if (!pressed)
                return;
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (Context == default)
                    return;
                var point = mouseEvent.GetPosition(this);
                double x = point.X, y = point.Y;
                point = mouseEvent.GetPosition(this);
                if (doubleClicked)
                {
                    doubleClicked = false;
                    return;
                }
                pressed = false;
                if (Context.Mapping == null)
                    return;
                // Unlike moves, the release applies the position with no dead-zone check.
                ProcessMouseEvent(x, y, remember: true);
            }
        }

        /// <summary>
        /// Turns a pointer position into the dragged point's new value. The position is converted,
        /// shifted by mouseOffset, clamped in X to the MinPointX..MaxPointX range the context
        /// reports and in Y to 0..255, then truncated to ints. A clone with the replaced point goes
        /// to OnChanged.
        /// </summary>
        void ProcessMouseEvent(double mouseX, double mouseY, bool remember)
        {
            if (Context.SelPointIndex == -1)
                return;
            Avalonia.Point point = ConvertFromMouse(new Avalonia.Point(mouseX, mouseY));
            double x = point.X + mouseOffset.X, y = point.Y + mouseOffset.Y;
            FenbeRa.Mathematics.MathUtils.PutToRange(ref x, Context.MinPointX, Context.MaxPointX);
            FenbeRa.Mathematics.MathUtils.PutToRange(ref y, 0.0, 255.0);
            FenbeRa.Laser.LinearFunction linearFunction = Context.Mapping.Clone();
            linearFunction.Points[Context.SelPointIndex] = new Avalonia.PixelPoint((int) x, (int) y);
            parentWidget!.OnChanged(linearFunction);
            Context.RaisePropertyChanged(nameof(Context.SelPointX));
            Context.RaisePropertyChanged(nameof(Context.SelPointY));
            Context.RaisePropertyChanged(nameof(Context.MinPointX));
            Context.RaisePropertyChanged(nameof(Context.MaxPointX));
            Redraw();
        }

        public override void OnRender(SKCanvas canvas)
        {
            // Takes the read lock, the counterpart of the write lock the pointer handlers hold.
            using (FenbeRa.SystemUtils.LockManager.Instance.ReadLock())
            {
                SKPaint paint = new SKPaint();
                paint.IsAntialias = true;
                paint.Color = SKColors.Black;
                paint.Style = SKPaintStyle.Fill;
                // Fills the whole control black before the curve is drawn over it.
                canvas.DrawRect(0f, 0f, (int)Bounds.Width, (int)Bounds.Height, paint);
                DrawPoints(canvas);
            }
        }

        /// <summary>
        /// Picks the point whose screen position is nearest the given control position, comparing
        /// squared distances. It returns -1 when even the nearest point is at least half a point
        /// size away; with DrawingPointSize 10, a click 5 pixels or more from every point centre
        /// hits nothing.
        /// </summary>
        int GetPointByMouse(Avalonia.Point point)
        {
            double radius = this.WindowContext!.DrawingPointSize / 2.0;
            Avalonia.PixelPoint[] points = Context.Mapping.Points;
            int best = -1;
            double minDist = 999999999;
            for (int i = 0; i < points.Length; i++)
            {
                var point2 = new Avalonia.Point(points[i].X, points[i].Y);
                Avalonia.Point virtual_ = ConvertToMouse(point2);
                double dist = FenbeRa.Mathematics.MathUtils.DistPow2(point, virtual_);
                if (dist < minDist)
                {
                    minDist = dist;
                    best = i;
                }
            }
            if (Math.Sqrt(minDist) >= radius)
                return -1;
            return best;
        }

        /// <summary>
        /// Maps control pixels to function values: the band from radius to size minus radius spans
        /// 0..255, with Y flipped. In a 266-pixel square with DrawingPointSize 10 (radius 5), pixel
        /// X 133 gives 128/256*255 = 127.5, and pixel Y 5 gives 255. Results are not clamped, so
        /// positions in the margin fall outside 0..255.
        /// </summary>
        Avalonia.Point ConvertFromMouse(Avalonia.Point point)
        {
            var width = Bounds.Width;
            var height = Bounds.Height;
            double radius = this.WindowContext!.DrawingPointSize / 2.0;
            double x = (point.X - radius) / (width - radius * 2);
            double y = 1.0 - (point.Y - radius) / (height - radius * 2);
            return new Avalonia.Point(x * 255, y * 255);
        }
        /// <summary>
        /// Inverse of ConvertFromMouse, with the scaled offset truncated to whole pixels before the
        /// margin is added. In the same square, value 127.5 gives (int)128 + 5 = 133, and value 255
        /// gives 261.
        /// </summary>
        Avalonia.Point ConvertToMouse(Avalonia.Point point)
        {
            var width = Bounds.Width;
            var height = Bounds.Height;
            double radius = this.WindowContext!.DrawingPointSize / 2.0;
            double x = (int)(point.X / 255 * (width - radius * 2)) + radius;
            double y = (int)((1.0 - point.Y / 255) * (height - radius * 2)) + radius;
            return new Avalonia.Point(x, y);
        }

        void DrawPoints(SKCanvas canvas)
        {
            if (Context == null)
                return;
            // Here radius holds the full point size. The integer halving below turns an odd size
            // such as 9 into 4, giving squares of side 8.
            int radius = this.WindowContext!.DrawingPointSize;
            var paint = new SKPaint()
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                StrokeWidth = 2,
            };

            if (!Context.IsEnabled)
                paint.Color = disabledColor;
            else
                paint.Color = notSelColor;

            // The flat ends carry the first point's Y back to X = 0 and the last point's Y on to X
            // = 255, so the curve spans the whole range.
            Avalonia.PixelPoint first = Context.Mapping!.Points[0];
            Avalonia.Point firstLeft = ConvertToMouse(new Avalonia.Point(0, first.Y));
            Avalonia.Point firstRight = ConvertToMouse(new Avalonia.Point(first.X, first.Y));
            Avalonia.PixelPoint last = Context.Mapping!.Points[Context.Mapping!.Points.Length - 1];
            Avalonia.Point lastLeft = ConvertToMouse(new Avalonia.Point(last.X, last.Y));
            Avalonia.Point lastRight = ConvertToMouse(new Avalonia.Point(255, last.Y));

            canvas.DrawLine((float)firstLeft.X, (float)firstLeft.Y, (float)firstRight.X, (float)firstRight.Y, paint);
            canvas.DrawLine((float)lastLeft.X, (float)lastLeft.Y, (float)lastRight.X, (float)lastRight.Y, paint);
            // Consecutive points are joined in array order; no sorting happens here.
            for (int i = 1; i < Context.Mapping!.Points.Length; i++)
            {
                Avalonia.PixelPoint point1 = Context.Mapping!.Points[i - 1];
                Avalonia.PixelPoint point2 = Context.Mapping!.Points[i];
                Avalonia.Point left = ConvertToMouse(new Avalonia.Point(point1.X, point1.Y));
                Avalonia.Point right = ConvertToMouse(new Avalonia.Point(point2.X, point2.Y));
                canvas.DrawLine((float)left.X, (float)left.Y, (float)right.X, (float)right.Y, paint);
            }

            for (int j = 0; j < Context.Mapping.Points.Length; j++)
            {
                Avalonia.PixelPoint p = Context.Mapping.Points[j];
                Avalonia.Point point = ConvertToMouse(new Avalonia.Point(p.X, p.Y));
                // Colours take precedence in this order: disabled, then hover highlight, then
                // selection. A point that is both hovered and selected shows the highlight colour.
                if (!Context.IsEnabled)
                    paint.Color = disabledColor;
                else if (j == Context.HighlightedPointIndex)
                    paint.Color = highligtedColor;
                else if (j == Context.SelPointIndex)
                    paint.Color = selColor;
                else
                    paint.Color = notSelColor;
                canvas.DrawRect(new SKRect((float)point.X - radius / 2, (float)point.Y - radius / 2, (float)point.X + radius / 2, (float)point.Y + radius / 2), paint);
            }
        }
    }

}
