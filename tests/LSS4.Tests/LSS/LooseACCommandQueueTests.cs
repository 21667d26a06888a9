using System.IO;
using System.Linq;
using LSS.Commands.Controls;
using Xunit;

namespace LSS4.Tests.LSS;

// Replay job: the settings' unittest path names a <commands> file; CommandQueue turns each element
// into the edit action or task of that name, with its unittest_delay, and drops unknown ones; the
// start that an empty workspace's window makes then runs them on the host's workspace.
[Collection("ApplicationHost")]
public class LooseACCommandQueueTests
{
    [Fact]
    public void ACommandsFileIsQueuedWithItsDelaysAndRunOnTheWorkspace()
    {
        string path = Path.Combine(Path.GetTempPath(), $"lss-commands-{System.Guid.NewGuid():N}.xml");
        File.WriteAllText(path,
            "<?xml version=\"1.0\"?><commands><SelectBank unittest_delay=\"250\"><BankIndex>2</BankIndex></SelectBank>" +
            "<NoSuchCommand/></commands>");
        try
        {
            var queue = CommandQueue.GetInstance();
            int before = queue.Commands.Count;
            queue.LoadCommands(path);

            Assert.True(queue.IsEnabled);
            var added = queue.Commands.Skip(before).ToList();
            var command = Assert.Single(added);
            Assert.Equal(250, command.DelayMs);
            var select = Assert.IsType<SelectBank>(command.Action);
            Assert.Equal(2, select.BankIndex);

            using var run = new TaskRun();
            var context = run.Context;
            context.Workspace.ClearWorkspace();
            for (int i = 0; i < 3; i++)
                context.WEBanks.AddBank(new SceneBank());
            context.SelBankIndex = 0;
            queue.StartProcessing();
            for (int i = 0; i < 100 && context.SelBankIndex != 2; i++)
                System.Threading.Thread.Sleep(50);
            Assert.Equal(2, context.SelBankIndex);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
