using System.IO;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using LSS.GUI.Others;
using Xunit;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
public class MappingSettingsTests
{
    // Job 8: the software settings window's OK stores what it shows in the program's settings and
    // saves them to settings.xml.
    [AvaloniaFact]
    public void SoftwareSettingsOkStoresAndSavesWhatItShows()
    {
        using var dataHome = new TempDataHome("lss-settings-");
        // The subsystems as the program starts them (again, where an earlier run stopped its render loop).
        var host = ApplicationHost.GetInstance();
        if (host.Context == null || host.RenderingMachine.DefaultRC == null)
            host.StartSubsystems();
        bool prioritize = !host.Context.PrioritizeTopLayers;
        var window = new SoftwareSettingsWindow();
        window.Show();

        window.FindControl<CheckBox>("prioritizeTopLayersCheckbox")!.IsChecked = prioritize;
        window.FindControl<Button>("okButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.Equal(prioritize, host.Context.PrioritizeTopLayers);
        string saved = File.ReadAllText(Path.Combine(host.Context.Paths.IniDirectory, "settings.xml"));
        Assert.Contains($"prioritizeTopLayers=\"{prioritize}\"", saved);
    }

    // Job 8: Help > Feedback opens the feedback form (its markup once set the window's resources
    // twice, which threw).
    [AvaloniaFact]
    public void FeedbackWindowOpens()
    {
        TestHost.Started();
        var window = new FeedbackWindow();
        window.Show();
        Assert.NotNull(window.FindControl<TextBox>("likeTextBox"));
        window.Close();
    }
}
