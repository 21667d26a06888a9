using System;
using System.IO;

namespace LSS4.Tests.LSS;

// A data folder of the test's own: XDG_DATA_HOME (the local application data where the program
// keeps settings.xml, libs.ini and its crash logs) set to a new folder under the temp path, named
// from the prefix. Disposing sets the variable back and deletes the folder.
internal sealed class TempDataHome : IDisposable
{
    private readonly string? previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string dir;

    public TempDataHome(string prefix)
    {
        dir = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }
}
