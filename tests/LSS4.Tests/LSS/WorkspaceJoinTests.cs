using Xunit;

namespace LSS4.Tests.LSS;

public class WorkspaceJoinTests
{
    // ExampleLocation, the place of an example in the files of the other name set, is ChannelSlot3:
    // its FirstIndex is the group and SecondIndex the object in it, as the Examples module fills
    // them, and the module's lookups under those files' names read them back the same way.
    [Fact]
    public void ExampleLocationNamesTheGroupFirstAndTheObjectInItSecond()
    {
        var catalog = new ExampleCatalog();
        var first = new ExampleGroup();
        var second = new ExampleGroup();
        var item = new ExampleWorkspaceItem();
        second.AddObject(new ExampleWorkspaceItem());
        second.AddObject(item);
        catalog.AddGroup(first);
        catalog.AddGroup(second);

        ChannelSlot3 location = catalog.IndexOfGroupObject(item);

        Assert.Equal(1, location.FirstIndex);
        Assert.Equal(1, location.SecondIndex);
        Assert.Same(item, catalog.LoadExampleGerManimation(location));
        Assert.Same(second, catalog.LoadGroup(new ChannelSlot3(1, -1)));
        Assert.True(catalog.IndexOfGroupObject(new ExampleWorkspaceItem()) == ChannelSlot3.Empty);
    }
}
