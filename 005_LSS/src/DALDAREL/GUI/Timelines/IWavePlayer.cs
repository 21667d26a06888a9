/*
 * Contract for a disposable audio player that opens a file, plays from the start or from a
 * millisecond offset, and has adjustable latency.
 */
using System;

namespace LSS.GUI.Timelines
{
    public interface IWavePlayer : IDisposable
    {
        bool IsOpened { get; }
        bool IsPlaying { get; }
        int LatencyMs { get; set; }
        bool Open(string filePath);
        void Play();
        void PlayFrom(long timeMS);
        void Stop();
        void Close();
        public static int DefaultLatencyMs { get; }
    }
}
