/*
 * Models a fixed grid annotation over the unit square. Each cell is 1/horizResolution by
 * 1/vertResolution, and the grid extends gridExtent whole units beyond the square on every side.
 * Nodes sit at cell centres, half a cell in from each edge. Setting a resolution or the lock flag
 * raises change notifications and rebuilds GridNodeArray through GeneratePts, and CopyFrom and
 * OnUpdateGridSize rebuild it too. GetDrawPoints and GetHitPoints recompute the same lattice,
 * clipped to the visible window, and return line endpoints or node points. SnapPoint moves a point
 * to the nearest cell centre, and the two resolutions and the lock flag are written to and read
 * from XML.
 */
global using FixedGrid = LSS.DefaultGrid2;
global using DefaultGrid2 = LSS.DefaultGrid2;
using System;
using System.Collections.Generic;
using ReactiveUI;

namespace LSS;

public sealed class DefaultGrid2 : AnnotationElement {
    /// <summary>
    /// Number of extra unit squares added on each side of [0,1]; with 1 the lattice runs from about
    /// -1 to 2, so each axis has three times its resolution in nodes.
    /// </summary>
    private int gridExtent = 1;
    private bool lockScaling = true;
    /// <summary>
    /// Both resolutions start at 40 cells per unit, so a cell is 0.025 wide.
    /// </summary>
    private int horizResolution = DefaultResolution();
    private int vertResolution = DefaultResolution();
    public DefaultGrid2() {
    }

    public override string TypeName => "DefaultGrid";

    public static int DefaultResolution() {
        return 40;
    }

    public override string Title => "Default grid";

    public override string IconPath => "Assets/Shapes/cartesianGrid.png";

