/*
 * Counts frames and estimates frames per second over windows of at least one second. One lock
 * guards every field, so RecordFrame can run on a producer thread while Fps and FrameNumber are
 * read on another.
 */
using System;

namespace Spectra.Capture.TextureShare
{
    internal sealed class SourceFrameRateCounter
    {
        private readonly object _lock = new();
        private readonly TimeSpan _window = TimeSpan.FromSeconds(1);

        /// <summary>
        /// A value of -1 means no frame has been recorded yet. The first RecordFrame sets it to 0,
        /// and each later call adds one.
        /// </summary>
        private long _frameNumber = -1;
        private long _windowFrames;
        private long _windowStartTicks;
        private double _fps;
        public double Fps
        {
            get
            {
                lock (_lock) return _fps;
            }
        }

        public long FrameNumber
        {
            get
            {
                lock (_lock) return _frameNumber;
            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                _frameNumber = -1;
                _windowFrames = 0;
                _windowStartTicks = 0;
                _fps = 0;
            }
        }

        public void RecordFrame()
        {
            var now = DateTime.UtcNow.Ticks;

            lock (_lock)
            {
                // Zero ticks marks a window that has not started, so the first frame after
                // construction or Reset opens the window.
                if (_windowStartTicks == 0)
                    _windowStartTicks = now;

                _frameNumber = _frameNumber < 0 ? 0 : _frameNumber + 1;
                _windowFrames++;

                var duration = now - _windowStartTicks;
                // Fps stays at its last value, or 0 before the first window closes, until the
                // window spans a second. For example, 61 frames over 1.02 s gives about 59.8 fps,
                // and then the count restarts at zero from now.
                if (duration < _window.Ticks)
                    return;

                var elapsedSeconds = duration / (double)TimeSpan.TicksPerSecond;
                _fps = _windowFrames / Math.Max(elapsedSeconds, double.Epsilon);
                _windowFrames = 0;
                _windowStartTicks = now;
            }
        }
    }
}
