/*
 * Wraps a native texture-sharing receiver library behind static methods that take a per-receiver
 * handle, return zero or sentinel outputs for a zero handle, and run their native calls under one
 * shared lock. A receiver is started by turning an (app, server) pair into raw sender names, using
 * names remembered from earlier sender enumeration or checked against a fresh one. Downscaled
 * frame reads go either to native GPU scaling or to a CPU fallback that copies the full frame into
 * shared scratch buffers and scales it by nearest neighbour. Phase-frame calls work as a sequence:
 * capture returns a slot index and generation, which sample, copy and release then pass back.
 * Three optional entry points are probed lazily and switched off for the whole process after their
 * first EntryPointNotFoundException.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Spectra.Capture.TextureShare.Windows;

internal static class SpoutClientBridge
{
    /// <summary>
    /// Size of the shared name buffer; its Capacity is passed as the length limit when native
    /// sender names are read.
    /// </summary>
    private const int StringBufferCapacity = 256;
    /// <summary>
    /// Joins the app and server parts when ResolveNativeSenderName builds a name that was not seen
    /// during enumeration.
    /// </summary>
    private const string DisplayNameSeparator = " - ";

    /// <summary>
    /// Guards every wrapper's native call plus the static name map and scratch buffers, because all
    /// receivers share them.
    /// </summary>
    private static readonly object s_receiverLock = new();
    /// <summary>
    /// Maps an (app, server) pair, as parsed by CreateAvailableServer, to the exact raw name the
    /// native side reported. An entry is overwritten when the same pair is seen again. Nothing in
    /// this class removes entries.
    /// </summary>
    private static readonly Dictionary<(string AppName, string ServerName), string> s_nativeSenderNames = new();
    /// <summary>
    /// One reusable buffer for every sender-name query. It is cleared before each query and only
    /// touched while the lock is held.
    /// </summary>
    private static readonly StringBuilder s_enumerationBuffer = new(StringBufferCapacity);
    /// <summary>
    /// CPU-fallback scratch buffers shared by all receivers. They grow on demand and are reset to
    /// empty by ClearProcessingBuffers.
    /// </summary>
    private static byte[] s_fallbackSourceBuf = Array.Empty<byte>();
    private static byte[] s_fallbackOutputBuf = Array.Empty<byte>();

    /// <summary>Create a per-receiver native handle.</summary>
    [DllImport("spout_wrapper", CallingConvention = CallingConvention.Cdecl)]
    internal static extern nint spout_receiver_create();

    /// <summary>Release the resources of a per-receiver native handle.</summary>
    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_destroy", CallingConvention = CallingConvention.Cdecl)]
    internal static extern void spout_receiver_destroy_native(nint handle);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_start_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_start_handle_native(
        nint handle,
        [MarshalAs(UnmanagedType.LPStr)] string senderName);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_start", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_start_native(
        [MarshalAs(UnmanagedType.LPStr)] string senderName);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_is_connected_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_is_connected_handle_native(nint handle);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_is_connected", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_is_connected_native();

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_is_frame_new_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_is_frame_new_handle_native(nint handle);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_is_frame_new", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_is_frame_new_native();

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_get_sender_fps_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern double spout_receiver_get_sender_fps_handle_native(nint handle);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_get_sender_fps", CallingConvention = CallingConvention.Cdecl)]
    private static extern double spout_receiver_get_sender_fps_native();

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_get_sender_frame_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern long spout_receiver_get_sender_frame_handle_native(nint handle);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_get_sender_frame", CallingConvention = CallingConvention.Cdecl)]
    private static extern long spout_receiver_get_sender_frame_native();

    /// <summary>
    /// Called with a zero data pointer and zero length to learn the frame size without copying
    /// pixels, as poll_connection and the CPU fallback do.
    /// </summary>
    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_copy_frame_rgba_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_copy_frame_rgba_handle_native(
        nint handle,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_copy_frame_rgba", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_copy_frame_rgba_native(
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_copy_frame_rgba_downscaled_gpu_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_copy_frame_rgba_downscaled_gpu_handle_native(
        nint handle,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight,
        int targetWidth,
        int targetHeight,
        int frameCacheCount);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_copy_last_frame_rgba_downscaled_gpu_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_copy_last_frame_rgba_downscaled_gpu_handle_native(
        nint handle,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight,
        int targetWidth,
        int targetHeight);

    /// <summary>
    /// Points are packed as x,y int pairs, and outRgba receives 4 bytes per point, which matches
    /// the length checks in the wrappers.
    /// </summary>
    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_sample_pixel_colors_gpu_cached_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_sample_pixel_colors_gpu_cached_handle_native(
        nint handle,
        [In] int[] points,
        int count,
        int windowSize,
        [Out] byte[] outRgba,
        int outLen,
        int frameCacheCount);

    /// <summary>
    /// Returns a slot index and generation that name the captured frame; the sample, copy and
    /// release phase calls take the same pair.
    /// </summary>
    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_capture_phase_frame_gpu_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_capture_phase_frame_gpu_handle_native(
        nint handle,
        int slotCount,
        out int outSlotIndex,
        out ulong outGeneration,
        out int outWidth,
        out int outHeight,
        out double outSourceFps,
        out long outSourceFrameNumber,
        out ulong outSignature);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_sample_phase_frame_gpu_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_sample_phase_frame_gpu_handle_native(
        nint handle,
        int slotIndex,
        ulong generation,
        [In] int[] points,
        int count,
        int windowSize,
        [Out] byte[] outRgba,
        int outLen);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_copy_phase_frame_rgba_downscaled_gpu_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_receiver_copy_phase_frame_rgba_downscaled_gpu_handle_native(
        nint handle,
        int slotIndex,
        ulong generation,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight,
        int targetWidth,
        int targetHeight);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_release_phase_frame_gpu_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern void spout_receiver_release_phase_frame_gpu_handle_native(
        nint handle,
        int slotIndex,
        ulong generation);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_clear_gpu_frame_cache_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern void spout_receiver_clear_gpu_frame_cache_handle_native(nint handle);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_stop_handle", CallingConvention = CallingConvention.Cdecl)]
    private static extern void spout_receiver_stop_handle_native(nint handle);

    [DllImport("spout_wrapper", EntryPoint = "spout_receiver_stop", CallingConvention = CallingConvention.Cdecl)]
    private static extern void spout_receiver_stop_native();

    [DllImport("spout_wrapper", CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_get_sender_count();

    /// <summary>
    /// The name is marshalled as ANSI into the StringBuilder. The callers treat a nonzero return as
    /// a successful read.
    /// </summary>
    [DllImport("spout_wrapper", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern int spout_get_sender_name(int index, StringBuilder buf, int bufLen);

    /// <summary>
    /// A zero handle is ignored. Taking the lock means a handle is not destroyed while another
    /// thread is inside a native call on it.
    /// </summary>
    internal static void spout_receiver_destroy(nint handle)
    {
        if (handle == nint.Zero) return;
        lock (s_receiverLock)
        {
            spout_receiver_destroy_native(handle);
        }
    }

    /// <summary>
    /// Tries each candidate name in order and returns 1 on the first one the native start accepts,
    /// or 0 if none does. For example, app "" and server "Cam" with no remembered entry gives only
    /// the candidate "Cam". If ("", "Cam") was remembered as the raw name "Cam ", the candidates
    /// are "Cam " and then "Cam".
    /// </summary>
    internal static int spout_receiver_start(nint handle, string appName, string serverName)
    {
        if (handle == nint.Zero) return 0;
        lock (s_receiverLock)
        {
            // The candidate sequence is lazy, so name resolution and any enumeration inside
            // IsKnownNativeSenderName both run while this lock is held. That lock covers the
            // shared name buffer they use.
            foreach (string candidate in GetNativeSenderNameCandidates(appName, serverName))
            {
                // Blank candidates count as known, so a blank name still reaches the native start
                // call.
                if (!IsKnownNativeSenderName(candidate))
                    continue;

                if (spout_receiver_start_handle_native(handle, candidate) != 0)
                    return 1;
            }

            return 0;
        }
    }

    internal static int spout_receiver_is_connected(nint handle)
    {
        if (handle == nint.Zero) return 0;
        lock (s_receiverLock) { return spout_receiver_is_connected_handle_native(handle); }
    }

    /// <summary>
    /// Process-wide flag shared by all receivers. Once the entry point is found to be missing,
    /// every later call returns 0 without touching native code again.
    /// </summary>
    private static bool s_hasReceiverIsFrameNew = true;
    internal static int spout_receiver_is_frame_new(nint handle)
    {
        if (handle == nint.Zero) return 0;
        lock (s_receiverLock)
        {
            if (!s_hasReceiverIsFrameNew) return 0;
            try { return spout_receiver_is_frame_new_handle_native(handle); }
            catch (EntryPointNotFoundException) { s_hasReceiverIsFrameNew = false; return 0; }
        }
    }

    /// <summary>
    /// Same lazy probing as the frame-new flag; a missing entry point makes every later call report
    /// 0 fps.
    /// </summary>
    private static bool s_hasReceiverSenderFps = true;
    internal static double spout_receiver_get_sender_fps(nint handle)
    {
        if (handle == nint.Zero) return 0d;
        lock (s_receiverLock)
        {
            if (!s_hasReceiverSenderFps) return 0d;
            try { return spout_receiver_get_sender_fps_handle_native(handle); }
            catch (EntryPointNotFoundException) { s_hasReceiverSenderFps = false; return 0d; }
        }
    }

    /// <summary>
    /// Same probing pattern; -1 is the "no frame number" result for a zero handle or a missing
    /// entry point.
    /// </summary>
    private static bool s_hasReceiverSenderFrame = true;
    internal static long spout_receiver_get_sender_frame(nint handle)
    {
        if (handle == nint.Zero) return -1;
        lock (s_receiverLock)
        {
            if (!s_hasReceiverSenderFrame) return -1;
            try { return spout_receiver_get_sender_frame_handle_native(handle); }
            catch (EntryPointNotFoundException) { s_hasReceiverSenderFrame = false; return -1; }
        }
    }

    internal static int spout_receiver_copy_frame_rgba(
        nint handle,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight)
    {
        if (handle == nint.Zero)
        {
            outWidth = 0;
            outHeight = 0;
            return 0;
        }
        lock (s_receiverLock)
        {
            return spout_receiver_copy_frame_rgba_handle_native(handle, data, dataLen, out outWidth, out outHeight);
        }
    }

    /// <summary>
    /// Asks the native copy for dimensions only by passing a zero buffer pointer and zero length.
    /// The native return code is passed through unchanged.
    /// </summary>
    internal static int spout_receiver_poll_connection(nint handle, out int outWidth, out int outHeight)
    {
        if (handle == nint.Zero)
        {
            outWidth = 0;
            outHeight = 0;
            return 0;
        }

        lock (s_receiverLock)
        {
            return spout_receiver_copy_frame_rgba_handle_native(
                handle,
                nint.Zero,
                0,
                out outWidth,
                out outHeight);
        }
    }

    /// <summary>
    /// In Gpu mode the native side scales the frame, using the current GPU frame-cache count from
    /// TextureShare. Any other mode uses the CPU fallback, which runs inside this lock because it
    /// writes the shared static buffers.
    /// </summary>
    internal static int spout_receiver_copy_frame_rgba_downscaled(
        nint handle,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight,
        int targetWidth,
        int targetHeight,
        TextureShareProcessingMode mode)
    {
        if (handle == nint.Zero)
        {
            outWidth = 0;
            outHeight = 0;
            return 0;
        }

        lock (s_receiverLock)
        {
            if (mode == TextureShareProcessingMode.Gpu)
            {
                return spout_receiver_copy_frame_rgba_downscaled_gpu_handle_native(
                    handle,
                    data,
                    dataLen,
                    out outWidth,
                    out outHeight,
                    targetWidth,
                    targetHeight,
                    TextureShare.SnapshotGpuFrameBufferCount());
            }

            return spout_receiver_copy_frame_rgba_downscaled_fallback(
                handle,
                data,
                dataLen,
                out outWidth,
                out outHeight,
                targetWidth,
                targetHeight);
        }
    }

    /// <summary>
    /// Rejects too-short arrays before any native call and returns 0. For example, count 3 needs at
    /// least 6 ints in points and 12 bytes in outRgba.
    /// </summary>
    internal static int spout_receiver_sample_pixel_colors_gpu(
        nint handle,
        int[] points,
        int count,
        int windowSize,
        byte[] outRgba)
    {
        if (handle == nint.Zero ||
            points.Length < count * 2 ||
            outRgba.Length < count * 4)
        {
            return 0;
        }

        lock (s_receiverLock)
        {
            return spout_receiver_sample_pixel_colors_gpu_cached_handle_native(
                handle,
                points,
                count,
                windowSize,
                outRgba,
                outRgba.Length,
                TextureShare.SnapshotGpuFrameBufferCount());
        }
    }

    /// <summary>
    /// Unlike copy_frame_rgba_downscaled, this call passes no frame-cache count and has no CPU
    /// path.
    /// </summary>
    internal static int spout_receiver_copy_last_frame_rgba_downscaled_gpu(
        nint handle,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight,
        int targetWidth,
        int targetHeight)
    {
        if (handle == nint.Zero)
        {
            outWidth = 0;
            outHeight = 0;
            return 0;
        }

        lock (s_receiverLock)
        {
            return spout_receiver_copy_last_frame_rgba_downscaled_gpu_handle_native(
                handle,
                data,
                dataLen,
                out outWidth,
                out outHeight,
                targetWidth,
                targetHeight);
        }
    }

    /// <summary>
    /// For a zero handle, slotIndex and sourceFrameNumber are set to -1 and every other output to
    /// 0, so callers can tell that nothing was captured.
    /// </summary>
    internal static int spout_receiver_capture_phase_frame_gpu(
        nint handle,
        int slotCount,
        out int slotIndex,
        out ulong generation,
        out int width,
        out int height,
        out double sourceFps,
        out long sourceFrameNumber,
        out ulong signature)
    {
        if (handle == nint.Zero)
        {
            slotIndex = -1;
            generation = 0;
            width = 0;
            height = 0;
            sourceFps = 0d;
            sourceFrameNumber = -1;
            signature = 0;
            return 0;
        }

        lock (s_receiverLock)
        {
            return spout_receiver_capture_phase_frame_gpu_handle_native(
                handle,
                slotCount,
                out slotIndex,
                out generation,
                out width,
                out height,
                out sourceFps,
                out sourceFrameNumber,
                out signature);
        }
    }

    /// <summary>
    /// Uses the same length checks as spout_receiver_sample_pixel_colors_gpu. The slot and
    /// generation are the ones returned by spout_receiver_capture_phase_frame_gpu.
    /// </summary>
    internal static int spout_receiver_sample_phase_frame_gpu(
        nint handle,
        int slotIndex,
        ulong generation,
        int[] points,
        int count,
        int windowSize,
        byte[] outRgba)
    {
        if (handle == nint.Zero ||
            points.Length < count * 2 ||
            outRgba.Length < count * 4)
        {
            return 0;
        }

        lock (s_receiverLock)
        {
            return spout_receiver_sample_phase_frame_gpu_handle_native(
                handle,
                slotIndex,
                generation,
                points,
                count,
                windowSize,
                outRgba,
                outRgba.Length);
        }
    }

    /// <summary>
    /// Reads the captured phase frame given by slot and generation, not the receiver's current
    /// frame.
    /// </summary>
    internal static int spout_receiver_copy_phase_frame_rgba_downscaled_gpu(
        nint handle,
        int slotIndex,
        ulong generation,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight,
        int targetWidth,
        int targetHeight)
    {
        if (handle == nint.Zero)
        {
            outWidth = 0;
            outHeight = 0;
            return 0;
        }

        lock (s_receiverLock)
        {
            return spout_receiver_copy_phase_frame_rgba_downscaled_gpu_handle_native(
                handle,
                slotIndex,
                generation,
                data,
                dataLen,
                out outWidth,
                out outHeight,
                targetWidth,
                targetHeight);
        }
    }

    /// <summary>
    /// Ends the capture–use sequence for one slot and generation pair. A zero handle does nothing.
    /// </summary>
    internal static void spout_receiver_release_phase_frame_gpu(
        nint handle,
        int slotIndex,
        ulong generation)
    {
        if (handle == nint.Zero)
            return;

        lock (s_receiverLock)
        {
            spout_receiver_release_phase_frame_gpu_handle_native(handle, slotIndex, generation);
        }
    }

    /// <summary>
    /// Returns -1 for a bad target size, a size overflow or a too-small caller buffer. Otherwise it
    /// probes the source size, copies the full frame into the scratch buffer, scales it, and writes
    /// targetWidth*targetHeight*4 bytes to data. For example, a 1920x1080 source and a 320x180
    /// target use an 8,294,400-byte source buffer and 230,400 output bytes. The caller must hold
    /// s_receiverLock.
    /// </summary>
    private static int spout_receiver_copy_frame_rgba_downscaled_fallback(
        nint nativeHandle,
        nint data,
        int dataLen,
        out int outWidth,
        out int outHeight,
        int targetWidth,
        int targetHeight)
    {
        outWidth = 0;
        outHeight = 0;

        if (targetWidth <= 0 || targetHeight <= 0)
        {
            return -1;
        }

        // Long arithmetic keeps the byte count from wrapping. A 50000x50000 target gives
        // 10,000,000,000 bytes, which exceeds int.MaxValue, so the method returns -1.
        long outputLength = (long)targetWidth * targetHeight * 4L;
        if (outputLength <= 0 || outputLength > int.MaxValue)
        {
            return -1;
        }

        // The probe gives the source dimensions before any buffer is sized. If it reports no
        // frame, its own return code is passed back.
        int probe = spout_receiver_copy_frame_rgba_handle_native(nativeHandle, nint.Zero, 0, out outWidth, out outHeight);
        if (outWidth <= 0 || outHeight <= 0)
        {
            return probe;
        }

        int outputLen = (int)outputLength;
        // The caller's buffer is checked only after the probe, so a receiver with no frame reports
        // the probe result rather than -1.
        if (data == nint.Zero || dataLen < outputLen)
        {
            return -1;
        }

        long sourceLength = (long)outWidth * outHeight * 4L;
        if (sourceLength <= 0 || sourceLength > int.MaxValue)
        {
            return -1;
        }

        int sourceLen = (int)sourceLength;
        // The buffer only ever grows, so it can be longer than the current frame.
        if (s_fallbackSourceBuf.Length < sourceLen)
        {
            s_fallbackSourceBuf = new byte[sourceLen];
        }

        // Pinning keeps the array in place while native code writes to its address; the finally
        // block frees the pin even if the call throws.
        var sourceGc = GCHandle.Alloc(s_fallbackSourceBuf, GCHandleType.Pinned);
        try
        {
            // The full scratch length is passed as the limit. This call overwrites outWidth and
            // outHeight, and the scaler uses those values.
            int copyResult = spout_receiver_copy_frame_rgba_handle_native(
                nativeHandle,
                sourceGc.AddrOfPinnedObject(),
                s_fallbackSourceBuf.Length,
                out outWidth,
                out outHeight);
            // Any result other than 1 is returned as is, and the caller's buffer is left
            // untouched.
            if (copyResult != 1)
            {
                return copyResult;
            }
        }
        finally
        {
            sourceGc.Free();
        }

        if (s_fallbackOutputBuf.Length < outputLen)
        {
            s_fallbackOutputBuf = new byte[outputLen];
        }

        DownscaleNearestRgba(
            s_fallbackSourceBuf,
            outWidth,
            outHeight,
            s_fallbackOutputBuf,
            targetWidth,
            targetHeight);

        // Copies exactly outputLen bytes, not the whole scratch buffer, which may be larger.
        Marshal.Copy(s_fallbackOutputBuf, 0, data, outputLen);
        return 1;
    }

    /// <summary>
    /// Nearest-neighbour scaling with the end rows and columns aligned: target index y maps to
    /// round(y/(targetHeight-1)*(sourceHeight-1)). For a height of 1080 scaled to 180, y=1 maps to
    /// round(6.03)=6 and y=179 maps to 1079. A target of one row or column takes the middle source
    /// pixel, 1080/2=540. Math.Round rounds exact halves to even. The same mapping also works for
    /// enlarging.
    /// </summary>
    private static void DownscaleNearestRgba(
        byte[] source,
        int sourceWidth,
        int sourceHeight,
        byte[] output,
        int targetWidth,
        int targetHeight)
    {
        for (int y = 0; y < targetHeight; y++)
        {
            int sourceY = targetHeight == 1
                ? sourceHeight / 2
                : (int)Math.Round((double)y / (targetHeight - 1) * (sourceHeight - 1));

            for (int x = 0; x < targetWidth; x++)
            {
                int sourceX = targetWidth == 1
                    ? sourceWidth / 2
                    : (int)Math.Round((double)x / (targetWidth - 1) * (sourceWidth - 1));

                // Both buffers are tightly packed, row-major, 4 bytes per pixel, and the four
                // channel bytes are copied in order.
                int sourceOffset = (sourceY * sourceWidth + sourceX) * 4;
                int targetOffset = (y * targetWidth + x) * 4;
                output[targetOffset] = source[sourceOffset];
                output[targetOffset + 1] = source[sourceOffset + 1];
                output[targetOffset + 2] = source[sourceOffset + 2];
                output[targetOffset + 3] = source[sourceOffset + 3];
            }
        }
    }

    /// <summary>
    /// Drops the native GPU frame cache of one receiver and the shared CPU scaling buffers, so a
    /// processing-mode switch never reads frames kept for the other mode.
    /// </summary>
    internal static void ClearProcessingBuffers(nint handle)
    {
        // With a zero handle this returns before the shared CPU buffers are cleared as well.
        if (handle == nint.Zero) return;
        lock (s_receiverLock)
        {
            // Replacing the buffers with empty arrays frees their memory; the next fallback call
            // allocates them again.
            s_fallbackSourceBuf = Array.Empty<byte>();
            s_fallbackOutputBuf = Array.Empty<byte>();
            spout_receiver_clear_gpu_frame_cache_handle_native(handle);
        }
    }

    internal static void spout_receiver_stop(nint handle)
    {
        if (handle == nint.Zero) return;
        lock (s_receiverLock) { spout_receiver_stop_handle_native(handle); }
    }

    /// <summary>
    /// Returns one server per sender whose name could be read and is not blank, so the list can be
    /// shorter than the native count. Each name read is also remembered so a later start can find
    /// the exact raw name.
    /// </summary>
    internal static IReadOnlyList<AvailableTextureServer> GetAvailableServers()
    {
        lock (s_receiverLock)
        {
            int count = spout_get_sender_count();
            var result = new List<AvailableTextureServer>(count);

            for (int i = 0; i < count; i++)
            {
                // The shared buffer is cleared first so the previous sender's name cannot remain
                // in it.
                s_enumerationBuffer.Clear();
                if (spout_get_sender_name(i, s_enumerationBuffer, s_enumerationBuffer.Capacity) != 0)
                {
                    string rawName = s_enumerationBuffer.ToString();
                    if (string.IsNullOrWhiteSpace(rawName))
                        continue;

                    AvailableTextureServer server = CreateAvailableServer(rawName);
                    RememberNativeSenderName(server.AppName, server.ServerName, rawName);
                    result.Add(server);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Both branches leave the app name empty and keep the untrimmed raw name as the third
    /// argument.
    /// </summary>
    private static AvailableTextureServer CreateAvailableServer(string rawName)
    {
        string trimmed = rawName.Trim();
        if (trimmed.StartsWith(DisplayNameSeparator, StringComparison.Ordinal))
        {
            string serverName = trimmed[DisplayNameSeparator.Length..].Trim();
            return new AvailableTextureServer(string.Empty, serverName, rawName);
        }

        return new AvailableTextureServer(string.Empty, trimmed, rawName);
    }

    /// <summary>
    /// A remembered raw name takes priority. Otherwise a name is built, for example app "Studio"
    /// and server "Main" give "Studio - Main", and a blank app gives just the server name.
    /// </summary>
    private static string ResolveNativeSenderName(string appName, string serverName)
    {
        if (s_nativeSenderNames.TryGetValue((appName, serverName), out string? rawName))
            return rawName;

        return string.IsNullOrWhiteSpace(appName)
            ? serverName
            : appName + DisplayNameSeparator + serverName;
    }

    /// <summary>
    /// Trims the inputs and treats null as empty, then removes duplicate candidates by ordinal
    /// comparison while keeping the first-seen order.
    /// </summary>
    private static IEnumerable<string> GetNativeSenderNameCandidates(string appName, string serverName)
    {
        string normalizedAppName = appName?.Trim() ?? string.Empty;
        string normalizedServerName = serverName?.Trim() ?? string.Empty;
        string primaryName = ResolveNativeSenderName(normalizedAppName, normalizedServerName);
        var seen = new HashSet<string>(StringComparer.Ordinal);

        foreach (string candidate in BuildCandidates(primaryName, normalizedAppName, normalizedServerName))
        {
            if (seen.Add(candidate))
                yield return candidate;
        }
    }

    /// <summary>
    /// A blank primary name yields a single empty candidate. Otherwise the primary comes first, and
    /// the bare server name follows only when there is no app name and it differs from the primary.
    /// </summary>
    private static IEnumerable<string> BuildCandidates(string primaryName, string appName, string serverName)
    {
        if (string.IsNullOrWhiteSpace(primaryName))
        {
            yield return string.Empty;
            yield break;
        }

        yield return primaryName;

        if (string.IsNullOrWhiteSpace(appName) &&
            !string.Equals(serverName, primaryName, StringComparison.Ordinal))
        {
            yield return serverName;
        }
    }

    /// <summary>
    /// Blank names count as known. The remembered map is checked before any native enumeration.
    /// During enumeration each name read is remembered, and the loop stops at the first match, so
    /// senders after the match are not recorded in that pass.
    /// </summary>
    private static bool IsKnownNativeSenderName(string nativeSenderName)
    {
        if (string.IsNullOrWhiteSpace(nativeSenderName))
            return true;

        if (IsRememberedNativeSenderName(nativeSenderName))
            return true;

        int count = spout_get_sender_count();
        for (int i = 0; i < count; i++)
        {
            s_enumerationBuffer.Clear();
            if (spout_get_sender_name(i, s_enumerationBuffer, s_enumerationBuffer.Capacity) == 0)
                continue;

            string rawName = s_enumerationBuffer.ToString();
            if (string.IsNullOrWhiteSpace(rawName))
                continue;

            AvailableTextureServer server = CreateAvailableServer(rawName);
            RememberNativeSenderName(server.AppName, server.ServerName, rawName);
            if (string.Equals(rawName, nativeSenderName, StringComparison.Ordinal))
                return true;
        }

        return false;
    }

    /// <summary>
    /// A linear scan over the values is needed because the map is keyed by the (app, server) pair,
    /// not by raw name.
    /// </summary>
    private static bool IsRememberedNativeSenderName(string nativeSenderName)
    {
        foreach (string rawName in s_nativeSenderNames.Values)
        {
            if (string.Equals(rawName, nativeSenderName, StringComparison.Ordinal))
                return true;
        }

        return false;
    }

    /// <summary>
    /// A later sighting of the same pair replaces the earlier raw name.
    /// </summary>
    private static void RememberNativeSenderName(string appName, string serverName, string rawName)
    {
        s_nativeSenderNames[(appName, serverName)] = rawName;
    }
}
