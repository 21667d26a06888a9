/*
 * Draws and snaps to a fixed lattice of cell centres in plot space. Horizontal and vertical cell
 * counts split the unit square into cells whose centres lie at (i + 0.5) / N, and the lattice
 * extends m_margin unit squares beyond it on every side. Changing any setting raises change
 * notifications and calls Refresh, which rebuilds GridPoints. REnd and GetEndHandles derive the
 * same lattice again from the current viewport. Save and Load keep the three settings as XML child
 * elements.
 */
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using System.Xml;
using FenbeRa.Xml;

public sealed class FixedGrid : PlotElement
{
    /// <summary>
    /// Number of extra unit-square widths the lattice reaches past the unit square on each side, so
    /// each axis spans 2 * m_margin + 1 unit squares.
    /// </summary>
    int m_margin = 1;
    int m_horizResolution = DefaultCellCount();
    bool m_lockScalling = true;

    public FixedGrid()
    {
    }

    public override string TypeName
    {
        get
        {
            return "DefaultGrid";
        }
    }

    /// <summary>
    /// Cell count per axis that a new grid starts with.
    /// </summary>
    static public int DefaultCellCount()
    {
        return 40;
    }

    public override string Title
    {
        get
        {
            return "Default grid";
        }
    }
    public override string IconPath
    {
        get
        {
            return "Assets/Shapes/cartesianGrid.png";
        }
    }

    public int HorizResolution
    {
        get
        {
            return m_horizResolution;
        }
        set
        {
            // Equal values return early, so no notifications are raised and Refresh is not called.
            if (m_horizResolution == value)
                return;

            m_horizResolution = value;
            
            this.RaisePropertyChanged(nameof(HorizResolution));
            this.RaisePropertyChanged(nameof(HorizResolutionReadonly));

            this.RaisePropertyChanged(nameof(Title));

            Refresh();
        }
    }
    public int HorizResolutionReadonly
    {
        get
        {
            return m_horizResolution;
        }
    }

    int m_vertResolution = DefaultCellCount();
    public int VertResolution
    {
        get
        {
            return m_vertResolution;
        }
        set
        {
            if (m_vertResolution == value)
                return;

            m_vertResolution = value;

            this.RaisePropertyChanged(nameof(VertResolution));
            this.RaisePropertyChanged(nameof(VertResolutionReadonly));

            this.RaisePropertyChanged(nameof(Title));

            Refresh();
        }
    }
    
    public int VertResolutionReadonly
    {
        get
        {
            return m_vertResolution;
        }
    }

    public override bool CanRemove
    {
        get
        {
            return false;
        }
    }

    public bool LockScalling
    {
        get
        {
            return m_lockScalling;
        }
        set
        {
            if (m_lockScalling == value)
                return;

            m_lockScalling = value;

            this.RaisePropertyChanged(nameof(LockScalling));
            this.RaisePropertyChanged(nameof(LockScallingReadonly));

            Refresh();
        }
    }
    public bool LockScallingReadonly
    {
        get
        {
            return m_lockScalling;
        }
    }

    /// <summary>
    /// First cell centre of the unit square, (0.0125, 0.0125) at 40 cells. The lattice is fixed by
    /// the resolutions, so the setter discards its value.
    /// </summary>
    public override PointF StartPt 
    {
        get
        {
            return new PointF(0.5f / m_horizResolution, 0.5f / m_vertResolution);
        }
        set { }
    }

    /// <summary>
    /// Last cell centre of the unit square, (0.9875, 0.9875) at 40 cells; the setter discards its
    /// value.
    /// </summary>
    public override PointF EndPt
    {
        get
        {
            return new PointF(1.0f - 0.5f / m_horizResolution, 1.0f - 0.5f / m_vertResolution);
        }
        set { }
    }

    public override bool Equals(PlotElement shape)
    {
        FixedGrid se = shape as FixedGrid;

        // Grids match only when Active, both resolutions and LockScalling all agree.
        if (Active != se.Active)
            return false;

        if (m_horizResolution != se.m_horizResolution || m_vertResolution != se.m_vertResolution || LockScalling != se.LockScalling)
            return false;

        return true;
    }

    public override PlotElement Clone()
    {
        FixedGrid result = new();
        result.CopyFrom(this);
        return result;
    }

