/*
 * Plays one video file through an IVideoSampleGrabber. The constructor opens the file and builds a
 * VideoInfo from the grabber. The caller then polls Update, which grabs a frame into CurrentFrame
 * once enough stopwatch time has passed for the current speed. Play, Pause and Stop switch the
 * state and start or stop that stopwatch. Position and speed changes made while not playing set a
 * refresh flag, so the next Update grabs a single frame. Each change and each grab is passed on to
 * an optional custom grabber.
 */
using System.Linq;
using FenbeRa.SystemUtils;
using FenbeRa.Video.SampleGrabbers;
using NAudio.Wave;
using OpenCvSharp;
using SkiaSharp;

namespace FenbeRa.Video;

internal sealed class LocalSampleGrabber
{
    #region Fields

    private SampleGrabbers.IVideoSampleGrabber _grabber;
    private ICustomSampleGrabber _customGrabber;
    private SkiaSharp.SKBitmap _frame;
    /// <summary>
    /// This flag is set by speed or position changes made outside Playing, and Update reads it once
    /// and clears it.
    /// </summary>
    private bool _needsRefresh = false;
    public enum PlaybackState
    {
        Paused = 1,
        Stopped = 2,
        Playing = 3
    }

    /// <summary>
    /// The state starts as Stopped, so Update grabs nothing until Play is called or a refresh is
    /// requested.
    /// </summary>
    private PlaybackState _state = PlaybackState.Stopped;
    private VideoInfo _videoInfo = new VideoInfo();
    private System.Diagnostics.Stopwatch _timer = new System.Diagnostics.Stopwatch();

    #endregion

    #region Constructor

    public LocalSampleGrabber
    (string filePath,
        SampleGrabbers.IVideoSampleGrabber grabber, ICustomSampleGrabber customGrabber = null)
    {
        this._grabber = grabber;
        // Open has to run before the frame rate, frame count and size are read from the grabber.
        grabber.Open(filePath);
        var fps = grabber.Fps;
        var framesCount = grabber.FramesCount;
        // Duration is the frame count divided by the frame rate, cut to whole seconds: for
        // example, 250 frames at 25 fps gives 10.
        _videoInfo = new VideoInfo()
        {
            Width = grabber.FrameWidth,
            Height = grabber.FrameHeight,
            Position = grabber.Time,
            FrameRate = fps,
            FramesCount = framesCount,
            Duration = (long)(framesCount / fps), // sec 
            FilePath = filePath
        };
        this._customGrabber = customGrabber;
        // The custom grabber receives the VideoInfo here, and every later setter hands it over
        // again after each change.
        if (customGrabber != null) customGrabber.VideoInfo = _videoInfo;
    }

    #endregion

    #region Properties

    public PlaybackState GetState()
    {
        return _state;
    }

    public double GetSpeed() {
        return _videoInfo.Speed;
    }

    public void SetSpeed(double value)
    {
        // While playing, the change is wrapped in Pause and Play so the stopwatch halts during it;
        // in any other state the refresh flag is set instead.
        if (GetState() == PlaybackState.Playing)
        {
            Pause();
            _videoInfo.Speed = value;

            if (_customGrabber != null) _customGrabber.VideoInfo = _videoInfo;
            Play();
        }
        else
        {
            _videoInfo.Speed = value;
            if (_customGrabber != null) _customGrabber.VideoInfo = _videoInfo;
            _needsRefresh = true;
        }
    }

    public long GetPosition()
    {
        return _videoInfo.Position;
    }

    /// <summary>
    /// Milliseecond position from video start
    /// </summary>
    /// <param name="value"></param>
    public void SetPosition(long value)
    {
        // This moves the VideoInfo position and the grabber's Time together, and follows the same
        // pause-and-resume rule as SetSpeed.
        if (GetState() == PlaybackState.Playing)
        {
            Pause();
            _videoInfo.Position = value;
            _grabber.Time = value;
            if (_customGrabber != null) _customGrabber.VideoInfo = _videoInfo;
            
            Play();
        }
        else
        {
            _videoInfo.Position = value;
            _grabber.Time = value;
            if (_customGrabber != null) _customGrabber.VideoInfo = _videoInfo;
            _needsRefresh = true;
        }
    }

