/*
 * Undoable move of mapping strip points. The command keeps parallel lists: a point address and a
 * new position per entry, plus a full copy of each point before the move once RememberOrigValue
 * has run. Execute writes the new positions and InvExecute copies the saved points back. Both
 * resolve each address through the workspace to a segment and its view, refresh every touched
 * segment once, drop the preview renderer's cached mesh and redraw the editor. CompareProperty and
 * CopyOrigValue let a command on the same points take over the original values another one saved.
 */
global using StripPointEntry = SetStripPointsAction.StripPointEntry;
using System;
using System.Collections.Generic;
using Avalonia.OpenGL;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.Data;
using LSS.GUI.Mapping;
using FenbeRa.Bezier;
using FenbeRa.Xml;
using MsBox.Avalonia.Models;
using NP.Ava.UniDock;
using NP.Ava.Visuals;
using SkiaSharp;
using static System.Net.Mime.MediaTypeNames;

/// <summary>
/// Undo-Redo Set Strip Points
/// </summary>
public sealed class SetStripPointsAction : IEditCommand
{
    #region Members

        /// <summary>
        /// Strip point entry
        /// </summary>
        public struct StripPointEntry
        {
            /// <summary>
            /// Address
            /// </summary>
            public PointAddress Point;

            /// <summary>
            /// New Point
            /// </summary>
            public System.Drawing.PointF Position;

            /// <summary>
            /// Item
            /// </summary>
            /// <param name="address"></param>
            /// <param name="value"></param>
            public StripPointEntry(PointAddress address, System.Drawing.PointF value)
            {
                Point = address;
                Position = value;
            }
        }

        /// <summary>
        /// The three lists are parallel: entry i of Addresses, NewPoints and OrigValues all
        /// describe the same point.
        /// </summary>
        private List<PointAddress> Addresses = new List<PointAddress>();
        private List<System.Drawing.PointF> NewPoints = new List<System.Drawing.PointF>();
        /// <summary>
        /// Filled only by RememberOrigValue or CopyOrigValue. InvExecute reads it by the same index
        /// as Addresses, so it needs one entry per address before an undo.
        /// </summary>
        private List<BezierPt> OrigValues = new List<BezierPt>();

    #endregion


