/*
 * Builds a peak envelope of a 16-bit WAV file and draws it with SkiaSharp as a filled waveform
 * mirrored around the vertical centre. Initialize reads the file once. It reduces each block of
 * wavInfo.jsi * wavInfo.jsg bytes to samplesPerSecond peak values and stores them in
 * pApproxSamples. DrawWaveBackground remembers the requested size, time range and color, and calls
 * UpdateTexture only when one of them changes. UpdateTexture maps the visible range of
 * pApproxSamples onto pixel columns and renders a bitmap that later draws reuse. Close discards
 * both the envelope and the bitmap.
 */
using FenbeRa.Performance;
using SkiaSharp;
using System;
using System.IO;

namespace LSS.GUI.Timelines;

public class WaveDisplay
{
    /// <summary>
    /// Peak entries per block. The constructor sets it to 1000, and UpdateTexture turns
    /// milliseconds into indexes as ms / 1000 * samplesPerSecond, so one entry matches one
    /// millisecond.
    /// </summary>
    private int samplesPerSecond = -1;
    private WaveFileInfo wavInfo;
    /// <summary>
    /// Peak magnitudes, samplesPerSecond entries per block; numOfApproxSamples holds the count and
    /// is 0 while nothing is loaded.
    /// </summary>
    private ushort[] pApproxSamples;
    private uint numOfApproxSamples;
    private SKBitmap? texture;
    private int width;
    private int height;
    private long drawFromMs = -1;
    private long drawLengthMs = -1;
    private ColorRGBW waveColor = ColorRGBWs.White;

    public WaveDisplay()
    {
        samplesPerSecond = 1000;
        pApproxSamples = null!;
        numOfApproxSamples = 0;
        width = 0;
        height = 0;
        drawFromMs = 0;
        drawLengthMs = 0;
    }

    public long Duration
    {
        get
        {
            // Guards the division below; a zero header field gives a duration of 0.
            if (wavInfo.jsi * wavInfo.jsg == 0)
                return 0;

            // Counts whole blocks: wavInfo.jsa 88200 with jsi 4 and jsg 11025 gives 88200 / 44100
            // = 2 blocks, returned as 2000.
            var numOfFullSamples = (int)(wavInfo.jsa / (wavInfo.jsi * wavInfo.jsg));
            return numOfFullSamples * 1000;
        }
    }

    public bool Initialize(string fileName)
    {
        bool result;
        FileStream fp;
        uint samples, bufferLen;

        // Drops any previous envelope first, so a failure below leaves the display uninitialized.
        Close();

        if (fileName == "")
            return false;

        if (!FileHeaderReader.TryReadHeader(out wavInfo, fileName))
            return false;

        try
        {
            using (fp = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // Skips the first 44 bytes of the file before reading block data.
                fp.Seek(44, SeekOrigin.Begin);

                if (wavInfo.jsg == 0 || wavInfo.jsi == 0)
                {
                    return false;
                }

                samples = (uint)(wavInfo.jsa / (wavInfo.jsi * wavInfo.jsg));

                switch (wavInfo.jsj)
                {
                    case 16:
                        bufferLen = wavInfo.jsi * wavInfo.jsg;
                        numOfApproxSamples = (uint)(samples * samplesPerSecond);
                        if (numOfApproxSamples == 0)
                        {
                            return false;
                        }

                        pApproxSamples = new ushort[samples * samplesPerSecond];
                        Array.Clear(pApproxSamples, 0, (int)numOfApproxSamples);
                        // Readings per entry. When wavInfo.jsg is below samplesPerSecond this is
                        // 0, and every entry stays 0.
                        uint step = (uint)wavInfo.jsg / (uint)samplesPerSecond;
                        uint startPos;
                        uint offset = 0;
                        float normalPercent = 0;
                        ushort nB1 = 0;
                        byte[] convBuffer = new byte[2];
                        ushort nBMax = 0;
                        var pWav = new byte[bufferLen];

                        for (var i = 0; i < samples; i++)
                        {
                            fp.Read(pWav, 0, (int)bufferLen);

                            for (uint k = 0; k < samplesPerSecond; k++)
                            {
                                normalPercent = (float)k / samplesPerSecond;
                                // Entry k starts at reading k / samplesPerSecond of the block.
                                // Readings lie wavInfo.jsi bytes apart, and only the first two
                                // bytes of each are used.
                                startPos = (uint)(normalPercent * wavInfo.jsg);

                                nBMax = 0;
                                for (uint j = 0; j < step; j++)
                                {
                                    Buffer.BlockCopy(pWav, (int)(startPos + j) * wavInfo.jsi, convBuffer, 0, 2);
                                    nB1 = BitConverter.ToUInt16(convBuffer);
                                    // Folds the value into a magnitude: 0x0100 stays 0x0100,
                                    // 0xFFFF becomes 1 and 0x8001 becomes 0x7FFF, so peaks lie in
                                    // 0..0x8000.
                                    nB1 = nB1 <= 0x8000 ? nB1 : (ushort)(0x10000 - nB1);
                                    nBMax = Math.Max(nBMax, nB1);
                                }

                                pApproxSamples[offset++] = nBMax;
                            }
                        }
                        break;
                    default:
                        return false;
                }
            }

            result = true;
        }
        catch (Exception ex)
        {
            // Any read or allocation error is printed and reported as false instead of being
            // thrown.
            Console.WriteLine("Error processing audio file: " + ex.Message);
            result = false;
        }

        return result;
    }

