using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Spectra.Capture.TextureShare;
using Xunit;

namespace LSS4.Tests.Spectra;

public class PhaseLockedTextureReaderTests
{
    /// <summary>
    /// A 30 fps sender of 4x2 frames whose red channel is the frame number; a copy returns 1 only
    /// for a frame not copied before.
    /// </summary>
    private sealed class ThirtyFpsSender : ITextureReceiver
    {
        private readonly long _start = Stopwatch.GetTimestamp();
        private long _lastCopied = -1;

        public event Action? OnFrameAvailable { add { } remove { } }
        public event Action? OnConnectionChanged { add { } remove { } }
        public bool Start(string appName, string serverName) => true;
        public bool IsConnected => true;
        public double SourceFps => 30;
        public double ReportedSourceFps => 30;
        public TextureSourceFpsOrigin SourceFpsOrigin => TextureSourceFpsOrigin.NativeTelemetry;
        public long SourceFrameNumber => (Stopwatch.GetTimestamp() - _start) * 30 / Stopwatch.Frequency;

        public int CopyFrameRgba(nint data, int dataLength, out int width, out int height)
        {
            width = 4;
            height = 2;
            if (data == 0 || dataLength < 32) return -1;
            var frame = SourceFrameNumber;
            if (frame == _lastCopied) return 0;
            _lastCopied = frame;
            var pixels = new byte[32];
            for (var i = 0; i < 32; i += 4)
            {
                pixels[i] = (byte)frame;
                pixels[i + 1] = 10;
                pixels[i + 2] = 20;
                pixels[i + 3] = 255;
            }
            Marshal.Copy(pixels, 0, data, 32);
            return 1;
        }

        public int CopyFrameRgbaDownscaled(nint destData, int destLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight) =>
            throw new NotSupportedException();

        public IReadOnlyList<AvailableTextureServer> GetAvailableServers() => Array.Empty<AvailableTextureServer>();
        public void Stop() { }
        public void Dispose() { }
    }

    [Fact]
    public void BufferedSenderFramesAreSampledAtAPresentationTime()
    {
        using var reader = new PhaseLockedTextureReader(new ThirtyFpsSender());
        var points = new[] { new SamplePoint(1, 1), new SamplePoint(4, 0) };
        var colors = new PixelColor[2];

        Assert.False(reader.ReadColorsAtTime(points, colors, Stopwatch.GetTimestamp(), out var disabled));
        Assert.Equal(TextureFrameStatus.PhaseLockDisabled, disabled.Status);
        reader.ConfigurePhaseLock(60);
        Assert.True(reader.Start("app", "main"));

        var read = false;
        TextureFrameInfo info = default;
        var deadline = Stopwatch.GetTimestamp() + Stopwatch.Frequency * 5;
        while (!read && Stopwatch.GetTimestamp() < deadline)
        {
            read = reader.ReadColorsAtTime(points, colors, Stopwatch.GetTimestamp(), out info);
            System.Threading.Thread.Sleep(5);
        }

        Assert.True(read, info.Status.ToString());
        Assert.Equal(TextureFrameStatus.Available, info.Status);
        Assert.True(info.IsPhaseLocked);
        Assert.Equal((4, 2), (info.SourceWidth, info.SourceHeight));
        Assert.Equal((10, 20, 255), (colors[0].G, colors[0].B, colors[0].A));
        Assert.Equal((0, 0, 0, 0), (colors[1].R, colors[1].G, colors[1].B, colors[1].A));
        Assert.Equal(4, reader.SenderWidth);
    }
}
