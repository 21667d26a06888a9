/*
 * Command that chooses a frame grabber from the requested type and registers a new video player
 * for the file. It then logs the ID it was given and tells the player to load its source.
 */
using FenbeRa.SystemUtils;
using FenbeRa.Video.SampleGrabbers;

namespace FenbeRa.Video;

public class OpenVideo : VHCommand
{
    public enum Type
    {
        Default = 0,
        /// <summary>
        /// OpenCV shares the value 0 with Default, so Default selects the OpenCV grabber.
        /// </summary>
        OpenCV = 0,
        MJpeg = 1
    }

    private string _videoFilePath;
    private ICustomSampleGrabber? _customSampleGrabber;
    private Type _type;

    public OpenVideo( Type type, string videoFilePath, ICustomSampleGrabber? csg = null )
    {
        _type = type;
        _customSampleGrabber = csg;
        _videoFilePath = videoFilePath;
    }
    
    internal override void Execute(VideoContext vhReferences)
    {
        IVideoSampleGrabber? vsg = null;

        if (_type == Type.OpenCV)
        {
            vsg = new OpenCVSampleGrabber();
        }
        else if (_type == Type.MJpeg)
        {
            vsg = new MJpegSampleGrabber();
        }

        // VideoID has to be assigned here before GetVHObjectFromReference runs, since that call
        // looks the player up by the ID.
        VideoID = vhReferences.AddNewVideoObject(
            new VideoPlayer(_videoFilePath, vsg, _customSampleGrabber));
        
        EZLogger.Info(APP.VideoHandlerMediaObjectOpened + _videoFilePath + APP.VideoHandlerVideoIDGotoStreamerID + VideoID);
        
        GetVHObjectFromReference(vhReferences).LoadVideoSource();
    }
}
