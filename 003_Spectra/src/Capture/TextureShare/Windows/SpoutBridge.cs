/*
 * Declares the P/Invoke entry points that start, feed and stop a Spout sender in the native shim
 * library, all using the C calling convention.
 */
using System;
using System.Runtime.InteropServices;

namespace Spectra.Capture.TextureShare.Windows;

/// <summary>
/// Name of the Spout native shim library (spout_wrapper).
/// </summary>
internal static class SpoutNative
{
    /// <summary>
    /// The native loader resolves this library name, and every import below refers to it.
    /// </summary>
    internal const string Lib = "spout_wrapper";
}

internal static class SpoutBridge
{
    // ---------------- Sender ----------------

    [DllImport(SpoutNative.Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int spout_sender_init([MarshalAs(UnmanagedType.LPStr)] string name);

    /// <summary>
    /// The pointer is passed as is, so it must point to width × height RGBA pixels (for example
    /// 1920 × 1080 × 4 = 8,294,400 bytes) that stay valid for the whole call.
    /// </summary>
    [DllImport(SpoutNative.Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int spout_sender_publish_rgba(nint data, int width, int height);

    [DllImport(SpoutNative.Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void spout_sender_stop();
}
