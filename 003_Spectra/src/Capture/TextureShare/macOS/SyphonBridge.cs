using System;
using System.Runtime.InteropServices;

namespace Spectra.Capture.TextureShare.macOS;

/// <summary>
/// P/Invoke bridge to the Syphon native library on macOS.
/// </summary>
internal static class SyphonBridge
{
    /// <summary>
    /// No calling convention is given, so the platform default applies.
    /// </summary>
    private const string Lib = "syphon_wrapper";

    /// <summary>
    /// The name is marshalled as an ANSI C string; characters outside that set may not survive.
    /// </summary>
    [DllImport(Lib)] internal static extern void syphon_init([MarshalAs(UnmanagedType.LPStr)] string name);
    [DllImport(Lib)] internal static extern void syphon_publish_rgba(nint data, int width, int height);
    [DllImport(Lib)] internal static extern void syphon_stop();
}
