// Stand-in for PortAudioSharp (PortAudio, Stream and their parameters), written from the program's callers.
// No audio device is present here: the default output device is "none", and opening a stream fails, as
// PortAudio does with no device.
using System;

namespace PortAudioSharp
{
    public static class PortAudio
    {
        /// <summary>PortAudio's number for "no device".</summary>
        private const int NoDevice = -1;

        public static void Initialize()
        {
        }

        public static void Terminate()
        {
        }

        public static int DefaultOutputDevice => NoDevice;
    }

    public enum SampleFormat : uint
    {
        Int32,
        Int16,
        Int8
    }

    [Flags]
    public enum StreamFlags : uint
    {
        NoFlag = 0
    }

    [Flags]
    public enum StreamCallbackFlags : uint
    {
        None = 0
    }

    public enum StreamCallbackResult
    {
        Continue = 0,
        Complete = 1
    }

    public struct StreamParameters
    {
        public int device;
        public int channelCount;
        public SampleFormat sampleFormat;
        public double suggestedLatency;
        public IntPtr hostApiSpecificStreamInfo;
    }

    public struct StreamCallbackTimeInfo
    {
    }

    public class Stream : IDisposable
    {
        public delegate StreamCallbackResult Callback(IntPtr input, IntPtr output, uint frameCount,
            ref StreamCallbackTimeInfo timeInfo, StreamCallbackFlags statusFlags, IntPtr userDataPtr);

        /// <summary>Opens a stream on the given devices; there is no device here, so it always fails.</summary>
        public Stream(StreamParameters? inParams, StreamParameters? outParams, double sampleRate, uint framesPerBuffer,
            StreamFlags streamFlags, Callback callback, IntPtr userData)
        {
            throw new InvalidOperationException("PortAudio: invalid device; no audio device is present");
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
