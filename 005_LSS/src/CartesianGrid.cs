/*
 * Models a rectangular grid of evenly spaced points between the element's start and end points,
 * with editable resolutions that raise change notifications. Each resolution or lock setter raises
 * its own notification plus the mirrored read-only one, then calls Refresh, which rebuilds
 * GridPoints row by row. The two projection methods redo the same interpolation on demand,
 * producing line endpoints and point handles for a viewport. Cloning goes through CopyFrom, and
 * persistence appends three child elements after the base element's data and reads them back by
 * element name.
 */
using System;
using System.Drawing;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

/// <summary>
/// Cartesian grid
/// </summary>
public sealed class CartesianGrid : PlotElement
{
    /// <summary>
    /// Defaults are scaling locked and a 20 by 20 grid. LockScalling is stored, compared, copied
    /// and saved here, but Refresh and the projection methods read only the two resolutions.
    /// </summary>
    bool lockScalling = true;
    int horizRes = DefaultResolution(), vertRes = DefaultResolution();

    public CartesianGrid() : base() {}

    /// <summary>
    /// Shape type
    /// </summary>
    public override string TypeName => "CartesianGrid";

    /// <summary>
    /// Default resolution
    /// </summary>
    public static int DefaultResolution() => 20;

    /// <summary>
    /// Title for list box
    /// </summary>
    public override string Title
    {
        get
        {
            // The horizontal count comes first, so the defaults give "Cartesian 20x20"; both
            // resolution setters raise Title because it embeds these counts.
            return "Cartesian " + horizRes.ToString() + "x" + vertRes.ToString();
        }
    }

    /// <summary>
    /// Icon path for list box
    /// </summary>
    public override string IconPath
    {
        get
        {
            return "Assets/Shapes/cartesianGrid.png";
        }
    }

    /// <summary>
    /// Is shape cartesian
    /// </summary>
    public override bool IsCartesian => true;

    /// <summary>
    /// Horizontal resolution
    /// </summary>
    public int HorizResolution
    {
        get => horizRes;
        set
        {
            // An equal value returns early, so no notification fires and Refresh is not called.
            if (horizRes == value)
                return;

            horizRes = value;
            // The read-only mirror reads the same field, so it is notified along with the editable
            // property.
            this.RaisePropertyChanged(nameof(HorizResolution));
            this.RaisePropertyChanged(nameof(HorizResolutionReadonly));
            this.RaisePropertyChanged("Title");

            Refresh();
        }
    }

    /// <summary>
    /// Horizontal resolution (read only)
    /// </summary>
    public int HorizResolutionReadonly 
    {
        get => horizRes;
    }

    /// <summary>
    /// Vertical resolution
    /// </summary>
    public int VertResolution
    {
        get => vertRes;
        set
        {
            if (vertRes == value)
                return;

            vertRes = value;
            this.RaisePropertyChanged(nameof(VertResolution));
            this.RaisePropertyChanged(nameof(VertResolutionReadonly));
            this.RaisePropertyChanged("Title");

            Refresh();
        }
    }

    /// <summary>
    /// Vertical resolution (read only)
    /// </summary>
    public int VertResolutionReadonly
    {
        get => vertRes;
    }

    /// <summary>
    /// Locks scalling (means horiz and vert resolution are the same)
    /// </summary>
    public bool LockScalling
    {
        get => lockScalling;
        set
        {
            if (lockScalling == value)
                return;

            lockScalling = value;
            this.RaisePropertyChanged(nameof(LockScalling));
            this.RaisePropertyChanged(nameof(LockScallingReadonly));

            Refresh();
        }
    }

    /// <summary>
    /// Locks scalling (means horiz and vert resolution are the same, read only)
    /// </summary>
    public bool LockScallingReadonly
    {
        get => lockScalling;
    }