    public double GetFrameRate()
    {
        return _videoInfo.FrameRate;
    }


    public void SetFrameRate(double value)
    {
        _videoInfo.FrameRate = value;
        if (_customGrabber != null) _customGrabber.VideoInfo = _videoInfo;
    }


    // Duration seconds
    public long GetDuration()
    {
        return _videoInfo.Duration;
    }

    public bool NeedsRefresh()
    {
        return _needsRefresh;
    }

    public VideoInfo GetVideoInfo()
    {
        return _videoInfo;
    }

    #endregion

    public SkiaSharp.SKBitmap CurrentFrame
    {
        get { return _frame; }
    }

    public void Update()
    {
        if (_state == PlaybackState.Playing)
        {
            // A speed of zero or more plays forward, and a frame is due once elapsed milliseconds
            // times speed reach FrameDuration; for example, a FrameDuration of 40 at speed 2 is
            // reached after 20 ms.
            if (0 <= _videoInfo.Speed)
            {
                if (_videoInfo.FrameDuration <=
                    _timer.ElapsedMilliseconds * _videoInfo.Speed)
                {
                    // Restarting the stopwatch here measures the wait for the next frame from this
                    // grab.
                    _timer.Restart();

                    var grabTimer = new System.Diagnostics.Stopwatch();
                    grabTimer.Start();
                    _frame = _grabber.GrabImage();


                    if (_customGrabber != null) _customGrabber.Grab(_frame);
                }
            }
            else
            {
                // A negative speed plays backward and uses its size in the same due-time test.
                if (_videoInfo.FrameDuration <=
                    _timer.ElapsedMilliseconds * -_videoInfo.Speed)
                {
                    _timer.Restart();

                    // The frame number is saved before the grab so the grabber can then be set to
                    // one below it, and the next backward grab reads the frame before.
                    var frame = _grabber.Frame;

                    _frame = _grabber.GrabImage();

                    _grabber.Frame = frame - 1;
                    if (_customGrabber != null) _customGrabber.Grab(_frame);
                }
            }
        }
        else
        {
            if (_needsRefresh)
            {
                _frame = _grabber.GrabImage();
                if (_customGrabber != null) _customGrabber.Grab(_frame);
                // Setting Time back to the stored position after the grab keeps the paused point
                // where SetPosition put it.
                _grabber.Time = _videoInfo.Position;
                _needsRefresh = false;
            }
        }
    }


    public void Play()
    {
        if (_state == PlaybackState.Playing) return;
        // Start resumes without a reset, so time counted before a Pause still counts toward the
        // next frame.
        _timer.Start();
        _state = PlaybackState.Playing;
    }

    public void Pause()
    {
        if (_state == PlaybackState.Paused) return;
        _timer.Stop();
        _state = PlaybackState.Paused;
    }

    public void Stop()
    {
        if (_state == PlaybackState.Stopped) return;
        _timer.Stop();
        _timer.Reset();
        _state = PlaybackState.Stopped;
        // The state is already Stopped at this point, so SetPosition(0) takes its refresh branch
        // and the next Update shows the frame at time zero.
        SetPosition(0);
    }

    /// <summary>
    /// This leaves the state Stopped, with a new VideoInfo, a closed grabber and no frame, and the
    /// custom grabber is not given the new VideoInfo.
    /// </summary>
    public void Detach()
    {
        EZLogger.Info("Detach sample from " + _videoInfo.FilePath);
        _state = PlaybackState.Stopped;
        _videoInfo = new VideoInfo();
        _grabber.Close();
        _frame = null;
    }

}