    /// <summary>
    /// Values are assigned through the property setters, so each changed value raises its
    /// notifications and triggers Refresh. The final Refresh rebuilds GridPoints even when nothing
    /// changed.
    /// </summary>
    public override void CopyFrom(PlotElement shape)
    {
        FixedGrid l = (FixedGrid)shape;
        IsActive = l.IsActive;
        HorizResolution = l.m_horizResolution;
        VertResolution = l.m_vertResolution;
        LockScalling = l.m_lockScalling;

        Refresh();
    }

    public override bool TrySnapToGrid(ref float x, ref float y, float minDist)
    {
        float dx = 1.0f / m_horizResolution;
        float dy = 1.0f / m_vertResolution;
        // Rounds to the nearest cell centre, with no limit on range. With 40 cells, dx = 0.025 and
        // x = 0.03 gives (0.03 - 0.0125) / 0.025 = 0.7, which rounds to 1, so x becomes 0.0375.
        // Returns true for any input.
        x = MathF.Round((x - dx / 2) / dx) * dx + dx / 2;
        y = MathF.Round((y - dy / 2) / dy) * dy + dy / 2;
        return true;
    }

    public override void Refresh()
    {
        int row, col, rows, cols;

        // With a margin of 1, each axis holds three times the cell count: 120 rows for 40 cells.
        rows = m_vertResolution * (m_margin + 1 + m_margin);
        cols = m_horizResolution * (m_margin + 1 + m_margin);

        // The span is chosen so that spacing stays exactly 1 / N. At 40 cells X runs from -0.9875
        // to 1.9875, and 2.975 / 119 = 0.025.
        PointF startPt = new PointF(0.5f / m_horizResolution - m_margin, 0.5f / m_vertResolution - m_margin);
        PointF endPt = new PointF(1.0f - 0.5f / m_horizResolution + m_margin, 1.0f - 0.5f / m_vertResolution + m_margin);

        // Points are stored row by row, each row running from left to right.
        GridPoints = new PointF[rows * cols];

        int index = 0;
        for (row = 0; row < rows; row++)
        {
            float y = startPt.Y + (endPt.Y - startPt.Y) * (row / (rows - 1.0f));
            for (col = 0; col < cols; col++)
            {
                float x = startPt.X + (endPt.X - startPt.X) * (col / (cols - 1.0f));
                GridPoints[index++] = new PointF(x, y);
            }
        }
    }

    /// <summary>
    /// Returns pairs of window-space points, each pair the two ends of one full-length lattice
    /// line. Horizontal lines come first, then vertical ones.
    /// </summary>
    public override SKPoint[] REnd(IViewportProjector projector)
    {
        SkiaSharp.SKRect window = projector.WindowBounds;
        // Viewport corners are mapped back into plot space, which limits the loops to visible rows
        // and columns.
        SKPoint wtl = projector.InvProj(new SKPoint(window.Left, window.Top));
        SKPoint wbr = projector.InvProj(new SKPoint(window.Right, window.Bottom));

        List<SKPoint> l = new List<SKPoint>();

        int rows = m_vertResolution * (m_margin * 2 + 1);
        int cols = m_horizResolution * (m_margin * 2 + 1);
        PointF startPt = new PointF(0.5f / m_horizResolution - m_margin, 0.5f / m_vertResolution - m_margin);
        PointF endPt = new PointF(1.0f - 0.5f / m_horizResolution + m_margin, 1.0f - 0.5f / m_vertResolution + m_margin);
        float dx = (endPt.X - startPt.X) / (cols-1);
        float dy = (endPt.Y - startPt.Y) / (rows-1);

        // Offset zero keeps the range at exactly the floor and ceiling of the visible edges,
        // clamped to the lattice.
        int safetyx = 0;

        int fromRow = Math.Max(0, (int)(Math.Floor((wtl.Y - startPt.Y) / dy)) + safetyx);
        int toRow = Math.Min(rows - 1, (int)(Math.Ceiling((wbr.Y - startPt.Y) / dy)) - safetyx);
        int fromCol = Math.Max(0, (int)(Math.Floor((wtl.X - startPt.X) / dx)) + safetyx);
        int toCol = Math.Min(cols - 1, (int)(Math.Ceiling((wbr.X - startPt.X) / dx)) - safetyx);

        // Stops when lines would be closer than about four pixels. An 800-pixel-wide window allows
        // at most 200 visible column steps; beyond that, an empty array is returned and nothing is
        // drawn.
        if (window.Width / 4 < (toCol - fromCol) || window.Height / 4 < (toRow - fromRow))
            return l.ToArray();

        for (int row = fromRow; row <= toRow; row++)
        {
            float y = startPt.Y + row * dy;
            l.Add(projector.Proj(new SKPoint(startPt.X, y)));
            l.Add(projector.Proj(new SKPoint(endPt.X, y)));
        }
        for (int col = fromCol; col <= toCol; col++)
        {
            float x = startPt.X + col * dx;
            l.Add(projector.Proj(new SKPoint(x, startPt.Y)));
            l.Add(projector.Proj(new SKPoint(x, endPt.Y)));
        }

        return l.ToArray();
    }

