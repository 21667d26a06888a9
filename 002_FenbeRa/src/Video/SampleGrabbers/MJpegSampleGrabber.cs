using FenbeRa.Video.MJpeg;
using SkiaSharp;

namespace FenbeRa.Video.SampleGrabbers;

/// <summary>
/// Keeps its own frame counter instead of a file position. Each grab reads the counter's frame and
/// then advances it.
/// </summary>
public class MJpegSampleGrabber : IVideoSampleGrabber
{
    private MJpegFileReader _mJpegFile = new MJpegFileReader();
    
    // Frame position, 0 based frame
    private long _frame = 0;

    public double Fps => _mJpegFile.FrameRate;

    public long FramesCount => _mJpegFile.NumOfFrames;

    public uint FrameWidth => (uint)_mJpegFile.Width;

    public uint FrameHeight => (uint)_mJpegFile.Height;

    public long Time
    {
        get
        {
            // At 25 fps a frame lasts 40 ms, so frame 10 gives 400 ms.
            double frameTime = 1000.0 / Fps;
            return (long)(frameTime * _frame);
        }
        set
        {
            double frameTime = 1000.0 / Fps;
            // At 25 fps, 1010 ms gives frame 25; the fraction is dropped.
            Frame = (long)(value / frameTime);
        }
    }

    public long Frame
    {
        get => _frame;
        // Clamped to the range -1 to FramesCount. FramesCount means past the end, where GrabImage
        // returns null.
        set
        {
            if (value < -1)
            {
                _frame = -1;
            }
            else
            {
                if (FramesCount < value)
                {
                    _frame = FramesCount;
                }
                else
                {
                    _frame = value;
                }
            }
        }
    }

    public void Open(string videoPath)
    {
        _mJpegFile.Open(videoPath);
    }

    public void Close()
    {
        _mJpegFile.Close();
    }

    public SKBitmap? GrabImage()
    {
        if (_frame < 0)
        {
            // Negative frame are black
            // we increment each call so we can open the stream and let the clock do its thing
            Frame++;
            return null;
        }

        // At or past the end the counter is not advanced, so every later call also returns null.
        if (FramesCount <= _frame)
        {
            return null;
        }

        SKBitmap? sKBitmap = _mJpegFile.ReadBitmap((int)_frame);
        // We assume the read frame is the next one
        Frame++;
        return sKBitmap;
    }
}
