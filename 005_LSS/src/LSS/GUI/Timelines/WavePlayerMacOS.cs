using LSS;
using PortAudioSharp;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace LSS.GUI.Timelines;
/// <summary>
/// WavePlayer class for macOS. This class uses PortAudio to play audio and manage latency.
/// </summary>
public class WavePlayerMacOS : IWavePlayer
{
    /// <summary>
    /// Only one player feeds the static PortAudio callback; starting another player disposes the
    /// previous one.
    /// </summary>
    static WavePlayerMacOS? currentPlayer = null;

    WavePlayerMacOSStream? inputStream = null;
    PortAudioSharp.Stream? paStream = null;
    int latencyMs;

    /// <summary>
    /// Divisor for the default buffer size: rate / 20 gives 50 ms worth of frames.
    /// </summary>
    const int samplesPerSecond = 20;
    uint sampleRate = 0;
    uint framesPerBuffer = 0;
    short[]? outSamplesInt16 = null;
    byte[]? wSampleBytes = null;
    int frame = 0;

    bool isPlaying = false;
    string lastFilePath = "";

    /// <summary>
    /// latencyMs of 0 or less opens the stream with a default buffer size.
    /// </summary>
    public WavePlayerMacOS(int latencyMs)
    {
        this.latencyMs = latencyMs;
    }

    public bool IsOpened => paStream is not null;
    public bool IsPlaying => isPlaying;
    public int LatencyMs
    {
        get => latencyMs;
        set
        {
            if (latencyMs == value)
                return;

            latencyMs = value;
			// Buffer size and suggested latency are fixed when the stream opens, so a change
			// reopens the file and resumes playing if it was.
			if(IsOpened)
            {
                if (lastFilePath != "")
                {
                    bool isCurrentlyPlaying = IsPlaying;
                    Stop();
                    Close();
                    this.Open(lastFilePath);
                    if (isCurrentlyPlaying)
                    {
                        Play();
                    }
                }
            }
        }
    }
    public static int DefaultLatencyMs => 50;

    public void Dispose()
    {
        Stop();
        Close();
    }

    public bool Open(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return false;
        }

        lastFilePath = filePath;

        // Create and initialize the audio stream from the provided file path
        inputStream = new WavePlayerMacOSStream();
        if (!inputStream.Open(filePath))
        {
            inputStream = null;
            return false;
        }

        // Initialize PortAudio
        PortAudioSharp.PortAudio.Initialize();

        // Retrieve the WAV file info (sample rate, channel count, bit depth, etc.)
        WaveFileInfo wavInfo = inputStream.WavInfo;
        sampleRate = wavInfo.jsg;
        framesPerBuffer = CalculateFramesPerBuffer(wavInfo.jsg);

        // Pre-allocate callback buffers based on chosen framesPerBuffer
        AllocateCallbackBuffers(framesPerBuffer, wavInfo);

        // Configure PortAudio stream parameters
        var streamParameters = new StreamParameters
        {
            device = PortAudioSharp.PortAudio.DefaultOutputDevice,
            channelCount = wavInfo.jsf,
            sampleFormat = GetPortAudioSampleFormat(wavInfo.jsj),
            suggestedLatency = GetSuggestedLatencySeconds(wavInfo.jsg),
            hostApiSpecificStreamInfo = nint.Zero
        };

        // Create output stream with user-chosen buffer size
        paStream = new PortAudioSharp.Stream(
            inParams: null,
            outParams: streamParameters,
            sampleRate: wavInfo.jsg,
            framesPerBuffer: framesPerBuffer,
            streamFlags: StreamFlags.NoFlag,
            callback: MusicCallback,
            userData: nint.Zero
        );

