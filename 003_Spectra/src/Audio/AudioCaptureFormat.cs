/*
 * Describes a capture stream's format as an immutable record. The constructor checks every numeric
 * argument before it sets any property. So each instance has a positive sample rate, channel count
 * and bit depth, and non-negative durations.
 */
namespace Spectra.Audio;

public sealed record AudioCaptureFormat
{
    /// <summary>
    /// When device period and stream latency are left out, they default to TimeSpan.Zero, which
    /// passes the non-negative checks below.
    /// </summary>
    public AudioCaptureFormat(
        int sampleRate,
        int channelCount,
        AudioSampleEncoding encoding,
        int bitsPerSample,
        TimeSpan bufferDuration,
        TimeSpan devicePeriod = default,
        TimeSpan streamLatency = default)
    {
        // Each failed check throws ArgumentOutOfRangeException naming the rejected parameter, so
        // the caller can tell which value failed.
        if (sampleRate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(sampleRate));
        }

        if (channelCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(channelCount));
        }

        if (bitsPerSample <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(bitsPerSample));
        }

        // A zero buffer duration is accepted, unlike the zero counts above; only a negative
        // duration throws.
        if (bufferDuration < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(bufferDuration));
        }

        if (devicePeriod < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(devicePeriod));
        }

        if (streamLatency < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(streamLatency));
        }

        SampleRate = sampleRate;
        ChannelCount = channelCount;
        Encoding = encoding;
        BitsPerSample = bitsPerSample;
        BufferDuration = bufferDuration;
        DevicePeriod = devicePeriod;
        StreamLatency = streamLatency;
    }

    public int SampleRate { get; }

    public int ChannelCount { get; }

    public AudioSampleEncoding Encoding { get; }

    public int BitsPerSample { get; }

    public TimeSpan BufferDuration { get; }

    public TimeSpan DevicePeriod { get; }

    public TimeSpan StreamLatency { get; }
}
