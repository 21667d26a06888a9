using System.Threading.Tasks;
using LSS.Data.Scenes.StripScene;
using LSS.GUI.StripScenes;
using Xunit;

namespace LSS4.Tests.LSS;

public class StripsSceneFileTests
{
    // The strip-scene window's .ptscene export writes the chosen strips' animations as a strip
    // scene of their own; its import reads them back keyed by the same strips. A file that holds
    // no .ptscene loads nothing.
    [Fact]
    public async Task PtsceneFileReadsBackTheAnimationsOfItsStrips()
    {
        var exported = new StripScene(new AntiWatchIgnoreObj());
        exported.AddAnimation(new DigitalAnim { StripId = 4 });
        string text = exported.GetSerializeModel(new AntiWatchIgnoreObj()).Serialize();

        var factory = new StripSceneFactory();
        Assert.True(await factory.LoadAsync(text, new CommandChannelsCollection(0, null), new MissingAppearancesDescription(), true));
        StripAnimation loaded = Assert.Single(factory.GetLoadedScene().Animations);
        Assert.IsType<DigitalAnim>(loaded);
        Assert.Equal(4, loaded.Id);

        Assert.False(await new StripSceneFactory().LoadAsync("<Workspace/>", new CommandChannelsCollection(0, null), new MissingAppearancesDescription(), true));
    }
}
