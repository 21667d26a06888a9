/*
 * Command that seeks a video to a time in milliseconds after clamping it into range.
 */
using FenbeRa.Mathematics;

namespace FenbeRa.Video;

public class SetPosition : VHCommand
{
    private long _timeMS;

    public SetPosition(uint videoID, long timeMS) : base(videoID)
    {
        _timeMS = timeMS;
    }

    internal override void Execute(VideoContext vhReferences)
    {
        VideoPlayer videoObject = GetVHObjectFromReference(vhReferences);
        
        long videoObjectDuration = videoObject.GetDuration();
        long tmpTime = _timeMS;
        
        // The upper bound is the duration times 1000, so a duration of 90 allows up to 90000.
        MathUtils.PutToRange(ref tmpTime, 0, videoObjectDuration*1000);
        
        videoObject.SetTime(tmpTime);
    }
}
