/*
 * Holds the strip scene editor's shared state: a fixed SkiaSharp color palette, the editor's
 * bounds, and one instance of every SSETool subclass found by reflection in the executing
 * assembly. The constructor builds the tool table and activates SSETEdit. SetTool switches tools
 * by deactivating the current one, wiring the new one to the editor window's context and to this
 * object, then activating it. IsSelectedOnly compares a list with the application's current
 * selection, and ComputePaintPoints samples one segment edge into points for drawing.
 */
using LSS.GUI.Mapping;
using FenbeRa.Bezier;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LSS.GUI.StripScenes
{
    public class SSEContext
    {
        readonly SkiaSharp.SKColor blankColor = new SKColor(80, 80, 80);
        readonly SkiaSharp.SKColor pointColor = new SKColor(238, 130, 238);
        readonly SkiaSharp.SKColor analogColor = new SKColor(80, 160, 255);
        /// <summary>
        /// AnalogSelColor and DigitalSelColor share the same value; only the selected-segment
        /// colors differ between analog and digital.
        /// </summary>
        readonly SkiaSharp.SKColor analogSelColor = new SKColor(187, 67, 196);
        readonly SkiaSharp.SKColor analogSelSegColor = new SKColor(255, 0, 196);
        readonly SkiaSharp.SKColor digitalColor = new SKColor(135, 206, 235);
        readonly SkiaSharp.SKColor digitalSelColor = new SKColor(187, 67, 196);
        readonly SkiaSharp.SKColor digitalSelSegColor = new SKColor(247, 0, 124);
        readonly SkiaSharp.SKColor rectControlColor = new SKColor(255, 100, 100);
        readonly SkiaSharp.SKColor selectionRectColor = new SKColor(255, 255, 255, 160);
        private float x;
        private float y;
        private float width = 1;
        private float height = 1;
        /// <summary>
        /// Reset to 1 on every bounds update, so it does not follow the editor size.
        /// </summary>
        private float width1px = 1;
        private SSETool tool;
        private SSETool rememberTool;
        private StripSceneEditorUC editorWindow;
        /// <summary>
        /// Keyed by concrete tool type, so SetTool with a type the finder did not return throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<Type, SSETool> tools = new Dictionary<Type, SSETool>();

        public SSEContext(StripSceneEditorUC editorWindow)
        {
            this.editorWindow = editorWindow;
            tool = null;
            rememberTool = null;
            Type[] toolTypes = FenbeRa.SystemUtils.InheritedFinder.FindInheritedTypes(typeof(SSETool), Assembly.GetExecutingAssembly());
            foreach (Type toolType in toolTypes)
            {
                // Activator.CreateInstance uses the public parameterless constructor, so a found
                // tool type without one makes the constructor throw.
                SSETool instance = Activator.CreateInstance(toolType) as SSETool;
                tools.Add(toolType, instance);
            }
            // No tool is active yet, so no Unactivate runs; editorWindow must already be set
            // because SetTool reads its WindowContext.
            SetTool(typeof(SSETEdit));
        }

    public float Width1px
    {
        get
        {
            return width1px;
        }
    }
    public void UpdateBoundsAndScale(StripEditorUC editorUC)
        {
            x = (float)editorUC.Bounds.X;
            y = (float)editorUC.Bounds.Y;
            width = (float)editorUC.Bounds.Width;
            height = (float)editorUC.Bounds.Height;
            width1px = 1;
        }
        public StripSceneEditorUC EditorWindow
        {
            get
            {
                return editorWindow;
            }
        }

        /// <summary>
        /// The old tool is unactivated first, and SetContexts runs before Activate so the new tool
        /// has its contexts when it activates. Choosing the current type again unactivates and
        /// reactivates the same instance.
        /// </summary>
        public void SetTool(System.Type toolType)
        {
            if (tool != null)
                tool.Unactivate();
            SSETool newTool = tools[toolType];
            tool = newTool;
            tool.SetContexts(editorWindow.WindowContext, this);
            tool.Activate();
        }

        /// <summary>
        /// Order-insensitive set equality with the selected segments: [A,B] against a selection
        /// [B,A] is true. Both containment loops are needed because of duplicates: [A,A] against
        /// [A,B] passes the count and first loop but fails the second.
        /// </summary>
        public bool IsSelectedOnly(List<Segment> segments)
        {
            List<Segment> selected = ApplicationController.GetInstance().Context.GetSelSegs();
            if (selected.Count != segments.Count)
                return false;
            foreach (Segment segment in segments)
            {
                if (!selected.Contains(segment))
                    return false;
            }
            foreach (Segment selectedSegment in selected)
            {
                if (!segments.Contains(selectedSegment))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same set-equality rule to the selected grid cell addresses; matching relies
        /// on GridCell's equality.
        /// </summary>
        public bool IsSelectedOnly(List<GridCell> segmentAddresses)
        {
            var selected = ApplicationController.GetInstance().Context.SelSegAddresses;
            if (selected.Count != segmentAddresses.Count)
                return false;
            foreach (GridCell address in segmentAddresses)
            {
                if (!selected.Contains(address))
                    return false;
            }
            foreach (GridCell selectedAddress in selected)
            {
                if (!segmentAddresses.Contains(selectedAddress))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Samples the edge from Points[index] to the next point, wrapping to 0 after the last. An
        /// empty Points list makes the modulo divide by zero.
        /// </summary>
        List<BezierPt> ComputePaintPoints(Segment seg, int index)
        {
            int i;
            List<BezierPt> points = new List<BezierPt>();
            int nextIndex = (index + 1) % seg.Points.Count;
            var start = seg.Points[index];
            var end = seg.Points[nextIndex];
            {
                // Runs exactly once, adding one copy of the start point.
                for (i = 1; i > 0; i--)
                {
                    BezierPt startCopy = start.Clone();
                    points.Add(startCopy);
                }
            }
            // Adds 31 interior points at t = 1/32 through 31/32, so an edge yields 32 points plus
            // an optional end copy.
            int resolution = 32;
            // The edge is drawn curved if the start is a curve point or either endpoint is smooth;
            // otherwise it uses straight interpolation.
            bool isCurve = start.IsCurve || start.IsSmooth || end.IsSmooth;
            if (isCurve)
            {
                for (int step = 1; step < resolution; ++step)
                {
                    BezierPt point = new BezierPt();
                    point = BezierPt.BezierSegment(start, end, (float)step / (float)resolution);
                    points.Add(point);
                }
            }
            else {
                for (int step = 1; step < resolution; ++step)
                {
                    BezierPt point = new BezierPt();
                    point = BezierPt.LinearSegment(start, end, (float)step / (float)resolution);
                    points.Add(point);
                }
            }
            // The end point is appended only when the edge ends at the last point. For example,
            // with 4 points, index 2 gets the end, but index 3 wraps to 0 and does not.
            if (nextIndex == (seg.Points.Count - 1))
            {
                for (i = 1; i > 0; i--)
                {
                    BezierPt endCopy = end.Clone();
                    points.Add(endCopy);
                }
            }
            return points;
        }
        /// <summary>
        /// The active tool, which is SSETEdit right after construction.
        /// </summary>
        public SSETool Tool
        {
            get
            {
                return tool;
            }
        }
        public SKColor BlankColor
        {
            get
            {
                return blankColor;
            }
        }
        public SKColor PointColor
        {
            get
            {
                return pointColor;
            }
        }
        public SKColor AnalogColor
        {
            get
            {
                return analogColor;
            }
        }
        public SKColor AnalogSelColor
        {
            get
            {
                return analogSelColor;
            }
        }
        public SKColor AnalogSelSegColor
        {
            get
            {
                return analogSelSegColor;
            }
        }
        public SKColor DigitalColor
        {
            get
            {
                return digitalColor;
            }
        }
        public SKColor DigitalSelColor
        {
            get
            {
                return digitalSelColor;
            }
        }
        public SKColor DigitalSelSegColor
        {
            get
            {
                return digitalSelSegColor;
            }
        }
        public SKColor RectControlColor
        {
            get
            {
                return rectControlColor;
            }
        }
        /// <summary>
        /// An alpha of 160 makes the selection rectangle semi-transparent.
        /// </summary>
        public SKColor SelectionRectColor
        {
            get
            {
                return selectionRectColor;
            }
    }
    }
}
