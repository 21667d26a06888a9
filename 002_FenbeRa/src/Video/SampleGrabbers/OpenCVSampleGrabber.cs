/*
 * Adapts an OpenCV VideoCapture to the sample-grabber interface. Each property reads or writes one
 * capture property and reports 0, or does nothing, while no file is open. GrabImage reads the next
 * frame into a Mat and converts it through a System.Drawing bitmap into a SkiaSharp bitmap.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using SkiaSharp.Views.Desktop;

namespace FenbeRa.Video.SampleGrabbers;

public class OpenCVSampleGrabber : IVideoSampleGrabber
{
    private VideoCapture? _videoFileReader; //OpenCV Video Capture object

    public double Fps
    {
        get
        {
            if (_videoFileReader == null)
            {
                return 0;
            }
            else
            {
                return _videoFileReader.Get(VideoCaptureProperties.Fps);
            }
        }
    }

    public long FramesCount
    {
        get
        {
            if (_videoFileReader == null)
            {
                return 0;
            }
            else
            {
                // The capture reports the count as a double. Convert.ToInt64 rounds it to the
                // nearest integer, and exact halves go to the even neighbour, so 2.5 becomes 2.
                return Convert.ToInt64(_videoFileReader.Get(VideoCaptureProperties.FrameCount));
            }
        }
    }

    public uint FrameWidth
    {
        get
        {
            if (_videoFileReader == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToUInt32(_videoFileReader.Get(VideoCaptureProperties.FrameWidth));
            }
        }
    }

    public uint FrameHeight
    {
        get
        {
            if (_videoFileReader == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToUInt32(_videoFileReader.Get(VideoCaptureProperties.FrameHeight));
            }
        }
    }

    public long Time
    {
        get
        {
            if (_videoFileReader == null)
            {
                return 0;
            }
            else
            {
                // Position in milliseconds, which the MJpeg grabber instead derives from the frame
                // index and the fps.
                return Convert.ToInt64(_videoFileReader.Get(VideoCaptureProperties.PosMsec));
            }
        }
        set
        {
            if (_videoFileReader != null)
            {
                _videoFileReader.Set(VideoCaptureProperties.PosMsec, value);
            }
        }
    }

    public long Frame
    {
        get
        {
            if (_videoFileReader == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToInt64(_videoFileReader.Get(VideoCaptureProperties.PosFrames));
            }
        }
        set
        {
            if (_videoFileReader != null)
            {
                // Sets the index of the frame that the next Read in GrabImage decodes.
                _videoFileReader.Set(VideoCaptureProperties.PosFrames, value);
            }
        }
    }

    public void Open(string videoPath)
    {
        _videoFileReader = new VideoCapture(videoPath);
    }

    public void Close()
    {
        // Only drops the reference. After this, every property reports 0 and GrabImage returns
        // null until Open runs again.
        _videoFileReader = null;
    }

    public SkiaSharp.SKBitmap? GrabImage()
    {
        if (_videoFileReader == null)
        {
            return null;
        }

        Mat mat = new Mat();
        // Each Read moves the capture's frame position forward, so successive calls return
        // successive frames.
        _videoFileReader.Read(mat);

        return Extensions.ToSKBitmap(BitmapConverter.ToBitmap(mat));
    }
}
