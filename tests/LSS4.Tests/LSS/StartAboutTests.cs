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
        host.StartSubsystems();
        var context = host.Context;
        host.RenderingMachine.Start();
        while (host.RenderingMachine.Context == null) { }
        SynchronizationContext.SetSynchronizationContext(new AvaloniaSynchronizationContext());
        var window = new MainWindow();
        context.MainWindow = window;
        window.DataContext = context;
        window.Show();
        Dispatcher.UIThread.RunJobs();

        window.AboutCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        var about = Assert.Single(window.OwnedWindows.OfType<global::LSS.GUI.Others.AboutWindow>());
        about.Close();
        host.RenderingMachine.Stop();
    }
}