    public bool IsInitialized()
    {
        return numOfApproxSamples != 0;
    }

    public void Close()
    {
        if (numOfApproxSamples != 0)
        {
            numOfApproxSamples = 0;
            pApproxSamples = null!;
        }

        texture = null;
    }

    private void UpdateTexture()
    {
        // A zero-size target drops the bitmap, and DrawWaveBackground then draws nothing.
        if (this.width == 0 || this.height == 0)
        {
            this.texture = null;
            return;
        }

        int halfHeight = this.height / 2;
        // Entries per pixel column: drawLengthMs 4000 across width 800 gives 4000 / 800 = 5.
        float step = (drawLengthMs / 1000.0f * samplesPerSecond) / width;
        int from = 0, to = 0;
        int startIndex = (int)(this.drawFromMs / 1000.0f * samplesPerSecond);
        int max = 0, value = 0;

        // A negative start is clamped to 0 for reading, while column ends are still measured from
        // startIndex.
        from = startIndex >= 0 ? startIndex : 0;

        this.texture = new SKBitmap(width, height);
        using var canvas = new SKCanvas(texture);

        SKPoint[] points = new SKPoint[width * 2];
        for (int i = 0; i < width; ++i)
        {
            to = startIndex + (int)((i + 1) * step);
            // Column i takes the maximum of entries from..to-1; columns whose range ends past the
            // data get the minimum height of 1.
            if (to < numOfApproxSamples)
            {
                max = pApproxSamples[from];
                for (int s = from + 1; s < to; ++s)
                {
                    if (max < pApproxSamples[s])
                        max = pApproxSamples[s];
                }
                // Scales the peak to half the height: 0x4000 with height 100 gives 0.5 * 50 = 25
                // pixels above and below the centre.
                value = (int)(max / (float)0x8000 * halfHeight);
                if (value < 1)
                    value = 1;
            }
            else
                value = 1;

            points[i] = new SKPoint(i, halfHeight - value);
            // The top edge fills the array left to right and the bottom edge fills it backwards
            // from the end, so the points trace one closed outline.
            points[2 * width - i - 1] = new SKPoint(i, halfHeight + value);
            from = to >= 0 ? to : 0;
        }

        var path = new SKPath();
        path.MoveTo(points[0]);
        for (int i = 1; i < points.Length; i++)
        {
            path.LineTo(points[i]);
        }
        path.Close();

        using var paint = new SKPaint
        {
            Color = new SKColor(waveColor.R, waveColor.G, waveColor.B, waveColor.A),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        canvas.DrawPath(path, paint);
    }

    public void DrawWaveBackground(SKCanvas canvas, long drawFromMs, long drawLengthMs, int x, int y, int width, int height)
    {
        // Rebuilds the bitmap only when the size, time range or application wave color differ from
        // the last call; otherwise the cached bitmap is reused.
        if (this.width != width || this.height != height
            || this.drawFromMs != drawFromMs || this.drawLengthMs != drawLengthMs
            || waveColor != ApplicationController.GetInstance().Context.WaveColor)
        {
            this.width = width;
            this.height = height;
            this.drawFromMs = drawFromMs;
            this.drawLengthMs = drawLengthMs;
            this.waveColor = ApplicationController.GetInstance().Context.WaveColor;
            UpdateTexture();
        }

        if (texture is null)
        {
            return;
        }

        using (var paint = new SKPaint())
        {
            // The bitmap was built at width by height, so it fills the target rectangle one to
            // one.
            canvas.DrawBitmap(texture, new SKRect(x, y, x + width, y + height), paint);
        }
    }

    public void DrawWaveForeground(SKCanvas canvas, long drawFromMs, long drawLengthMs, int x, int y, int width, int height)
    {
    }
}
