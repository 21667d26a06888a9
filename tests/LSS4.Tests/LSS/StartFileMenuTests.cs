using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;
using MainWindow = LSS.GUI.MainWindow.MainWindow;

namespace LSS4.Tests.LSS;

// Job 5 of the start: with the main window's DataContext the context, as App.CompleteApplicationStart
// sets it, the File menu's New reaches the window's command and replaces the workspace with a new one.
[Collection("ApplicationHost")]
public class StartFileMenuTests
{
    [AvaloniaFact]
    public void FileMenuNewReplacesTheWorkspace()
    {
        var host = ApplicationHost.GetInstance();
        var window = VideoHeadless.OpenMainWindow(host);
        var context = host.Context;
        context.Workspace.WEBanks.AddBank(new SceneBank("Old"));

        var newItem = window.GetLogicalDescendants().OfType<MenuItem>().Single(m => (m.Header as string) == "New");
        Assert.True(newItem.IsEffectivelyEnabled);
        newItem.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.DoesNotContain(context.WEBanks.Banks, b => b.Name == "Old");
        host.RenderingMachine.Stop();
    }
}
