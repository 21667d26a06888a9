using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;

namespace FenbeRa.Video.FFMpeg;

public static class FFMpegSettings
{
    /// <summary>
    /// Both tools are taken from next to the running executable; only Windows needs the .exe
    /// suffix. Where no copy stands there, the tool's bare name is started, found on the PATH (the
    /// system's ffmpeg package).
    /// </summary>
    private static string mFFMPEGExe = ToolPath("ffmpeg");
    private static string mFFProbeExe = ToolPath("ffprobe");

    private static string ToolPath(string name)
    {
        string file = name + (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ".exe" : string.Empty);
        string besideExe = Path.Combine(ImportantWindowsDirectories.GetExePath(), file);
        return File.Exists(besideExe) ? besideExe : file;
    }

    /// <summary>
    /// Set before starting a conversion; the path is read each time a process is started.
    /// </summary>
    public static string FFMPEGExe
    {
        get
        {
            return mFFMPEGExe;
        }
        set
        {
            mFFMPEGExe = value;
        }
    }

    public static string FFProbeExe
    {
        get
        {
            return mFFProbeExe;
        }
        set
        {
            mFFProbeExe = value;
        }
    }
}
