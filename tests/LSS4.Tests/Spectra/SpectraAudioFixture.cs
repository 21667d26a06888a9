using System;
using System.IO;
using Spectra.Audio;

namespace LSS4.Tests.Spectra;

/// <summary>Writes short test WAVE files and builds the analysis settings the audio tests share.</summary>
internal static class SpectraAudioFixture
{
    public const int SampleRate = 22050;

    public static readonly AudioFrequencyBand[] Bands =
    {
        new("low", "Low", 20, 250),
        new("mid", "Mid", 250, 2000),
        new("high", "High", 2000, 11000),
    };

    public static AudioAnalysisConfiguration Configuration() => new(
        analysisWindowDuration: TimeSpan.FromMilliseconds(40),
        analysisHopDuration: TimeSpan.FromMilliseconds(10),
        processingBufferDuration: TimeSpan.FromMilliseconds(100),
        frequencyBands: Bands,
        envelopeAttackDuration: TimeSpan.FromMilliseconds(5),
        envelopeReleaseDuration: TimeSpan.FromMilliseconds(100),
        signalThreshold: 0.01,
        onsetMinimumFlux: 0.0005,
        onsetSensitivity: 1.5,
        onsetRefractoryDuration: TimeSpan.FromMilliseconds(100),
        minimumTempoBpm: 60,
        maximumTempoBpm: 180,
        tempoHistoryDuration: TimeSpan.FromSeconds(8),
        minimumTempoIntervals: 3,
        beatPhaseLockTolerance: 0.25,
        waveformSampleCount: 32,
        eventHistoryCapacity: 256);

    public static AudioInputSelection MonoSelection() =>
        new("file", new[] { new AudioChannelSelection(0, 1) }, TimeSpan.FromMilliseconds(10), 2);

    /// <summary>Noise bursts of 20 ms, one every <paramref name="intervalSeconds"/> from <paramref name="firstSeconds"/>.</summary>
    public static float[] Clicks(double seconds, double firstSeconds, double intervalSeconds)
    {
        var samples = new float[(int)(seconds * SampleRate)];
        var random = new Random(7);
        var burst = (int)(0.02 * SampleRate);
        for (var start = firstSeconds; start < seconds; start += intervalSeconds)
        {
            var first = (int)(start * SampleRate);
            for (var i = 0; i < burst && first + i < samples.Length; i++)
                samples[first + i] = (float)((random.NextDouble() * 2 - 1) * 0.8 * (1 - i / (double)burst));
        }
        return samples;
    }

    public static float[] Tone(double seconds, double frequencyHz, double amplitude)
    {
        var samples = new float[(int)(seconds * SampleRate)];
        for (var i = 0; i < samples.Length; i++)
            samples[i] = (float)(amplitude * Math.Sin(2 * Math.PI * frequencyHz * i / SampleRate));
        return samples;
    }

    /// <summary>Writes mono 16-bit PCM.</summary>
    public static void WriteWav(string path, float[] samples)
    {
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write("RIFF"u8.ToArray());
        writer.Write(36 + samples.Length * 2);
        writer.Write("WAVEfmt "u8.ToArray());
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(SampleRate);
        writer.Write(SampleRate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8.ToArray());
        writer.Write(samples.Length * 2);
        foreach (var sample in samples)
            writer.Write((short)Math.Round(Math.Clamp(sample, -1f, 1f) * 32767));
    }

    /// <summary>
    /// Writes a WAVE file from raw sample bytes; an odd-sized LIST chunk can be put before the data
    /// to check the chunk padding.
    /// </summary>
    public static void WriteRawWav(string path, ushort formatTag, short channels, short bitsPerSample, byte[] data, bool oddChunkFirst = false)
    {
        using var writer = new BinaryWriter(File.Create(path));
        var blockAlign = (short)(channels * bitsPerSample / 8);
        writer.Write("RIFF"u8.ToArray());
        writer.Write(0);
        writer.Write("WAVEfmt "u8.ToArray());
        writer.Write(16);
        writer.Write(formatTag);
        writer.Write(channels);
        writer.Write(SampleRate);
        writer.Write(SampleRate * blockAlign);
        writer.Write(blockAlign);
        writer.Write(bitsPerSample);
        if (oddChunkFirst)
        {
            writer.Write("LIST"u8.ToArray());
            writer.Write(3);
            writer.Write(new byte[] { 1, 2, 3, 0 });
        }
        writer.Write("data"u8.ToArray());
        writer.Write(data.Length);
        writer.Write(data);
        if (data.Length % 2 == 1)
            writer.Write((byte)0);
    }

    /// <summary>The same sample bytes repeated for <paramref name="frames"/> frames.</summary>
    public static byte[] Repeat(byte[] frame, int frames)
    {
        var data = new byte[frame.Length * frames];
        for (var i = 0; i < frames; i++)
            frame.CopyTo(data, i * frame.Length);
        return data;
    }

    /// <summary>Writes a temporary WAVE file with write, hands its path to use, and deletes it.</summary>
    public static T WithWav<T>(Action<string> write, Func<string, T> use)
    {
        var path = TempPath("test.wav");
        try
        {
            write(path);
            return use(path);
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>The file analysis of a WAVE file holding the samples (16-bit mono).</summary>
    public static AudioFileAnalysisResult Analyze(float[] samples) =>
        WithWav(path => WriteWav(path, samples), path => AudioAnalysis.CreateFileAnalyzer().AnalyzeWaveFile(path, MonoSelection(), Configuration()));

    public static string TempPath(string name) =>
        Path.Combine(Path.GetTempPath(), "lss4-spectra-" + Guid.NewGuid().ToString("N") + "-" + name);
}
