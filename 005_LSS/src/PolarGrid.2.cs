/*
 * Describes an elliptical polar grid inside the rectangle between the element's start and end
 * corners, with a set number of rings and a set number of evenly spaced spokes. Changing either
 * resolution rebuilds GridPoints through Refresh, which stores the centre plus one point per ring
 * and spoke. GetGridLines and GetEndHandles recompute the same ring radii and spoke angles on each
 * call and pass each point through the given projector. GetGridLines returns pairs of line
 * endpoints, and GetEndHandles returns one point per ring and spoke. Save and Load add the two
 * resolutions as child elements after the base element's own data.
 */
using System;
using System.Drawing;
using System.Xml;
using Avalonia;
using Avalonia.Controls;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

public sealed class PolarGrid : PlotElement
{
    /// <summary>
    /// Both fields start from the static defaults (10 and 32). Refresh, GetGridLines and
    /// GetEndHandles all read them, and Load writes them directly rather than through the setters.
    /// </summary>
    private int _radialResolution = DefaultRadialResolution();
    private int _angularResolution = DefaultAngularResolution();

    public override string TypeName => "PolarGrid";

    /// <summary>
    /// Built from the current resolutions, so the defaults give "Polar 10x32". The setters raise
    /// Title's change notification because the text depends on both fields.
    /// </summary>
    public override string Title => "Polar " + _radialResolution +
                                    "x" + _angularResolution;

    public override string IconPath =>
        "Assets/Shapes/polarGrid.png";

    public static int DefaultRadialResolution()
    {
        return 10;
    }

    public static int DefaultAngularResolution()
    {
        return 32;
    }

    public int RadialResolution
    {
        get => _radialResolution;

        set
        {
            // RaiseAndSetIfChanged notifies only when the value differs, but the Title
            // notification and the Refresh rebuild run on every assignment, even an unchanged one.
            this.RaiseAndSetIfChanged(ref _radialResolution, value);
            this.RaisePropertyChanged("Title");
            Refresh();
        }
    }

    public int AngularResolution
    {
        get => _angularResolution;

        set
        {
            // Follows the same order as RadialResolution: store and notify, then update Title,
            // then rebuild the points with the new spoke count.
            this.RaiseAndSetIfChanged(ref _angularResolution, value);
            this.RaisePropertyChanged("Title");
            Refresh();
        }
    }

    public int RadialResolutionReadonly => _radialResolution;

    public int AngularResolutionReadonly => _angularResolution;


    public override bool IsPolar => true;
    
    /// <summary>
    /// Returns false for any other element type. Two polar grids match only if Active, both
    /// resolutions and both corner locations are equal.
    /// </summary>
    public override bool IsSameAs(PlotElement other)
    {
        if (!(other is PolarGrid grid))
            return false;

        return Active == grid.Active &&
               _radialResolution == grid._radialResolution &&
               _angularResolution == grid._angularResolution &&
               StartLocation == grid.StartLocation &&
               EndLocation == grid.EndLocation;
    }

    public override PlotElement Clone()
    {
        PolarGrid clone = new();
        clone.CopyFrom(this);
        return clone;
    }

    public override void CopyFrom(PlotElement other)
    {
        // This is a direct cast, so passing an element that is not a PolarGrid throws
        // InvalidCastException. The resolutions go through the properties so that Title
        // notifications fire.
        PolarGrid grid = (PolarGrid)other;

        base.CopyFrom(grid);

        this.RadialResolution = grid._radialResolution;
        this.AngularResolution = grid._angularResolution;

        Refresh();
    }

