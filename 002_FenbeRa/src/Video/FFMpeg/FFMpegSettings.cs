using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;

namespace FenbeRa.Video.FFMpeg;

public static class FFMpegSettings
{
    /// <summary>
    /// Both tools are expected next to the running executable; only Windows needs the .exe suffix.
    /// </summary>
    private static string mFFMPEGExe = Path.Combine(ImportantWindowsDirectories.GetExePath(),
                                                    "ffmpeg" + (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) 
                                                    ? ".exe" : string.Empty));
    private static string mFFProbeExe = Path.Combine(ImportantWindowsDirectories.GetExePath(), 
                                                    "ffprobe" + (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) 
                                                    ? ".exe" : string.Empty));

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
