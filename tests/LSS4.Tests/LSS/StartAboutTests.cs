using System.Linq;
using System.Threading;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;
using MainWindow = LSS.GUI.MainWindow.MainWindow;

namespace LSS4.Tests.LSS;

// Job 8 of the start: Help > About on the opened main window opens the about dialog over it.
[Collection("ApplicationHost")]
public class StartAboutTests
{
    [AvaloniaFact]
    public void AboutOpensTheAboutDialogOverTheMainWindow()
    {
        var host = ApplicationHost.GetInstance();
        var window = VideoHeadless.OpenMainWindow(host);
        var context = host.Context;

        window.AboutCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        var about = Assert.Single(window.OwnedWindows.OfType<global::LSS.GUI.Others.AboutWindow>());
        about.Close();
        host.RenderingMachine.Stop();
    }
}
