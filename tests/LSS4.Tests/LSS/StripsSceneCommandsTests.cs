using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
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

    // Job 4: selecting a scene (what a click in the banks dock, a key or a MIDI note executes)
    // runs its enabled start commands; selecting none ends it and runs its end commands.
    [Fact]
    public void SelectingAndLeavingASceneRunsItsStartAndEndCommands()
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        TestHost.StartRenderLoop(host);
        try
        {
            var context = new MainViewModel(host);
            context.Workspace.InitializeElements();
            var bank = new SceneBank();
            var scene = new LedStripScene();
            scene.StartCommands.Add(new CommandSlot(new AddLibGroupAction("Started")));
            scene.StartCommands.Add(new CommandSlot(false, new AddLibGroupAction("Disabled")));
            scene.StopCommands.Add(new CommandSlot(new AddLibGroupAction("Ended")));
            bank.AddScene(scene);
            context.WEBanks.AddBank(bank);
            int bankIndex = context.WEBanks.Banks.IndexOf(bank);

            new SelectSceneAction3(0, bankIndex, true).Execute(context);
            Assert.Same(scene, context.SelectedScene);
            Assert.Equal(new[] { "Started" }, context.Library.Groups.Select(g => g.Name));

            new SelectSceneAction3(-1, bankIndex, true).Execute(context);
            Assert.Null(context.SelectedScene);
            Assert.Equal(new[] { "Started", "Ended" }, context.Library.Groups.Select(g => g.Name));
        }
        finally
        {
            host.RenderingMachine.Stop();
        }
    }
}