    /// <summary>
    /// Checks if two shapes are the same
    /// </summary>
    public override bool IsSame(PlotElement shape)
    {
        // Null or any other element type fails the pattern match and counts as different.
        if (!(shape is CartesianGrid grid))
            return false;

        // Title and grid points are not compared because they are derived from the fields that
        // are.
        if (this.Active == grid.Active &&
            this.horizRes == grid.horizRes &&
            this.vertRes == grid.vertRes &&
            this.StartLocation == grid.StartLocation &&
            this.EndLocation == grid.EndLocation &&
            this.LockScalling == grid.LockScalling)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates clone of shape
    /// </summary>
    public override PlotElement Clone()
    {
        var grid = new CartesianGrid();
        grid.CopyFrom(this);

        return grid;
    }

    /// <summary>
    /// Copy shape
    /// </summary>
    public override void CopyFrom(PlotElement shape)
    {
        // A non-grid argument throws InvalidCastException here, before anything is copied.
        var grid = (CartesianGrid)shape;

        base.CopyFrom(grid);

        HorizResolution = grid.horizRes;
        VertResolution = grid.vertRes;
        LockScalling = grid.lockScalling;

        // The setters above refresh only when a value changed; this final call rebuilds the points
        // even when every setter returned early, so the grid matches the copied base state.
        Refresh();
    }

    /// <summary>
    /// Recalcs a points for drawing
    /// </summary>
    public override void Refresh() 
    {
        // Points are stored row-major, with rows following vertRes and columns following horizRes,
        // so a point's index is row * horizRes + column.
        var noOfPts = vertRes * horizRes;
        GridPoints = new PointF[noOfPts];
        float vertStart;
        int i, j;
        var cnt = 0;

        for (i = 0; i < vertRes; i++)
        {
            // Linear interpolation puts the first row at StartPt and the last at EndPt; for
            // example, StartPt.Y 0, EndPt.Y 10 and vertRes 3 give rows at 0, 5 and 10.
            vertStart = StartPt.Y + ((EndPt.Y - StartPt.Y) * ((float)i / (vertRes - 1)));

            for (j = 0; j < horizRes; j++)
            {
                var pointX = StartPt.X + ((EndPt.X - StartPt.X) * ((float)j / (horizRes - 1)));
                GridPoints[cnt++] = new PointF(pointX, vertStart);
            }
        }
    }

    /// <summary>
    /// Returns projected grid lines
    /// </summary>
    public override SKPoint[] GetLineCoordinatesVmix(IViewportProjector projector)
    {
        // Each line takes two endpoints, one line per row and one per column, so a 3x2 grid yields
        // 10 points describing 5 segments, with the row lines first.
        var lines = new SKPoint[vertRes * 2 + horizRes * 2];
        int index = 0;

        for (int i = 0; i < vertRes; i++)
        {
            var vertAxis = StartPt.Y + ((EndPt.Y - StartPt.Y) * ((float)i / (vertRes - 1)));
            // Each row line spans the full width from StartPt.X to EndPt.X at that row's Y; the
            // column lines below span the full height in the same way.
            lines[index++] = projector.Proj(new SKPoint(StartPt.X, vertAxis));
            lines[index++] = projector.Proj(new SKPoint(EndPt.X, vertAxis));
        }

        for (int j = 0; j < horizRes; j++)
        {
            var axisX = StartPt.X + ((EndPt.X - StartPt.X) * ((float)j / (horizRes - 1)));
            lines[index++] = projector.Proj(new SKPoint(axisX, StartPt.Y));
            lines[index++] = projector.Proj(new SKPoint(axisX, EndPt.Y));
        }
        
        return lines;
    }

    /// <summary>
    /// Returns projected grid points
    /// </summary>
    public override SKPoint[] GetEndHandles(IViewportProjector projector)
    {
        // The loop writes only the first vertRes*horizRes entries, in the same row-major order as
        // GridPoints; the final entry keeps the default SKPoint value.
        var coord = new SKPoint[vertRes * horizRes + 1];
        var cnt = 0;
        
        for (int i = 0; i < vertRes; i++)
        {
            var vertAxis = StartPt.Y + ((EndPt.Y - StartPt.Y) * ((float)i / (vertRes - 1)));

            for (int j = 0; j < horizRes; j++)
            {
                var axisX = StartPt.X + ((EndPt.X - StartPt.X) * ((float)j / (horizRes - 1)));
                coord[cnt++] = projector.Proj(new SKPoint(axisX, vertAxis));
            }
        }

        return coord;
    }

    /// <summary>
    /// Saves shape
    /// </summary>
    public override void Save(XmlSaveFile file, System.Xml.XmlElement element)
    {
        base.Save(file, element);
        // Values are written as text; the bool becomes "True" or "False" through ToString.
        XmlUtils.AppendElement(file.XmlDoc, element, "HorizResolution", horizRes.ToString());
        XmlUtils.AppendElement(file.XmlDoc, element, "VertResolution", vertRes.ToString());
        XmlUtils.AppendElement(file.XmlDoc, element, "LockScalling", lockScalling.ToString());
    }

    /// <summary>
    /// Loads shape
    /// </summary>
    public override bool Load(XmlLoadFile file, System.Xml.XmlNode element)
    {
        // A failed base load stops here and leaves this element's fields unchanged.
        if (!base.Load(file, element))
            return false;

        // Missing children leave the current values in place, and children with other names are
        // skipped.
        foreach (System.Xml.XmlNode child in element.ChildNodes)
        {
            if (child.Name == "HorizResolution")
            {
                // Writes the field directly within 0 to Int32.MaxValue, so no notification fires
                // and Load itself never calls Refresh.
                XmlUtils.TryToLoadInt(child, "HorizResolution", 0, Int32.MaxValue, ref horizRes);
                continue;
            }

            if (child.Name == "VertResolution")
            {
                XmlUtils.TryToLoadInt(child, "VertResolution", 0, Int32.MaxValue, ref vertRes);
                continue;
            }

            if (child.Name == "LockScalling")
            {
                XmlUtils.TryToLoadBool(child, "LockScalling", ref lockScalling);
                continue;
            }
        }

        return true;
    }
}