    #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public SetStripPointsAction()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SetStripPointsAction(PointAddress address, System.Drawing.PointF value)
        {
            NewPoints.Add(value);
            Addresses.Add(address);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SetStripPointsAction(List<StripPointEntry> array)
        {
            // Unpacks each entry into the two parallel lists, keeping the entries' order.
            foreach (StripPointEntry item in array)
            {
                Addresses.Add(item.Point);
                NewPoints.Add(item.Position);
            }
        }
    #endregion

    #region IEditCommand Interface

        /// <summary>
        /// TypeName
        /// </summary>
        public override string TypeName
        {
            get { return "SetStripPoints"; }
        }

        /// <summary>
        /// ActionType
        /// </summary>
        public override ActionKind ActionType
        {
            get { return ActionKind.Edit; }
        }

        /// <summary>
        /// GenerateDescription
        /// </summary>
        /// <param name="appContext"></param>
        /// <returns></returns>
        public override string GenerateDescription(ActionContext appContext)
        {
            return "Set points";
        }

        /// <summary>
        /// Clear
        /// </summary>
        public override void Clear()
        {
            NewPoints.Clear();
            OrigValues.Clear();
            Addresses.Clear();
        }

        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="pItem"></param>
        public override void Copy(IEditCommand pItem)
        {
            // Clear empties all three lists, so the copy does not append to old entries.
            Clear();

            SetStripPointsAction aItem = (SetStripPointsAction)pItem;

            foreach (PointAddress addr in aItem.Addresses)
            {
                Addresses.Add(addr);
            }

            foreach (System.Drawing.PointF pt in aItem.NewPoints)
            {
                NewPoints.Add(pt);
            }
            foreach (BezierPt pt in aItem.OrigValues)
            {
                // Original points are cloned, so undo data is not shared with the source command.
                OrigValues.Add(pt.Clone());
            }
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override IEditCommand Clone()
        {
            SetStripPointsAction aNewItem = new SetStripPointsAction();
            aNewItem.Copy(this);
            return aNewItem;
        }

        /// <summary>
        /// execute
        /// </summary>
        public override void Execute(ActionContext appContext)
        {
            // The shell route is taken only when its active view is a MappingView. Otherwise
            // control falls through to the MappingWindow route, and with neither present nothing
            // changes.
            if (appContext.NewShellWindow != null)
            {
                MappingView? mappingView = appContext.NewShellWindow.ActiveView as MappingView;

                if (mappingView != null)
                {
                    // Collects each distinct segment with its view, so a segment holding several
                    // moved points is refreshed once; e.g. three points on one segment give one
                    // RefreshForCurve call.
                    var touchedTris = new Dictionary<Segment, LedStrip>();
                    for (int i=0; i<Addresses.Count; i++)
                    {
                        PointAddress address = Addresses[i];
                        System.Drawing.PointF newPoint = NewPoints[i];

                        var view = appContext.Workspace.GetMappingViewForSchema(address.SchemaIndex);
                        
                        var mappingTri = appContext.Workspace.GetMappingForSchema(new GridCell(address.SchemaIndex, address.ElementIndex));

                        // Only the Main position of the point is set; its other BezierPt data
                        // stays as it was.
                        mappingTri.Points[address.PointIndex].Main = newPoint;

                        if (!touchedTris.ContainsKey(mappingTri))
                        {
                            touchedTris.Add(mappingTri, view);
                        }

                    }

                    foreach (var tri in touchedTris.Keys)
                    {
                        var view = touchedTris[tri];

                        view.RefreshForCurve(tri);

                    }

                    // The preview mesh is invalidated after all points are written, so it is
                    // rebuilt from the final positions.
                    appContext.PreviewRenderer.InvalidateCachedMesh();
                    mappingView.Refresh();
                    // Returning here keeps the MappingWindow route from applying the same points a
                    // second time.
                    return;
                }

            }

            var window = appContext.GetWindowByType(typeof(MappingWindow)) as MappingWindow;

            if (window != null)
            {
                StripEditorUC stripsUC = window.StripEditorDockWindow.UC;

                var touchedTris = new Dictionary<Segment, LedStrip>();
                
                for (int i = 0; i < Addresses.Count; i++)
                {
                    PointAddress address = Addresses[i];
                    System.Drawing.PointF newPoint = NewPoints[i];

                    var view = appContext.Workspace.GetMappingViewForSchema(address.SchemaIndex);

                    var mappingTri = appContext.Workspace.GetMappingForSchema(new GridCell(address.SchemaIndex, address.ElementIndex));

                    // Same write as the shell route; only the final redraw differs, going to the
                    // strip editor control instead of the mapping view.
                    mappingTri.Points[address.PointIndex].Main = newPoint;

                    if (!touchedTris.ContainsKey(mappingTri))
                    {
                        touchedTris.Add(mappingTri, view);
                    }
                }

                foreach (var tri in touchedTris.Keys)
                {
                    var view = touchedTris[tri];

                    view.RefreshForCurve(tri);
                }


                appContext.PreviewRenderer.InvalidateCachedMesh();
                stripsUC.Redraw();
            }
        }

        /// <summary>
        /// InvExecute
        /// </summary>
        public override void InvExecute(ActionContext appContext)
        {
            if (appContext.NewShellWindow != null)
            {
                MappingView? mappingView = appContext.NewShellWindow.ActiveView as MappingView;

                if (mappingView != null)
                {
                    var touchedTris = new Dictionary<Segment, LedStrip>();

                    for (int i = 0; i < Addresses.Count; i++)
                    {
                        PointAddress address = Addresses[i];
                        BezierPt ptVal = OrigValues[i];

                        var triView = appContext.Workspace.GetMappingViewForSchema(address.SchemaIndex);

                        var mappingTri = appContext.Workspace.GetMappingForSchema(new GridCell(address.SchemaIndex, address.ElementIndex));

                        // Copy restores the whole saved point, not only its Main position, so undo
                        // also puts back data Execute did not touch.
                        mappingTri.Points[address.PointIndex].Copy(ptVal);

                        if (!touchedTris.ContainsKey(mappingTri))
                        {
                            touchedTris.Add(mappingTri, triView);
                        }
                    }

                    foreach (var tri in touchedTris.Keys)
                    {
                        var view = touchedTris[tri];

                        view.RefreshForCurve(tri);

                    }

                    appContext.PreviewRenderer.InvalidateCachedMesh();
                    mappingView.Refresh();
                    return;
                }

            }

            var window = appContext.GetWindowByType(typeof(MappingWindow)) as MappingWindow;

            if (window != null)
            {
                StripEditorUC stripsUC = window.StripEditorDockWindow.UC;

                var touchedTris = new Dictionary<Segment, LedStrip>();

                for (int i = 0; i < Addresses.Count; i++)
                {
                    PointAddress address = Addresses[i];
                    BezierPt ptVal = OrigValues[i];

                    var triView = appContext.Workspace.GetMappingViewForSchema(address.SchemaIndex);

                    var mappingTri = appContext.Workspace.GetMappingForSchema(new GridCell(address.SchemaIndex, address.ElementIndex));

                    mappingTri.Points[address.PointIndex].Copy(ptVal);

                    if (!touchedTris.ContainsKey(mappingTri))
                    {
                        touchedTris.Add(mappingTri, triView);
                    }
                }

                foreach (var tri in touchedTris.Keys)
                {
                    var view = touchedTris[tri];

                    view.RefreshForCurve(tri);
                }

                appContext.PreviewRenderer.InvalidateCachedMesh();
                stripsUC.Redraw();
            }
        }

        /// <summary>
        /// RememberOrigValue
        /// </summary>
        public override void RememberOrigValue(ActionContext appContext)
        {
            // Cleared first, so calling this again replaces the saved values instead of adding to
            // them.
            OrigValues.Clear();
            for (int i = 0; i < Addresses.Count; i++)
            {
                PointAddress address = Addresses[i];
                
                var elemView = appContext.Workspace.GetMappingViewForSchema(address.SchemaIndex);

                var mappingTri = appContext.Workspace.GetMappingForSchema(new GridCell(address.SchemaIndex, address.ElementIndex));

                // A clone is stored, so later edits to the live point do not alter the saved
                // value.
                OrigValues.Add(mappingTri.Points[address.PointIndex].Clone());

            }
        }

        /// <summary>
        /// CopyOrigValue
        /// </summary>
        /// <param name="undoItem"></param>
        public override bool CopyOrigValue(IEditCommand undoItem)
        {
            // Only a command on the same addresses in the same order can hand over its original
            // values.
            if (!CompareProperty(undoItem))
            {
                return false;
            }

            SetStripPointsAction aItem = (SetStripPointsAction)undoItem;

            OrigValues.Clear();
            foreach (BezierPt addr in aItem.OrigValues)
            {
                // The same BezierPt objects are added, not clones as in Copy, so both commands
                // then hold them.
                OrigValues.Add(addr);
            }

            return true;
        }

        /// <summary>
        /// Compare
        /// </summary>
        /// <param name="undoItem"></param>
        /// <returns></returns>
        public override bool CompareProperty(IEditCommand undoItem)
        {
            if (undoItem.TypeName != TypeName) return false;

            SetStripPointsAction item = (SetStripPointsAction)undoItem;
            // Order matters: lists [A, B] and [B, A] hold the same points but do not match.
            if (Addresses.Count != item.Addresses.Count) return false;
            for (int i = 0; i < Addresses.Count; i++)
            {
                if (Addresses[i] != item.Addresses[i]) return false;
            }
            return true;
        }
    #endregion
}
