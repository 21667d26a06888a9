using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;

[assembly: AvaloniaTestApplication(typeof(LSS4.Tests.LSS.VideoHeadless))]

namespace LSS4.Tests.LSS;

// The Avalonia platform the view tests run their windows on: headless, no display and no theme;
// ReactiveUI as the program's start uses it, for the views that activate through it.
public static class VideoHeadless
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Application>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