    public int HorizResolution {
        get => horizResolution;
        set {
            if (horizResolution == value) {
                return;
            }

            horizResolution = value;
            // The read-only mirror and Title are notified as well, so anything bound to them
            // refreshes with the main property.
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(HorizResolutionReadonly));
            this.RaisePropertyChanged(nameof(Title));
            // A new resolution changes the node spacing, so the cached node array is rebuilt at
            // once.
            GeneratePts();
        }
    }

    public int HorizResolutionReadonly => horizResolution;

    public int VertResolution {
        get => vertResolution;
        set {
            if (vertResolution == value) {
                return;
            }

            vertResolution = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(VertResolutionReadonly));
            this.RaisePropertyChanged(nameof(Title));
            GeneratePts();
        }
    }

    public int VertResolutionReadonly => vertResolution;

    public override bool CanRemove => false;

    public bool LockScalling {
        get => lockScaling;
        set {
            if (lockScaling == value) {
                return;
            }

            lockScaling = value;
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(LockScallingReadonly));
            GeneratePts();
        }
    }

    public bool LockScallingReadonly => lockScaling;

    /// <summary>
    /// Centre of the first cell, derived from the resolutions; e.g. at 40 this is (0.0125, 0.0125).
    /// The setter discards any assigned value.
    /// </summary>
    public override System.Drawing.PointF StartPt {
        get => new System.Drawing.PointF(0.5f / horizResolution, 0.5f / vertResolution);
        set {
        }
    }

    public override System.Drawing.PointF EndPt {
        // Centre of the last cell inside the unit square; at 40 this is (0.9875, 0.9875).
        get => new System.Drawing.PointF(1f - (0.5f / horizResolution), 1f - (0.5f / vertResolution));
        set {
        }
    }


    /// <summary>
    /// Expects other to be a DefaultGrid2, since its fields are read straight after the as cast.
    /// </summary>
    public override bool IsEquivalentTo(AnnotationElement other) {
        DefaultGrid2 grid = other as DefaultGrid2;
        return (ActiveFlag == grid.ActiveFlag) && (horizResolution == grid.horizResolution) && (vertResolution == grid.vertResolution) && (LockScalling == grid.LockScalling);
    }

    public override AnnotationElement Clone() {
        DefaultGrid2 copy = new DefaultGrid2();
        copy.CopyFrom(this);
        return copy;
    }



    /// <summary>
    /// The hard cast throws InvalidCastException for any other element type. Values go through the
    /// setters, so notifications fire. The final GeneratePts rebuilds the nodes even when every
    /// value was already equal and no setter ran.
    /// </summary>
    public override void CopyFrom(AnnotationElement source) {
        DefaultGrid2 grid = (DefaultGrid2)source;
        IsActive = grid.IsActive;
        HorizResolution = grid.horizResolution;
        VertResolution = grid.vertResolution;
        LockScalling = grid.lockScaling;
        GeneratePts();
    }

    // AnnotationElement names the snap TryToSnap.
    public override bool TryToSnap(ref float x, ref float y, float d) => SnapPoint(ref x, ref y, d);

    /// <summary>
    /// Shifts the point by half a cell, rounds to a whole number of cells, and shifts back. At
    /// resolution 40, x = 0.03 gives (0.03 - 0.0125) / 0.025 = 0.7, which rounds to 1, so x becomes
    /// 0.0375. MathF.Round rounds exact halves to even. The result is not clamped to the lattice, d
    /// is ignored, and the method always returns true.
    /// </summary>
    public bool SnapPoint(ref float x, ref float y, float d) {
        float dx = 1f / horizResolution;
        float dy = 1f / vertResolution;
        x = MathF.Round((x - dx / 2f) / dx) * dx + dx / 2f;
        y = MathF.Round((y - dy / 2f) / dy) * dy + dy / 2f;
        return true;
    }

    // AnnotationElement calls this node rebuild OnUpdateGridSize.
    public override void OnUpdateGridSize() => GeneratePts();

    /// <summary>
    /// Fills GridNodeArray row by row, so node (row i, column j) sits at index i * horiz_res + j.
    /// At 40 by 40 this is 120 * 120 = 14400 nodes.
    /// </summary>
    public void GeneratePts() {
        int i, j;

        int vert_res = vertResolution * (gridExtent + 1 + gridExtent);
        int horiz_res = horizResolution * (gridExtent + 1 + gridExtent);

        System.Drawing.PointF st_pt = new System.Drawing.PointF((0.5f / horizResolution) - gridExtent, (0.5f / vertResolution) - gridExtent);
        System.Drawing.PointF ed_pt = new System.Drawing.PointF(1f - (0.5f / horizResolution) + gridExtent, 1f - (0.5f / vertResolution) + gridExtent);

        GridNodeArray = new System.Drawing.PointF[vert_res * horiz_res];

        int p = 0;
        for (i = 0; i < vert_res; i++) {
            // Interpolating between the end centres over res - 1 steps gives a spacing of exactly
            // one cell: (3 - 1/res) / (3·res - 1) = 1/res.
            float y = st_pt.Y + ((ed_pt.Y - st_pt.Y) * ((float)i / (vert_res - 1)));
            for (j = 0; j < horiz_res; j++) {
                float x = st_pt.X + ((ed_pt.X - st_pt.X) * ((float)j / (horiz_res - 1)));
                GridNodeArray[p++] = new System.Drawing.PointF(x, y);
            }
        }
    }

    /// <summary>
    /// Maps the window corners into grid coordinates with InvProj to find which lattice lines are
    /// visible. It returns one projected start point and one end point for each visible horizontal
    /// line, then the same for each vertical line.
    /// </summary>
    public override SkiaSharp.SKPoint[] GetDrawPoints(PlotContext plot) {
        SkiaSharp.SKPoint top_left;
        {
            var bounds = plot.WindowBounds;
            var pixel_pt = new SkiaSharp.SKPoint(bounds.Left, bounds.Top);
            top_left = plot.InvProj(pixel_pt);
        }

        SkiaSharp.SKPoint bottom_right;
        {
            var bounds = plot.WindowBounds;
            var pixel_pt = new SkiaSharp.SKPoint(bounds.Right, bounds.Bottom);
            bottom_right = plot.InvProj(pixel_pt);
        }

        var ls = new List<SkiaSharp.SKPoint>();

        // Margin in lines that narrows the index range; at 0 it has no effect.
        const int d = 0;

        int slide_vert_res = vertResolution * ((gridExtent * 2) + 1);
        int slide_horiz_res = horizResolution * ((gridExtent * 2) + 1);

        System.Drawing.PointF st_pt = new System.Drawing.PointF((0.5f / horizResolution) - gridExtent, (0.5f / vertResolution) - gridExtent);
        System.Drawing.PointF ed_pt = new System.Drawing.PointF(1f - (0.5f / horizResolution) + gridExtent, 1f - (0.5f / vertResolution) + gridExtent);

        float dx = (ed_pt.X - st_pt.X) / (slide_horiz_res - 1);
        float dy = (ed_pt.Y - st_pt.Y) / (slide_vert_res - 1);

        // Floor and Ceiling include the partly visible line on each side, and the clamps keep
        // indices inside the lattice.
        int min_j = Math.Max(0, (int)Math.Floor((top_left.Y - st_pt.Y) / dy) + d);
        int max_j = Math.Min(slide_vert_res - 1, (int)Math.Ceiling((bottom_right.Y - st_pt.Y) / dy) - d);
        int min_i = Math.Max(0, (int)Math.Floor((top_left.X - st_pt.X) / dx) + d);
        int max_i = Math.Min(slide_horiz_res - 1, (int)Math.Ceiling((bottom_right.X - st_pt.X) / dx) - d);

        // Returns nothing when, on both axes, the visible index span is at most a quarter of the
        // window size. For example, an 800 by 600 window with a span of 100 on both axes gives 200
        // ≥ 100 and 150 ≥ 100, so the result is empty.
        if (((plot.WindowBounds.Width / 4) >= (max_i - min_i)) && ((plot.WindowBounds.Height / 4) >= (max_j - min_j))) {
            return ls.ToArray();
        }

        for (int j = min_j; j <= max_j; j++) {
            float y = st_pt.Y + (j * dy);
            // Each horizontal line spans the full lattice width, not just the window, and is added
            // as a consecutive start/end pair.
            ls.Add(plot.Proj(new SkiaSharp.SKPoint(st_pt.X, y)));
            ls.Add(plot.Proj(new SkiaSharp.SKPoint(ed_pt.X, y)));
        }

        for (int i = min_i; i <= max_i; i++) {
            float x = st_pt.X + (i * dx);
            ls.Add(plot.Proj(new SkiaSharp.SKPoint(x, st_pt.Y)));
            ls.Add(plot.Proj(new SkiaSharp.SKPoint(x, ed_pt.Y)));
        }

        return ls.ToArray();
    }

    /// <summary>
    /// Uses the same visible range and early exit as GetDrawPoints, but returns every visible node
    /// projected to the window, row by row. That is (max_j - min_j + 1) * (max_i - min_i + 1)
    /// points.
    /// </summary>
    public override SkiaSharp.SKPoint[] GetHitPoints(PlotContext plot) {
        SkiaSharp.SKPoint top_left;
        {
            var bounds = plot.WindowBounds;
            var pixel_pt = new SkiaSharp.SKPoint(bounds.Left, bounds.Top);
            top_left = plot.InvProj(pixel_pt);
        }

        SkiaSharp.SKPoint bottom_right;
        {
            var bounds = plot.WindowBounds;
            var pixel_pt = new SkiaSharp.SKPoint(bounds.Right, bounds.Bottom);
            bottom_right = plot.InvProj(pixel_pt);
        }

        var ls = new List<SkiaSharp.SKPoint>();

        const int d = 0;

        int slide_vert_res = vertResolution * ((gridExtent * 2) + 1);
        int slide_horiz_res = horizResolution * ((gridExtent * 2) + 1);

        System.Drawing.PointF st_pt = new System.Drawing.PointF((0.5f / horizResolution) - gridExtent, (0.5f / vertResolution) - gridExtent);
        System.Drawing.PointF ed_pt = new System.Drawing.PointF(1f - (0.5f / horizResolution) + gridExtent, 1f - (0.5f / vertResolution) + gridExtent);

        float dx = (ed_pt.X - st_pt.X) / (slide_horiz_res - 1);
        float dy = (ed_pt.Y - st_pt.Y) / (slide_vert_res - 1);

        int min_j = Math.Max(0, (int)Math.Floor((top_left.Y - st_pt.Y) / dy) + d);
        int max_j = Math.Min(slide_vert_res - 1, (int)Math.Ceiling((bottom_right.Y - st_pt.Y) / dy) - d);
        int min_i = Math.Max(0, (int)Math.Floor((top_left.X - st_pt.X) / dx) + d);
        int max_i = Math.Min(slide_horiz_res - 1, (int)Math.Ceiling((bottom_right.X - st_pt.X) / dx) - d);

        if (((plot.WindowBounds.Width / 4) >= (max_i - min_i)) && ((plot.WindowBounds.Height / 4) >= (max_j - min_j))) {
            return ls.ToArray();
        }

        for (int j = min_j; j <= max_j; j++) {
            float y = st_pt.Y + (j * dy);
            for (int i = min_i; i <= max_i; i++) {
                float x = st_pt.X + (i * dx);

                var pt = plot.Proj(new SkiaSharp.SKPoint(x, y));
                ls.Add(pt);
            }
        }

        return ls.ToArray();
    }


    /// <summary>
    /// The element names written here are the names Load matches; the flag is written as "True" or
    /// "False".
    /// </summary>
    public override void Save(FenbeRa.Xml.XmlSaveFile file, System.Xml.XmlElement element) {
        base.Save(file, element);
        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element, "HorizResolution", horizResolution.ToString());
        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element, "VertResolution", vertResolution.ToString());
        FenbeRa.Xml.XmlUtils.AppendElement(file.XmlDoc, element, "LockScalling", lockScaling.ToString());
    }

    /// <summary>
    /// Writes the fields directly, bypassing the setters, so no notifications fire and
    /// GridNodeArray is not rebuilt here. Unknown child elements are skipped.
    /// </summary>
    public override bool Load(FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode node) {
        if (!base.Load(file, node)) {
            return false;
        }

        foreach (System.Xml.XmlNode child_node in node.ChildNodes) {
            if (child_node.Name == "HorizResolution") {
                // Passes 1 and int.MaxValue as the accepted range, which keeps a loaded resolution
                // away from zero, since every grid formula divides by it.
                FenbeRa.Xml.XmlUtils.TryToLoadInt(child_node, "HorizResolution", 1, int.MaxValue, ref horizResolution);
            }
            else if (child_node.Name == "VertResolution") {
                FenbeRa.Xml.XmlUtils.TryToLoadInt(child_node, "VertResolution", 1, int.MaxValue, ref vertResolution);
            }
            else if (child_node.Name == "LockScalling") {
                FenbeRa.Xml.XmlUtils.TryToLoadBool(child_node, "LockScalling", ref lockScaling);
            }
        }

        return true;
    }

}
