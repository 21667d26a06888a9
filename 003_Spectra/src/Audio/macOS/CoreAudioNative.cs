/*
 * P/Invoke bindings to the native library named by Library, all using the Cdecl convention. Device
 * enumeration takes a count, then per-index info written into caller-sized StringBuilders plus
 * channel count, sample rate and buffer frames. Capture creation returns an opaque handle with the
 * effective rate, channels, buffer and latency frames and a status, and that handle is passed to
 * start, stop and destroy. The garbage collector does not see native references to marshalled
 * delegates, so any callback passed to create must stay referenced from managed code while the
 * native side may call it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Spectra.Audio.macOS;

internal static class CoreAudioNative
{
    private const string Library = "audio_capture_wrapper";

    [DllImport(Library, EntryPoint = "spectra_audio_device_count", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int spectra_audio_device_count();

    [DllImport(Library, EntryPoint = "spectra_audio_device_info", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int spectra_audio_device_info(
        int index,
        StringBuilder uid,
        int uidCapacity,
        StringBuilder name,
        int nameCapacity,
        out int channelCount,
        out double sampleRate,
        out int bufferFrameCount);

    [DllImport(Library, EntryPoint = "spectra_audio_capture_create", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    internal static extern nint spectra_audio_capture_create(
        string? deviceUid,
        int requestedSampleRate,
        SamplesCallback samplesCallback,
        ErrorCallback errorCallback,
        out int effectiveSampleRate,
        out int effectiveChannelCount,
        out int effectiveBufferFrameCount,
        out int effectiveStreamLatencyFrames,
        out int openStatus);

    [DllImport(Library, EntryPoint = "spectra_audio_capture_start", CallingConvention = CallingConvention.Cdecl)]
    internal static extern int spectra_audio_capture_start(nint handle);

    [DllImport(Library, EntryPoint = "spectra_audio_capture_stop", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void spectra_audio_capture_stop(nint handle);

    [DllImport(Library, EntryPoint = "spectra_audio_capture_destroy", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void spectra_audio_capture_destroy(nint handle);

    /// <summary>
    /// Samples arrive as a native pointer, so the managed side must copy them out during the
    /// callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SamplesCallback(
        nint samples,
        int frameCount,
        int channelCount,
        long hostTime);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ErrorCallback(int status);
}
