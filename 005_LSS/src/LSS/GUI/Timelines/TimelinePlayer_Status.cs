/*
 * Timeline player states: stopped, playing, paused or sample playback, with Stop as zero.
 */
namespace LSS.GUI.Timelines
{
    public enum TimelinePlayer_Status
    {
        Stop = 0,
        Play = 1,
        Pause = 2,
        Sample_Play = 3,
    }
}