    /// <summary>
    /// Fills GridPoints with the centre followed by each ring's spokes in order. For 10 rings and
    /// 32 spokes that is 9 × 32 + 1 = 289 points, because ring 0 is the single centre point.
    /// </summary>
    public override void Refresh()
    {
        int ring;
        int index;
        int spoke;
        float angle;
        float centerX,
            centerY;

        centerX = (EndLocation.X + StartLocation.X) / 2;
        centerY = (EndLocation.Y + StartLocation.Y) / 2;

        GridPoints =
            new PointF[(_radialResolution - 1) * _angularResolution + 1];

        index = 0;

        // The first slot takes the midpoint of StartPt and EndPt, while the ring points below are
        // offset from the midpoint of StartLocation and EndLocation.
        GridPoints[index++] =
            new PointF((StartPt.X + EndPt.X) / 2,
                (StartPt.Y + EndPt.Y) / 2);

        for (ring = 1; ring <= _radialResolution - 1; ++ring)
        {
            // The radius grows as ring / (rings − 1), so the last ring reaches the full
            // half-width. With 10 rings, ring 1 sits at 1/9 of it.
            float radiusX = MathF.Abs((EndPt.X - StartPt.X) / 2 *
                        ((float)ring / (_radialResolution - 1)));

            float radiusY = MathF.Abs((EndPt.Y - StartPt.Y) / 2 *
                        ((float)ring / (_radialResolution - 1)));

            for (spoke = 0; spoke < _angularResolution; ++spoke)
            {
                // Spokes are evenly spaced: 32 spokes give a step of 2π/32 ≈ 0.196 rad. Separate X
                // and Y radii make each ring an ellipse.
                angle = (float)(2 * MathF.PI) * spoke / _angularResolution;

                float x = MathF.Cos(angle) * radiusX + centerX;
                float y = MathF.Sin(angle) * radiusY + centerY;

                GridPoints[index++] =
                    new PointF(x, y);
            }
        }
    }

    /// <summary>
    /// Returns a flat list in which each consecutive pair of points is one line segment. Spokes
    /// come first, then one degenerate pair, then every ring's segments. A first pass counts the
    /// points so the array can be allocated once.
    /// </summary>
    public override SKPoint[] GetGridLines(IViewportProjector projector)
    {
        int ring;
        PointF endPoint;
        SKPoint[] lines;
        int spoke;
        float radiusX, radiusY;
        int segmentCount, segment, index;
        float centerX, centerY, startAngle, endAngle;

        // pixelSpan is the X distance between the inverse projections of (0,0) and (10,0). Ring
        // segments are about that long, so the segment count follows the projector's scale.
        SKPoint
            origin = projector.InvProj(new(0, 0)),
            offset = projector.InvProj(new(10, 0));

        float pixelSpan = MathF.Abs(origin.X - offset.X);

        centerX = (EndLocation.X + StartLocation.X) / 2;
        centerY = (EndLocation.Y + StartLocation.Y) / 2;

        // Two points for each spoke, plus two for the centre-to-centre pair written after the
        // spokes.
        int
            pointCount = (_angularResolution + 1) * 2;

        for (ring = 1; ring <= _radialResolution - 1; ++ring)
        {
            endPoint = EndPt;

            float ringRadiusX =
                MathF.Abs((endPoint.X - StartPt.X) / 2 *
                ((float)ring / (_radialResolution - 1)));

            endPoint = EndPt;

            float ringRadiusY =
                MathF.Abs((endPoint.Y - StartPt.Y) / 2 *
                ((float)ring / (_radialResolution - 1)));

            // Approximates the ellipse perimeter from the mean radius. With radii of 50 and 50 and
            // a pixelSpan of 1, this gives about 314.16, and so 314 segments and 628 points.
            float circumference = (float)(2 * MathF.PI) *
                        (ringRadiusX + ringRadiusY) / 2;

            // Every ring keeps at least 4 segments, however small it appears.
            int ringSegments =
                (int)MathF.Max(4, circumference / pixelSpan);

            pointCount += ringSegments * 2;
        }

        // The drawing loop below must produce the same segment counts as the counting pass,
        // otherwise the index runs past the array or leaves it short.
        lines = new SKPoint[pointCount];

        index = 0;

        for (spoke = 0; spoke < _angularResolution; ++spoke)
        {
            endPoint = EndPt;

            float outerRadiusX = MathF.Abs((endPoint.X - StartPt.X) / 2);

            endPoint = EndPt;

            float outerRadiusY = MathF.Abs((endPoint.Y - StartPt.Y) / 2);

            endAngle = ((float)(2 * MathF.PI)) * spoke / _angularResolution;

            float spokeX = MathF.Cos(endAngle) * outerRadiusX + centerX;
            float spokeY = MathF.Sin(endAngle) * outerRadiusY + centerY;

            lines[index++] = projector.Proj(new(centerX, centerY));
            lines[index++] = projector.Proj(new(spokeX, spokeY));
        }

        // This pair fills the extra slot counted in pointCount and draws a zero-length line at the
        // centre.
        lines[index++] = projector.Proj(new(centerX, centerY));
        lines[index++] = projector.Proj(new(centerX, centerY));

        for (ring = 1; ring <= _radialResolution - 1; ++ring)
        {
            endPoint = EndPt;

            radiusX =
                MathF.Abs((endPoint.X - StartPt.X) / 2 *
                ((float)ring / (_radialResolution - 1)));

            endPoint = EndPt;

            radiusY =
                MathF.Abs((endPoint.Y - StartPt.Y) / 2 *
                ((float)ring / (_radialResolution - 1)));

            float circumference = (float)(2 * MathF.PI) *
                        (radiusX + radiusY) / 2;

            segmentCount =
                (int)MathF.Max(4, circumference / pixelSpan);

            for (segment = 0; segment < segmentCount; ++segment)
            {
                // Segment k runs from angle 2πk/n to 2π(k+1)/n, so the last segment ends at 2π and
                // closes the ring.
                startAngle = ((float)(2 * MathF.PI)) * segment / segmentCount;

                float startX = MathF.Cos(startAngle) * radiusX + centerX;
                float startY = MathF.Sin(startAngle) * radiusY + centerY;

                endAngle = ((float)(2 * MathF.PI)) *
                      (segment + 1) / segmentCount;

                float endX = MathF.Cos(endAngle) * radiusX + centerX;
                float endY = MathF.Sin(endAngle) * radiusY + centerY;

                lines[index++] = projector.Proj(new(startX, startY));
                lines[index++] = projector.Proj(new(endX, endY));
            }
        }

        return lines;
    }

