/*
 * Window that shows an available newer version and its changelog, with buttons that open the
 * release download address or close the window. Callers set the two bindable properties through
 * SetVersionInfo before showing it. On opening, it writes the version and the shown date into the
 * shared application context, fills in a release date if the stored one prints as blank, then
 * issues a ChangesSavedNotice command.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace LSS.GUI.Others;

public partial class NewVersionWindow : Window
{
    public NewVersionWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Direct property, so bindings are notified when the NewVersion setter calls SetAndRaise.
    /// </summary>
    public static readonly DirectProperty<NewVersionWindow, string?> NewVersionProperty = AvaloniaProperty.RegisterDirect<NewVersionWindow, string?>(
        nameof(NewVersion),
        o => o.NewVersion);

    public static readonly DirectProperty<NewVersionWindow, string?> NewVersionChangelogProperty = AvaloniaProperty.RegisterDirect<NewVersionWindow, string?>(
        nameof(NewVersionChangelog),
        o => o.NewVersionChangelog);

    public ActionContext AppContext => ApplicationController.GetInstance().Context;

    private string? newVersion;
    private string? newVersionChangelog;

    public string? NewVersion
    {
        get => newVersion;
        set => SetAndRaise(NewVersionProperty, ref newVersion, value);
    }

    public string? NewVersionChangelog
    {
        get => newVersionChangelog;
        set => SetAndRaise(NewVersionChangelogProperty, ref newVersionChangelog, value);
    }

    /// <summary>
    /// Call this before the window opens, because OnOpened copies NewVersion into the context at
    /// that point.
    /// </summary>
    public void SetVersionInfo(string? version, string? changelog)
    {
        NewVersion = version;
        NewVersionChangelog = changelog;
    }

    private void downloadButton_Click(object? sender, RoutedEventArgs e)
    {
        string url = UpdateService.GetReleaseBinariesUrl();
        UpdateService.OpenUrl(url);
    }

    private void closeButton_Click(object? sender, RoutedEventArgs e)
    {
        this.Close();
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        ApplicationController.GetInstance().Context.NewAvailableVersion = NewVersion;

        // Keeps any existing release date and only stamps the current time when the stored value
        // renders as blank.
        if(
            string.IsNullOrWhiteSpace(ApplicationController.GetInstance().Context.NewVersionReleaseDate.ToString()))
        {
            ApplicationController.GetInstance().Context.NewVersionReleaseDate = DateTime.Now;
        }

        ApplicationController.GetInstance().Context.LastNewVersionWindowShownDate = DateTime.Now;
        ApplicationController.GetInstance().Context.LastShownServerVersion = NewVersion;
        // Runs after all context fields above are set, so the command follows those writes.
        ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);
    }
}
