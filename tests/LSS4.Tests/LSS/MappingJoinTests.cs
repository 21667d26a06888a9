using LSS.GUI.Mapping;
using Xunit;

namespace LSS4.Tests.LSS;

public class MappingJoinTests
{
    // StripRef, the output-channels address of the other name set, is MappingKey: both compare kind,
    // payload and index and leave the Art-Net path out, so a key found again with another path
    // still selects the same output channels.
    [Fact]
    public void MappingKeyEqualityIgnoresTheArtNetPath()
    {
        var key = new MappingKey(MappingKey.KeyKind.OK, new GridCell(1, 2));
        var samePlaceOtherPath = key;
        samePlaceOtherPath.StripPath = new ArtNetDevStripPath(3, 4);

        Assert.True(key == samePlaceOtherPath);
        Assert.True(key != new MappingKey(MappingKey.KeyKind.OK, new GridCell(1, 3)));
        Assert.True(key != new MappingKey(MappingKey.KeyKind.OK, 2));
    }

    // BezierPointRef (a strip and its segment) and the output/strip address are GridCell: the
    // order is by the first index, then the second, with the unset -1 before every real index.
    [Fact]
    public void GridCellOrdersByFirstIndexThenSecondWithUnsetFirst()
    {
        Assert.True(new GridCell(0, 9) < new GridCell(1, 0));
        Assert.True(new GridCell(2, 0) < new GridCell(2, 1));
        Assert.True(GridCell.Invalid() < new GridCell(0, 0));
        Assert.True(new GridCell(2, 1) >= new GridCell(2, 1));
    }
}