    /// <summary>
    /// Returns one projected handle for each ring and spoke, counting ring 0, in ring-major order.
    /// </summary>
    public override SKPoint[] GetEndHandles(IViewportProjector projector)
    {
        SKPoint[] handles;
        PointF endPoint;
        float centerX, centerY, angle;

        int ring, spoke;

        centerX = (EndLocation.X + StartLocation.X) / 2;
        centerY = (EndLocation.Y + StartLocation.Y) / 2;

        // The size works out to rings × spokes, for example 10 × 32 = 320.
        handles = new SKPoint[(
            _radialResolution - 1 + 1) * _angularResolution];

        int index = 0;

        // Ring 0 has a radius of zero, so the first row of handles, one per spoke, all land on the
        // centre.
        for (ring = 0; ring <= _radialResolution - 1; ++ring)
        {
            endPoint = EndPt;

            float ringRadiusX =
                MathF.Abs((endPoint.X - StartPt.X) / 2 *
                ((float)ring / (_radialResolution - 1)));

            endPoint = EndPt;

            float ringRadiusY =
                MathF.Abs((endPoint.Y - StartPt.Y) / 2 *
                ((float)ring / (_radialResolution - 1)));

            for (spoke = 0; spoke < _angularResolution; ++spoke)
            {
                angle = ((float)(2 * MathF.PI)) * spoke / _angularResolution;

                float x = MathF.Cos(angle) * ringRadiusX + centerX;
                float y = MathF.Sin(angle) * ringRadiusY + centerY;

                handles[index++] = projector.Proj(new(x, y));
            }
        }

        return handles;
    }

    /// <summary>
    /// The base element's data is written first, then the two resolutions as text child elements.
    /// </summary>
    public override void Save(FenbeRa.Xml.XmlSaveFile saveFile,
        System.Xml.XmlElement element)
    {
        base.Save(saveFile, element);

        FenbeRa.Xml.XmlUtils.AppendElement(
            saveFile.XmlDoc, element, "RadialResolution",
            _radialResolution.ToString());

        FenbeRa.Xml.XmlUtils.AppendElement(
            saveFile.XmlDoc, element, "AngularResolution",
            _angularResolution.ToString());
    }

    public override bool Load(
        FenbeRa.Xml.XmlLoadFile loadFile,
        XmlNode node)
    {
        // If the base load fails, returns false without reading the resolutions.
        if (!(base.Load(loadFile, node)))
            return false;

        XmlNode childNode;

        foreach (XmlNode child in node.ChildNodes)
        {
            childNode = child;

            if (childNode.Name == "RadialResolution")
            {
                // Writes straight into the field through ref, so no Refresh or change notification
                // runs here. A resolution with no matching child keeps its earlier value.
                XmlUtils.TryToLoadInt(
                    childNode, "RadialResolution", 0,
                    int.MaxValue,
                    ref _radialResolution);

                continue;
            }

            if (childNode.Name == "AngularResolution")
            {
                XmlUtils.TryToLoadInt(
                    childNode, "AngularResolution", 0,
                    int.MaxValue,
                    ref _angularResolution);
            }
        }

        return true;
    }
}
