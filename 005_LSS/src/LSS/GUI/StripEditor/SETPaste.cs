using Avalonia;
using Avalonia.Input;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LSS.GUI.StripEditor
{
    public class SETPaste : SETool
    {
        /// <summary>
        /// Tool that was active before pasting began; DrawForeground draws the preview through it,
        /// and MouseUp checks whether it is SETEdit to decide what is selected after the paste.
        /// </summary>
        SETool origTool;
        /// <summary>
        /// Snapped cursor position in model coordinates, set by MousePreviewMove; the copied
        /// group's center is placed here. It is reset to the origin on init, deinit, activation and
        /// deactivation.
        /// </summary>
        PointF previewMouse;
        // The editor context makes one of each tool with no arguments; StartPasting makes its own.
        public SETPaste() : this(null!) { }
        /// <summary>
        /// OnInit runs before origTool is stored, so the reset in OnInit cannot depend on the
        /// original tool.
        /// </summary>
        public SETPaste(SETool origTool) : base() 
        {
            OnInit();
            this.origTool = origTool; 
        }

        public SETool OrigTool => origTool;

        public override void OnInit()
        {
            base.OnInit();
            previewMouse = new PointF(0, 0);
        }

        public override void OnDeinit()
        {
            previewMouse = new PointF(0, 0);
            base.OnDeinit();
        }

        public override void Activate()
        {
            previewMouse = new PointF(0, 0);
        }

        public override void Unactivate()
        {
            previewMouse = new PointF(0, 0);
        } 

        /// <summary>
        /// Only Escape is handled: it hands control back through the editor context, and every
        /// other key is ignored.
        /// </summary>
        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            var k = keyEvent.Key;

            switch (k)
            {
                case Key.Escape:
                    editorContext.StopPasting();
                    break;
            }
        }

        /// <summary>
        /// The x and y arguments are not used; placement comes from previewMouse, the last snapped
        /// preview position.
        /// </summary>
        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {

            List<IEditCommand> commands = new List<IEditCommand>();
                        
            var segments = editorContext.CopiedSegments;

            var point = GetCenter(editorContext.CopiedSegments);

            // The target strip is the first selected strip index, or -1 when nothing is selected.
            var indexes = ApplicationController.GetInstance().Context.SelStripIndexes;
            var index = indexes.Count > 0 ? indexes[0] : -1;

            var strip = ApplicationController.GetInstance().Context.SelectedStrip;


            commands = new List<IEditCommand>();
            // Insertion starts at the strip's current segment count, and the column is incremented
            // after each segment. For example, a strip holding 3 segments with 2 copied starts at
            // column 3.
            var toAdd = new GridCell(index, strip.Segments.Count);
            List<GridCell> cmds = new List<GridCell>(); 
            foreach(var segment in segments)
            {
                var seg = segment.Clone();
                // Each clone is shifted by the vector from the group's center to previewMouse, the
                // same delta DrawForeground uses, so the result matches the preview.
                seg.OffsetPoints(previewMouse.X - point.X, previewMouse.Y - point.Y);

                cmds.Add(toAdd);
                commands.Add(new InsertStripSegmentAction(toAdd, seg));

                toAdd.Column++;
            }

            // After pasting from SETEdit the selection is cleared; after pasting from any other
            // tool the inserted cells are selected.
            if (origTool is SETEdit)
                commands.Add(new SelectSegmentCommand(GridCell.Invalid()));
            else
                commands.Add(new SelectSegmentCommand(cmds));

            // All inserts and the selection change run as one composite command, labelled singular
            // or plural by the number of copied segments.
            context.ExecuteCommand(new CompositeCommand(commands, true, segments.Count == 1 ? string.Format("Copy object") : string.Format("Copy objects")), true);

        }

        public override bool MousePreviewMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // Snap radius is the mouse sensitivity times the point-size coefficient, converted
            // from screen width to model width by InvProjW. The call may move x and y onto a
            // nearby segment endpoint within that radius.
            var radius = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

            ApplicationController.GetInstance().Context.WEGrids.DoMagneticForSegmentEndpoint(ref x, ref y, radius);

            previewMouse = new PointF(x, y);

            // A redraw is requested on every move so the preview follows the cursor.
            editorUC.Redraw();
            return true;
        }

        public override void DrawForeground(SKCanvas canvas)
        {
            List<Segment> projSegments = new List<Segment>();

            var strip = ApplicationController.GetInstance().Context.SelectedStrip;

            var p = GetCenter(editorContext.CopiedSegments);

                var delta = new PointF(previewMouse.X - p.X, previewMouse.Y - p.Y);

                foreach (var s in editorContext.CopiedSegments)
                {
                    var ss = s.Clone();
                    ss.OffsetPoints(delta.X, delta.Y);
                    projSegments.Add(ss);
                }

                // The preview uses the selected-segment color matching the strip type, digital or
                // analog, for both color arguments.
                origTool.DrawSegments(projSegments, canvas, editorUC, strip.IsDigital ? editorContext.DigitalSelSegColor : editorContext.AnalogSelSegColor, strip.IsDigital ? editorContext.DigitalSelSegColor : editorContext.AnalogSelSegColor);


            // Half-length of the white cross that marks the placement point; p + delta equals
            // previewMouse.
            var size = context.DrawingPointSize * s_pointSizeCoef * editorContext.Width1px;

            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Stroke;

                paint.Color = SKColors.White;
                paint.IsAntialias = true;
                paint.StrokeWidth = editorContext.Width1px;
                paint.FilterQuality = SKFilterQuality.High;
                paint.IsDither = true;

                canvas.DrawLine((float)editorUC.ProjX(p.X + delta.X), (float)editorUC.ProjY(p.Y + delta.Y) - size, (float)editorUC.ProjX(p.X + delta.X), (float)editorUC.ProjY(p.Y + delta.Y) + size, paint);
                canvas.DrawLine((float)editorUC.ProjX(p.X + delta.X) - size, (float)editorUC.ProjY(p.Y + delta.Y), (float)editorUC.ProjX(p.X + delta.X) + size, (float)editorUC.ProjY(p.Y + delta.Y), paint);

            }
        }

        /// <summary>
        /// Returns the center of the union of the copied segments' bounding rectangles. For
        /// example, rectangles spanning x 0..10, y 0..4 and x 20..30, y 2..8 give (15, 5).
        /// </summary>
        PointF GetCenter(List<Segment> segments)
        {
            var minX = float.MaxValue;
            var maxX = float.MinValue;
            var minY = float.MaxValue;
            var maxY = float.MinValue;

            foreach (var s in editorContext.CopiedSegments)
            {
                var r = s.BoundingRect;
                if ((float)r.Left < minX)
                    minX = (float)r.Left;
                if ((float)r.Top < minY)
                    minY = (float)r.Top;
                if ((float)r.Right > maxX)
                    maxX = (float)r.Right;
                if ((float)r.Bottom > maxY)
                    maxY = (float)r.Bottom;
            }

            // With no segments the extremes stay at float.MaxValue and float.MinValue, which sum
            // to zero, so the result is (0, 0).
            return new PointF((minX + maxX) / 2.0f, (minY + maxY) / 2.0f);
        }
    }
}