        return true;
    }

    private uint CalculateFramesPerBuffer(uint sampleRate)
    {
        // If latencyMs <= 0, fallback to a sensible default (e.g., ~50ms).
        if (latencyMs <= 0)
        {
            // e.g. 50 ms default
            return sampleRate / samplesPerSecond;
        }

        // Convert latencyMs -> frames:
        // frames = (sampleRate * latencyMs) / 1000
        double desiredFrames = sampleRate * (double)latencyMs / 1000.0;
        if (desiredFrames < 1) desiredFrames = 1;
        // Clamps to between one frame and one second of frames.
        if (desiredFrames > sampleRate) desiredFrames = sampleRate; // clamp if needed
        return (uint)desiredFrames;
    }

    private double GetSuggestedLatencySeconds(uint sampleRate)
    {
        // If user gave us a positive latencyMs, we can directly tell PortAudio how to size buffers.
        // Typically, "suggestedLatency" is measured in seconds, so ...
        //   PLUS we also chose framesPerBuffer to match ~ latencyMs.
        if (latencyMs > 0)
        {
            double frameCountPerLatency = (double)framesPerBuffer; // that's already ~ latencyMs * sampleRate / 1000
            return frameCountPerLatency / sampleRate;
        }

        // Otherwise, let PortAudio handle it with 0.0 suggestion:
        return 0.0;
    }

    /// Allocate the small buffers used in the callback based on chosen framesPerBuffer.
    private void AllocateCallbackBuffers(uint framesPerBuffer, WaveFileInfo wavInfo)
    {
        // totalSamples = framesPerBuffer * channels
        int totalSamples = checked((int)framesPerBuffer * wavInfo.jsf);

        // If these arrays are null or smaller, allocate
        if (outSamplesInt16 == null || outSamplesInt16.Length != totalSamples)
        {
            outSamplesInt16 = new short[totalSamples];
        }
        // Sized to one whole frame of all channels, matching each per-frame copy in the callback.
        int bytesPerSample = wavInfo.jsi; // bytes per sample frame -> (channels * bits_per_sample/8)
        if (wSampleBytes == null || wSampleBytes.Length != bytesPerSample)
        {
            wSampleBytes = new byte[bytesPerSample];
        }
    }

    private static StreamCallbackResult MusicCallback(
        nint input,
        nint output,
        uint framesPerBuffer,
        ref StreamCallbackTimeInfo timeInfo,
        StreamCallbackFlags statusFlags,
        nint localUserData)
    {

        if (currentPlayer is null)
            return StreamCallbackResult.Complete;

        // The captured reference is the one locked and released, even if currentPlayer is
        // reassigned meanwhile.
        var lockedPlayer = currentPlayer;
        bool lockTaken = false;
        try
        {
            Monitor.Enter(lockedPlayer, ref lockTaken);
            var wavInfo = currentPlayer.inputStream!.WavInfo;

            // Retrieve the number of channels and bits per sample from the wav info struct
            int channelCount = wavInfo.jsf;
            int bytesPerSample = wavInfo.jsi;

            // Retrieve our preallocated buffers from the 'currentPlayer'
            var outSamplesInt16 = currentPlayer.outSamplesInt16;
            var wSampleBytes = currentPlayer.wSampleBytes;

            if (outSamplesInt16 is null || wSampleBytes is null)
            {
                return StreamCallbackResult.Complete;
            }

            // Index into the output buffer; each frame has channelCount samples
            int outIndex = 0;

            // If we haven't started playing or we've hit the end of the stream, fill with silence
            if (!currentPlayer.isPlaying
                || currentPlayer.inputStream.Buffer!.Length <= 44 + (int)((currentPlayer.frame + 1) * framesPerBuffer * bytesPerSample) - 1)
            {
                var count = (int)framesPerBuffer * channelCount;
                for (int i = 0; i < count; i++)
                {
                    outSamplesInt16[i] = 0;
                }

                Marshal.Copy(outSamplesInt16, 0, output, count);

                return StreamCallbackResult.Continue;
            }

            // Calculate the byte offset into the WAV data for the current position
            int wavBufferIndex = 44 + (int)(currentPlayer.frame * framesPerBuffer * bytesPerSample);

            for (uint j = 0; j < framesPerBuffer; j++)
            {
                // Copy one sample's worth of bytes into wSample; jsi corresponds to bytes per sample
                Buffer.BlockCopy(currentPlayer.inputStream.Buffer, wavBufferIndex, wSampleBytes, 0, wavInfo.jsi);

                // Convert those bytes to 16-bit samples and store them in the output buffer
                for (int i = 0; i < channelCount; i++)
                {
                    // Read 16-bit from our byte buffer
                    short sampleInt16 = BitConverter.ToInt16(wSampleBytes, i * channelCount);

                    // Halve the amplitude
                    outSamplesInt16[outIndex++] = (short)(sampleInt16 / 2);
                }

                // Move ahead to the next sample in the WAV data
                wavBufferIndex += bytesPerSample;
            }

            // Advance our playback pointer by one frame
            currentPlayer.frame++;
            Marshal.Copy(outSamplesInt16, 0, output, (int)framesPerBuffer * channelCount);
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(lockedPlayer);
        }

        return StreamCallbackResult.Continue;
    }

    public void Play()
    {
        if (isPlaying)
        {
            Stop();
        }
        // Always restarts at the beginning of the data.
        frame = 0;
        isPlaying = true;

        if (currentPlayer != this)
        {
            if (currentPlayer != null)
            {
                currentPlayer.Stop();
                currentPlayer.Deactivate();
                currentPlayer.Dispose();
            }
            currentPlayer = this;
            this.Activate();
        }
    }

    public void PlayFrom(long timeMS)
    {
        if (isPlaying)
        {
            Stop();
        }

        if (framesPerBuffer == 0 || sampleRate == 0)
        {
            frame = 0;
        }
        else
        {
            // Convert time in ms to an absolute sample index
            long sampleIndex = (timeMS * sampleRate) / 1000L;
            // Convert this sample index back to a "frame" count
            long startFrame = sampleIndex / framesPerBuffer;
            // Ensure it's not negative
            if (startFrame < 0)
                startFrame = 0;

            frame = (int)startFrame;
        }

        isPlaying = true;

        // Handle switching from another active player
        if (currentPlayer != this)
        {
            if (currentPlayer is not null)
            {
                currentPlayer.Stop();
                currentPlayer.Deactivate();
                currentPlayer.Dispose();
            }
            currentPlayer = this;
            this.Activate();
        }
    }

    public void Stop()
    {
        if (!isPlaying)
        {
            return;
        }

        this.frame = 0;
        this.isPlaying = false;
    }

    public void Activate()
    {
        this.paStream!.Start();
    }
    public void Deactivate()
    {
        if (this.inputStream is null)
            return;

        this.frame = 0;
        this.isPlaying = false;
        this.paStream!.Stop();
    }

    public void Close()
    {
        if (this.inputStream is null)
            return;

        this.frame = 0;
        this.sampleRate = 0;
        this.isPlaying = false;
        // PortAudio is terminated on every close and initialized again on each Open.
        paStream!.Close();

        PortAudioSharp.PortAudio.Terminate();

        this.inputStream.Dispose();

        this.paStream = null;
        this.inputStream = null;
        this.outSamplesInt16 = null;
        this.wSampleBytes = null;
        this.framesPerBuffer = 0;
    }

    static SampleFormat GetPortAudioSampleFormat(ushort bps)
    {
        switch (bps)
        {
            case 8:
                return SampleFormat.Int8;
            case 16:
                return SampleFormat.Int16;
            case 32:
                return SampleFormat.Int32;
            default:
                throw new ArgumentException($"Unsupported bits per sample: {bps}");
        }
    }
}
