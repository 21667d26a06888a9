using FenbeRa.Video.SampleGrabbers;

namespace FenbeRa.Video;

/// <summary>
/// One open video on the video thread: the file, its grabber and the optional custom grabber.
/// LoadVideoSource opens the file; the clock methods drive its LocalSampleGrabber.
/// </summary>
public class VideoPlayer
{
    private readonly string _filePath;
    private readonly IVideoSampleGrabber _grabber;
    private readonly ICustomSampleGrabber? _customGrabber;
    private LocalSampleGrabber? _source;

    public VideoPlayer(string filePath, IVideoSampleGrabber grabber, ICustomSampleGrabber? customGrabber)
    {
        _filePath = filePath;
        _grabber = grabber;
        _customGrabber = customGrabber;
    }

    /// <summary>
    /// Opens the file through the grabber; throws VHCommandException when there is no grabber.
    /// </summary>
    public void LoadVideoSource()
    {
        if (_grabber == null)
        {
            throw new VHCommandException("No sample grabber for " + _filePath);
        }
        _source = new LocalSampleGrabber(_filePath, _grabber, _customGrabber);
    }

    private LocalSampleGrabber Source => _source ?? throw new VHCommandException("Video not loaded: " + _filePath);

    public void ClockPlay() => Source.Play();

    public void ClockPause() => Source.Pause();

    public void StepPause() => Source.Pause();

    public void Stop() => Source.Stop();

    public void ClockSetRate(double rate) => Source.SetSpeed(rate);

    public void SetSpeed(double speed) => Source.SetSpeed(speed);

    /// <summary>
    /// Position in milliseconds from the start.
    /// </summary>
    public void SetTime(long timeMS) => Source.SetPosition(timeMS);

    /// <summary>
    /// Length in seconds.
    /// </summary>
    public long GetDuration() => Source.GetDuration();

    /// <summary>
    /// Lets the source grab the frame that is due, if any.
    /// </summary>
    public void Update() => _source?.Update();

    /// <summary>
    /// Closes the file.
    /// </summary>
    public void Close()
    {
        _source?.Detach();
        _source = null;
    }
}
