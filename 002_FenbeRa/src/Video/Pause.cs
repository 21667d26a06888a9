/*
 * Command that pauses the clock of the player for its video ID.
 */
namespace FenbeRa.Video;

public class Pause : VHCommand
{
    public Pause(uint videoID) : base(videoID)
    {
    }

    internal override void Execute(VideoContext vhReferences)
    {
        GetVHObjectFromReference(vhReferences).ClockPause();
    }
}
