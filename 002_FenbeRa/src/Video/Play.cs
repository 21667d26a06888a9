/*
 * Command that starts the clock of the player for its video ID.
 */
namespace FenbeRa.Video;

public class Play : VHCommand
{
    public Play(uint videoID) : base(videoID)
    {
    }

    internal override void Execute(VideoContext vhReferences)
    {
        GetVHObjectFromReference(vhReferences).ClockPlay();
    }
}
