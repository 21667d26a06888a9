using System.Collections.Generic;
using LSS.Commands.Controls;
using LSS.Data.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// Reactivo job: a Reactivo row (trigger, condition, parameter, command) is saved with the
// workspace's controls and read back as it was; a trigger of the read device hands on the command
// of its enabled row only.
public class ControlsReactivoTests
{
    [Fact]
    public void ARowIsSavedReadBackAndItsTriggerGivesItsCommand()
    {
        var reactivo = new ReactivoDevice();
        reactivo.AddCommand(new ReactivoTrigger(1, ReactivoCondition.Greater, 100, true, new SelectBank(3)));
        reactivo.AddCommand(new ReactivoTrigger(0, ReactivoCondition.Press, 0, false, new SelectBank(5)));

        var read = ControlsMidiTests.SavedAndReadBack(reactivo, "lss-reactivo-");

        Assert.Equal(2, read.ReactivoCommands.Count);
        var row = read.ReactivoCommands[0];
        Assert.Equal(1, row.TriggerIndex);
        Assert.Equal(ReactivoCondition.Greater, row.Condition);
        Assert.Equal(100, row.Parameter);
        Assert.True(row.IsEnabled);
        Assert.False(read.ReactivoCommands[1].IsEnabled);

        var commands = new List<RenderItem>();
        read.ReadPayload(ref commands, new ReactivoTrigger { TriggerIndex = 1 });
        Assert.Equal(3, Assert.IsType<SelectBank>(Assert.Single(commands).Effect).BankIndex);
        commands.Clear();
        read.ReadPayload(ref commands, new ReactivoTrigger { TriggerIndex = 0 });
        Assert.Empty(commands);
    }
}
