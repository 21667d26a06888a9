/*
 * Acts as a process-wide entry point for texture sharing. It holds a processing mode and a GPU
 * frame buffer count in volatile static fields, and it builds publishers, receivers, phase-locked
 * readers and server lists for Syphon on macOS or Spout on Windows. Each factory checks the OS at
 * call time and throws PlatformNotSupportedException on other platforms.
 */
using System;
using System.Collections.Generic;
using Spectra.Capture.TextureShare.macOS;
using Spectra.Capture.TextureShare.Windows;

namespace Spectra.Capture.TextureShare
{
    /// <summary>
    /// Provides a cross-platform factory for sender and receiver objects backed by
    /// Syphon (macOS) or Spout (Windows).
    /// </summary>
    public static class TextureShare
    {
        /// <summary>
        /// The mode is stored as an int so it can use Volatile.Read and Volatile.Write. The setters
        /// validate before storing, so both fields only ever hold a defined mode and a count of at
        /// least 1.
        /// </summary>
        private static int s_mode = (int)TextureShareProcessingMode.Cpu;
        private static int s_gpuFrameBufferCount = 1;

        public static TextureShareProcessingMode Mode
        {
            get => (TextureShareProcessingMode)System.Threading.Volatile.Read(ref s_mode);
            set
            {
                // This rejects numeric casts such as (TextureShareProcessingMode)5, which the enum
                // type alone would accept.
                if (!IsValidMode(value))
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Unsupported texture share processing mode.");

                System.Threading.Volatile.Write(ref s_mode, (int)value);
            }
        }

        public static int GpuFrameBufferCount
        {
            get => System.Threading.Volatile.Read(ref s_gpuFrameBufferCount);
            set
            {
                // Zero or negative counts throw, and the stored value is left unchanged.
                if (value < 1)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "GPU frame buffer count must be at least 1.");

                System.Threading.Volatile.Write(ref s_gpuFrameBufferCount, value);
            }
        }

        /// <summary>
        /// Creates a platform-specific texture sender.
        /// </summary>
        public static ITexturePublisher CreatePublisher()
        {
            if (OperatingSystem.IsMacOS())
                return new SyphonPublisher();

            if (OperatingSystem.IsWindows())
                return new SpoutPublisher();

            throw new PlatformNotSupportedException("Texture sharing is not supported on this platform.");
        }

        /// <summary>
        /// Creates a platform-specific texture receiver.
        /// </summary>
        public static ITextureReceiver CreateReceiver()
        {
            if (OperatingSystem.IsMacOS())
                return new SyphonReceiver();

            if (OperatingSystem.IsWindows())
                return new SpoutReceiver();

            throw new PlatformNotSupportedException("Texture sharing is not supported on this platform.");
        }

        /// <summary>
        /// Creates a phase-locked reader over a platform-specific texture receiver.
        /// </summary>
        public static IPhaseLockedTextureReader CreatePhaseLockedReader()
        {
            // The reader wraps a receiver made by CreateReceiver, so it has the same platform rule
            // and exception.
            return new PhaseLockedTextureReader(CreateReceiver());
        }

        /// <summary>
        /// Returns the list of texture-sharing servers currently available for consumption.
        /// </summary>
        public static IReadOnlyList<AvailableTextureServer> GetAvailableServers()
        {
            if (OperatingSystem.IsMacOS())
                return SyphonClientBridge.GetAvailableServers();

            if (OperatingSystem.IsWindows())
                return SpoutClientBridge.GetAvailableServers();

            throw new PlatformNotSupportedException("Texture sharing is not supported on this platform.");
        }

        /// <summary>
        /// This reads the same field as the Mode getter. Internal code reads it once and keeps the
        /// value, so a change made later by another thread does not affect that value partway
        /// through.
        /// </summary>
        internal static TextureShareProcessingMode SnapshotMode()
        {
            return (TextureShareProcessingMode)System.Threading.Volatile.Read(ref s_mode);
        }

        internal static int SnapshotGpuFrameBufferCount()
        {
            return System.Threading.Volatile.Read(ref s_gpuFrameBufferCount);
        }

        private static bool IsValidMode(TextureShareProcessingMode mode)
        {
            // Only Cpu and Gpu pass; any other value, including an undefined cast, is rejected.
            return mode is TextureShareProcessingMode.Cpu or TextureShareProcessingMode.Gpu;
        }
    }
}
