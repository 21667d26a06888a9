/*
 * A command whose Operation closes the device with the ID given to the constructor, through the
 * given VideoAPI.
 */
namespace FenbeRa.Video
{
    public class CloseVideo : VHCommand
    {
        public CloseVideo(uint videoID)
        {
            VideoID = videoID;
        }
        internal override void Operation(VideoAPI context)
        {
            context.CloseDevice(VideoID);
        }
    }
}