    /// <summary>
    /// Returns every visible lattice intersection, projected to window space, in row-major order.
    /// It uses the same visible range and density cut-off as REnd.
    /// </summary>
    public override SKPoint[] GetEndHandles(IViewportProjector projector)
    {
        SkiaSharp.SKRect window = projector.WindowBounds;
        SKPoint wtl = projector.InvProj(new SKPoint(window.Left, window.Top));
        SKPoint wbr = projector.InvProj(new SKPoint(window.Right, window.Bottom));

        List<SKPoint> l = new List<SKPoint>();

        int rows = m_vertResolution * (m_margin * 2 + 1);
        int cols = m_horizResolution * (m_margin * 2 + 1);
        PointF startPt = new PointF(0.5f / m_horizResolution - m_margin, 0.5f / m_vertResolution - m_margin);
        PointF endPt = new PointF(1.0f - 0.5f / m_horizResolution + m_margin, 1.0f - 0.5f / m_vertResolution + m_margin);
        float dx = (endPt.X - startPt.X) / (cols-1);
        float dy = (endPt.Y - startPt.Y) / (rows-1);

        int safetyx = 0;

        int fromRow = Math.Max(0, (int)(Math.Floor((wtl.Y - startPt.Y) / dy)) + safetyx);
        int toRow = Math.Min(rows - 1, (int)(Math.Ceiling((wbr.Y - startPt.Y) / dy)) - safetyx);
        int fromCol = Math.Max(0, (int)(Math.Floor((wtl.X - startPt.X) / dx)) + safetyx);
        int toCol = Math.Min(cols - 1, (int)(Math.Ceiling((wbr.X - startPt.X) / dx)) - safetyx);

        if (window.Width / 4 < (toCol - fromCol) || window.Height / 4 < (toRow - fromRow))
            return l.ToArray();

        for (int row = fromRow; row <= toRow; row++)
        {
            float y = startPt.Y + row * dy;
            for (int col = fromCol; col <= toCol; col++)
            {
                float x = startPt.X + col * dx;
                SKPoint pt = projector.Proj(new SKPoint(x, y));
                l.Add(pt);
            }
        }

        return l.ToArray();
    }

    public override void Save(XmlSaveFile sf, XmlElement xmlElement)
    {
        // The base element's data is written first, then the three settings as text children; the
        // bool is written through ToString.
        base.Save(sf, xmlElement);
        XmlUtils.AppendElement(sf.XmlDoc, xmlElement, "HorizResolution", m_horizResolution.ToString());
        XmlUtils.AppendElement(sf.XmlDoc, xmlElement, "VertResolution", m_vertResolution.ToString());
        XmlUtils.AppendElement(sf.XmlDoc, xmlElement, "LockScalling", m_lockScalling.ToString());
    }

    /// <summary>
    /// Returns false only when base loading fails. Unknown children are skipped, and a missing or
    /// unreadable child leaves its current value.
    /// </summary>
    public override bool Load(XmlLoadFile sf, XmlNode xmlNode)
    {
        if (!base.Load(sf, xmlNode))
            return false;

        foreach (XmlNode node in xmlNode.ChildNodes)
        {
            // Fields are written directly rather than through the setters, so no notifications are
            // raised and GridPoints is not rebuilt here.
            if (node.Name == ("HorizResolution"))
                XmlUtils.TryToLoadInt(node, "HorizResolution", 0, Int32.MaxValue, ref m_horizResolution);
            else if (node.Name == ("VertResolution"))
                XmlUtils.TryToLoadInt(node, "VertResolution", 0, Int32.MaxValue, ref m_vertResolution);
            else if (node.Name == ("LockScalling"))
                XmlUtils.TryToLoadBool(node, "LockScalling", ref m_lockScalling);
        }

        return true;
    }
}
