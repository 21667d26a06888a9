using System.Collections.Generic;
using System.Linq;
using Avalonia.Input;
using LSS.Commands.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// Keyboard job: a key pressed in a window reaches the keyboard learner, and the enabled binding
// of the workspace's keyboard list for that key hands its command to the control loop.
[Collection("ArtNet port 6454")] // reads the host context that StartMcpTests replaces
public class ControlsKeyboardTests
{
    [Fact]
    public void APressedBoundKeyGivesItsCommand()
    {
        TestHost.Started();
        var keyboard = ApplicationHost.GetInstance().Context.Workspace.WEControls.Keyboard;
        var binding = new KeyBinding(Key.F7, true, true, new SelectBank(4));
        keyboard.AddKeyCommand(binding);
        try
        {
            var learner = new KeyCommandLearner();
            learner.RecordKeyPress(Key.F7);
            learner.RecordKeyPress(Key.F8);
            var commands = new List<IEditCommand>();
            learner.ApplyDelta(ref commands, 0);
            Assert.Equal(4, Assert.IsType<SelectBank>(Assert.Single(commands)).BankIndex);

            // Each press is handled once.
            commands.Clear();
            learner.ApplyDelta(ref commands, 0);
            Assert.Empty(commands);
        }
        finally
        {
            keyboard.RemoveKeyCommandAt(keyboard.KeyCommands.IndexOf(binding));
        }
    }
}
