using System.IO;
using System.Reflection;
using Avalonia.Headless.XUnit;
using LSS.GUI.Others;
using Xunit;

namespace LSS4.Tests.LSS;

public class MappingSpiSettingsTests
{
    // Job 5: the SPI settings window's Export writes the workspace's SPI player settings as the
    // #define block of the player's code to the file last exported to.
    [AvaloniaFact]
    public void ExportWritesTheSettingsAsDefines()
    {
        ApplicationHost.GetInstance().StartSubsystems();
        var window = new LSSSPISettingsWindow();
        var settings = window.LSSSPISettingsModel!.LSSSPISett!;
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".h");
        settings.LastUsedExportPath = path;
        settings.DmxAddr = 17;
        settings.Repeat = true;

        typeof(LSSSPISettingsWindow).GetMethod("ExportSPILEDCode", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(window, null);

        string code = File.ReadAllText(path);
        File.Delete(path);
        Assert.Contains("#define LSS_DMX_ADDRESS 17", code);
        Assert.Contains("#define LSS_REPEAT 1", code);
    }
}
