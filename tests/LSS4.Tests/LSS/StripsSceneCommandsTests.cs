using System.Collections.Generic;
using Xunit;

namespace LSS4.Tests.LSS;

public class StripsSceneCommandsTests
{
    // Job 4: the scene start commands window adds an entry to the scene's start commands as a
    // copy of the command it was given, and removes the chosen entries again.
    [Fact]
    public void StartCommandIsAddedAsACopyAndRemoved()
    {
        var context = new MainViewModel(ApplicationHost.GetInstance());
        context.Workspace.InitializeElements();
        var bank = new SceneBank();
        var scene = new LedStripScene();
        bank.AddScene(scene);
        context.WEBanks.AddBank(bank);
        var address = context.WEBanks.FindSceneLocation(scene);
        var command = new AddLibGroupAction("Fire");

        new AddSceneCommand(address, CommandListKind.StartCommands, command).Execute(context);
        CommandSlot added = Assert.Single(scene.StartCommands);
        Assert.NotSame(command, added.Command);
        Assert.Equal("AddLibGroup", added.Command.TypeName);
        Assert.Empty(scene.StopCommands);

        new RemoveSceneCommand2(address, CommandListKind.StartCommands, new List<int> { 0 }).Execute(context);
        Assert.Empty(scene.StartCommands);
    }
}
