/*
 * Command that changes playback rate by pausing, setting the rate, then playing. Playback always
 * ends up running, even if it was paused before.
 */
namespace FenbeRa.Video;

public class SetRate : VHCommand
{
    private double _rate = 1;

    public SetRate(uint videoID, double rate) : base(videoID)
    {
        _rate = rate;
    }

    internal override void Execute(VideoContext vhReferences)
    {
        VideoPlayer videoObject = GetVHObjectFromReference(vhReferences);

        videoObject.ClockPause();
        videoObject.ClockSetRate(_rate);
        videoObject.ClockPlay();
    }
}
