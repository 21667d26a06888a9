using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Timers;
using static FenbeRa.SystemUtils.MiscSystemUtils;

namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// Miscellaneous utilities
    /// </summary>
    public class MiscSystemUtils
    {
        /// <summary>
        /// Stopwatch used to compute current time
        /// </summary>
        private static Stopwatch stopwatch;

        /// <summary>
        /// Ticks per microsecond
        /// </summary>
        private static long tickPerUs;

        /// <summary>
        /// Static constructor
        /// </summary>
        static MiscSystemUtils()
        {
            stopwatch = new Stopwatch();
            // Integer division: with a 10 MHz frequency this gives 10 ticks per us. A frequency
            // below 1 MHz would give 0 and make CurrentTimeUs divide by zero.
            tickPerUs = Stopwatch.Frequency / 1000000;
            stopwatch.Start();
        }

        /// <summary>
        /// Current system time in ms
        /// </summary>
        public static long CurrentTimeMs
        {
            get
            {
                // FILETIME counts 100 ns units since 1601, so dividing by 10000 gives milliseconds
                // since 1601 in local time.
                return DateTime.Now.ToFileTime() / 10000;
            }
        }

        /// <summary>
        /// Current time in us
        /// </summary>
        public static long CurrentTimeUs
        {
            get
            {
                // This is time since the class was first used, not wall-clock time, and it is
                // suited only to measuring differences.
                return (stopwatch.ElapsedTicks / tickPerUs);
            }
        }

        /// <summary>
        /// DVoid
        /// </summary>
        public delegate void DVoid();

        /// <summary>
        /// DInt
        /// </summary>
        /// <param name="value"></param>
        public delegate void DInt(int value);

        /// <summary>
        /// DUshort
        /// </summary>
        /// <param name="value"></param>
        public delegate void DUShort(ushort value);

        /// <summary>
        /// Double
        /// </summary>
        /// <param name="value"></param>
        public delegate void DDouble(double value);

        /// <summary>
        /// Float
        /// </summary>
        /// <param name="value"></param>
        public delegate void DFloat(float value);

        /// <summary>
        /// Converts a ms time into a string
        /// </summary>
        /// <param name="timeMs">Time in ms</param>
        /// <returns>A string representation of the time in the form Hour:Min:Sec:Centieme</returns>
        public static string ConvertTimeMsToString(long timeMs)
        {
            // For 3723456 ms the result is "01:02:03:45". Hours are not wrapped at 24, and the
            // last field holds hundredths of a second.
            return (timeMs / MeasureDuration.HourMs).ToString("00") + ":" +
            ((timeMs % MeasureDuration.HourMs) / MeasureDuration.MinuteMs).ToString("00") + ":" +
            ((timeMs % MeasureDuration.MinuteMs) / MeasureDuration.SecondMs).ToString("00") + ":" +
            ((timeMs % MeasureDuration.SecondMs) / 10).ToString("00");
        }
    }
}
