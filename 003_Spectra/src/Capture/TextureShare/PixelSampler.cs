/*
 * Defines an immutable RGBA byte color and a factory that chooses a pixel sampler by checking the
 * host operating system each time it is called.
 */
using System;
using Spectra.Capture.TextureShare.macOS;
using Spectra.Capture.TextureShare.Windows;

namespace Spectra.Capture.TextureShare
{
    public readonly struct PixelColor
    {
        public PixelColor(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    public static class PixelSampler
    {
        public static IPixelSampler Create()
        {
            if (OperatingSystem.IsMacOS())
                return new SyphonPixelSampler();
            if (OperatingSystem.IsWindows())
                return new SpoutPixelSampler();
            // Platforms other than macOS and Windows get an exception rather than a null sampler,
            // so callers never need a null check.
            throw new PlatformNotSupportedException("Pixel sampling is not supported on this platform.");
        }
    }
}
