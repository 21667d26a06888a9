namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// Measure an event duration
    /// </summary>
    public class MeasureDuration
    {
        /// <summary>
        /// Ms in a second
        /// </summary>
        public const long SecondMs = 1000;

        /// <summary>
        /// Ms in a minute
        /// </summary>
        public const long MinuteMs = 60000;

        /// <summary>
        /// Ms in an hour
        /// </summary>
        public const long HourMs = 3600000;

        /// <summary>
        /// Ms in a day
        /// </summary>
        public const long DayMs = 86400000;

        /// <summary>
        /// Ms in a week
        /// </summary>
        public const long WeekMs = 604800000;

        /// <summary>
        /// Microseconds gathered from measure periods that have already been stopped.
        /// </summary>
        long timeUsCount = 0;

        /// <summary>
        /// Zero means "not running". A clock reading of exactly 0 would be mistaken for stopped.
        /// </summary>
        long startTimeUs = 0;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="autostart">Start measure imediately</param>
        public MeasureDuration(bool autostart = true)
        {
            if(autostart)
            {
                StartMeasure();
            }
        }

        /// <summary>
        /// Measured time in ms
        /// </summary>
        public long MeasuredTime
        {
            get
            {
                // Microseconds are divided by 1000, which here happens to be SecondMs: 2,500,000
                // us gives 2500 ms.
                return MeasuredTimeUs / SecondMs;
            }
        }

        /// <summary>
        /// Measured time in us
        /// </summary>
        public long MeasuredTimeUs
        {
            get
            {
                var t = timeUsCount;
                // While running, the time of the current period is added on top of the stopped
                // total.
                if (startTimeUs != 0)
                {
                    t += MiscSystemUtils.CurrentTimeUs - startTimeUs;
                }
                return t;
            }
        }

        /// <summary>
        /// Starts the measure if is was stopped
        /// </summary>
        public void StartMeasure()
        {
            // Calling this again while running throws away the current period without adding it to
            // the total.
            startTimeUs = MiscSystemUtils.CurrentTimeUs;
        }

        /// <summary>
        /// Stops the measure
        /// </summary>
        /// <returns>False if the measure hasn't started</returns>
        public bool StopMeasure()
        {
            if (startTimeUs == 0)
            {
                return false;
            }

            // Each period is added to the total, so a stop followed by a start resumes the count
            // rather than restarting it.
            timeUsCount += MiscSystemUtils.CurrentTimeUs - startTimeUs;
            startTimeUs = 0;
            return true;
        }

        /// <summary>
        /// Cancel any started measuring, start over.
        /// </summary>
        public void Reset()
        {
            timeUsCount = 0;
            startTimeUs = 0;
        }

        /// <summary>
        /// Reset and start automatically
        /// </summary>
        public void ResetAndStart()
        {
            Reset();
            StartMeasure();
        }
    }

}
