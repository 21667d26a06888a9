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

    // Job 2: the strip-scene window's Add Animation puts an animation on the chosen strip of the
    // scene, keyed by that strip's id, and undo takes it off again.
    [Fact]
    public void AddedAnimationGoesToTheChosenStripAndUndoRemovesIt()
    {
        ApplicationHost host = ApplicationHost.GetInstance();
        if (host.Context == null)
            host.StartSubsystems();
        var context = host.Context;
        var strip = new LedStrip { Id = -1, Name = "Ring" };
        context.WEStrips.AddStrip(strip);
        int stripIndex = context.WEStrips.LEDStrips.IndexOf(strip);
        var bank = new SceneBank();
        var scene = new LedStripScene();
        bank.AddScene(scene);
        context.WEBanks.AddBank(bank);
        var add = new ChangeStripSceneAnimAction(new StripAddress(context.WEBanks.FindSceneLocation(scene), stripIndex), DigitalAnim.GenerateEmptyAnim(), "");

        add.RememberOrigValue(context);
        add.Execute(context);
        Assert.Equal(strip.Id, Assert.Single(scene.Animations).StripId);

        add.InvExecute(context);
        Assert.Empty(scene.Animations);
        context.WEStrips.RemoveStrip(strip);
    }
}
