using System.IO;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 1 of the start: on a first start (no settings.xml, no libs.ini yet) the settings load finds
// nothing, and closing saves settings.xml and libs.ini as the end of AppStartup.Main does.
[Collection("ApplicationHost")]
public class StartCloseTests
{
    [Fact]
    public void ClosingAfterAFirstStartWritesSettingsAndLibrary()
    {
        using var dataHome = new TempDataHome("lss-first-");
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        // At the start no window is open yet, so the host runs these directly (see LooseDLSettingsTests);
        // ChangesSavedNotice is the SaveSettingsAction that Main runs on its way out.
        new LoadSettingsAction().Execute(context);

        new ChangesSavedNotice().Execute(context);
        new ExportLibraryFileAction(context.Paths.LibsFile).Execute(context);

        Assert.Contains("<recentWorkspaces", File.ReadAllText(Path.Combine(context.Paths.IniDirectory, "settings.xml")));
        Assert.True(File.Exists(context.Paths.LibsFile));
    }
}
