using System.Drawing;
using FenbeRa.Bezier;
using FenbeRa.LEDNET3;
using Xunit;

namespace LSS4.Tests.LSS;

/// <summary>
/// The program's files name some FenbeRa values differently; those names must be the same values.
/// </summary>
public class PartNamesTests
{
    [Fact]
    public void EditorSegmentNamesAreTheBezierPointKinds()
    {
        Assert.True(new BezierPt(new PointF(1, 2), BezierPt.SegmentType.Line).IsLinear);
        Assert.True(new BezierPt(new PointF(1, 2), BezierPt.SegmentType.Curve).IsCurve);
        Assert.True(new BezierPt(new PointF(1, 2), BezierPt.SegmentType.Curvelinear).IsCurve);
    }

    [Fact]
    public void OutputWithNoStripTypeYetFindsNoCatalogueEntry()
    {
        Assert.Equal(StripType.AvTypes.Unknown, StripType.GetStrip(StripType.AvTypes.Unset).Type);
        Assert.Equal(0, StripType.GetStrip(StripType.AvTypes.Undefined).MaxLedsCount);
    }
}
