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

    // Job 2: the strip-scene window finds a strip's animation (to edit it, or to ask before an
    // added one replaces it) by the id of the workspace strip at the address's index; a strip
    // with no animation has none.
    [Fact]
    public void AStripsAnimationIsFoundByTheIdOfTheStripAtTheIndex()
    {
        var context = new MainViewModel(ApplicationHost.GetInstance());
        context.Workspace.InitializeElements();
        context.WEStrips.AddStrip(new LedStrip { Id = -1, Name = "Left" });
        var right = new LedStrip { Id = -1, Name = "Right" };
        context.WEStrips.AddStrip(right);
        var bank = new SceneBank();
        var scene = new LedStripScene();
        var animation = new DigitalAnim { StripId = right.Id };
        scene.Animations.Add(animation);
        bank.AddScene(scene);
        context.WEBanks.AddBank(bank);
        var sceneAddress = context.WEBanks.FindSceneLocation(scene);

        Assert.Same(animation, context.Workspace.GetLayerAnimation(new StripAddress(sceneAddress, 1)));
        Assert.Null(context.Workspace.GetLayerAnimation(new StripAddress(sceneAddress, 0)));
    }
}
