using System;
using System.IO;
using Avalonia.Collections;
using Xunit;

namespace LSS4.Tests.LSS;

// Jobs 1 and 2 of the loose D-L files, run as AppStartup runs them through the host.
[Collection("ApplicationHost")]
public class LooseDLSettingsTests
{
    // Settings: what the save (ChangesSavedNotice, SaveSettingsAction to its callers) writes to settings.xml (recent workspaces, FPS, MCP) is read
    // back by LoadSettingsAction at the next start.
    [Fact]
    public void SavedSettingsAreReadBackAtTheNextStart()
    {
        using var dataHome = new TempDataHome("lss-ini-");
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        context.Paths.RecentWorkspaceFiles = new AvaloniaList<string> { "/shows/a.ls4", "/shows/b.ls4" };
        context.OutputFPS = 25;
        context.McpEnabled = true;
        context.McpPort = 47999;
        host.ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);

        context.OutputFPS = 50;
        context.McpEnabled = false;
        context.McpPort = 1;
        context.Paths.RecentWorkspaceFiles = new AvaloniaList<string>();
        // At the start no window is open yet, so the host runs this Edit command directly;
        // windows of other tests would take it here, so it is run as the host's fallback does.
        new LoadSettingsAction().Execute(context);

        Assert.Equal(new[] { "/shows/a.ls4", "/shows/b.ls4" }, context.Paths.RecentWorkspaceFiles);
        Assert.Equal(25, context.OutputFPS);
        Assert.True(context.McpEnabled);
        Assert.Equal(47999, context.McpPort);
    }

    // The effect library: importing a library file appends its groups; a group named as an
    // existing one (trailing blanks dropped) gets the next counter.
    [Fact]
    public void ImportedLibraryGroupsAreMergedAndDuplicatesRenamed()
    {
        string file = Path.Combine(Path.GetTempPath(), "lib-" + Guid.NewGuid().ToString("N") + ".ini");
        File.WriteAllText(file, "<?xml version=\"1.0\"?><LSS2.0Libs><AnimationLibrary>"
            + "<Group Name=\"Fire \" IsExpanded=\"True\" /><Group Name=\"Water\" IsExpanded=\"False\" />"
            + "</AnimationLibrary></LSS2.0Libs>");
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var library = host.Context.Library;
        library.ClearGroups();
        library.Groups.Add(new EffectGroup("Fire"));
        try
        {
            host.ExecuteCommand(new ImportLibraryAction(file), ActionKind.None, true, false);

            Assert.Equal(new[] { "Fire", "Fire 2", "Water" }, System.Linq.Enumerable.Select(library.Groups, g => g.Name));
        }
        finally
        {
            library.ClearGroups();
            File.Delete(file);
        }
    }
}
