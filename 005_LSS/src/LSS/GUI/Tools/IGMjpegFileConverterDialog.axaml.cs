/*
 * Runs the conversion of one video file into a size-limited MJPEG AVI inside a small dialog
 * window. The window keeps its state in a reactive context object, and each property change is
 * raised so the bound controls refresh: progress, error, output path, the derived state flags and
 * the button caption. A single button drives the flow. While waiting, it calls Start, which builds
 * the sized output name and then either reuses an existing file or hooks the converter's error,
 * progress and finish callbacks and begins converting; afterwards, it stops an unfinished run and
 * closes. Listeners learn the outcome through VideoFileConverted or Canceled.
 */
using System;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.GUIUtils;
using FenbeRa.Video.FFMpeg;
using ReactiveUI;
using System.IO;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System.IO.Compression;
using FenbeRa;
using System.Collections.Concurrent;
using Avalonia.Controls.ApplicationLifetimes;


namespace LSS.GUI.Tools;

public partial class IGMjpegFileConverterDialog : Window
{
    public delegate void VideoFileConvertedEvent(string newFilePath);

    public event VideoFileConvertedEvent VideoFileConverted;

    public delegate void VideoFileDeletedEvent(string deletedFilePath);

    public event VideoFileDeletedEvent VideoFileDeleted;

    /// <summary>
    /// Set only by Stop, so that OnFinished treats the run as abandoned and deletes the partial
    /// output instead of reporting it.
    /// </summary>
    private bool closing;
    public delegate void VideoConvertCanceled();

    public event VideoConvertCanceled Canceled;

    /// <summary>
    /// Built with the synchronization context current on the thread that constructs the window.
    /// </summary>
    private ConvertToMJpeg mjpegConverter;

    private readonly Context_ myy;

    public IGMjpegFileConverterDialog()
    {
        ShowInTaskbar = false;
        this.myy = new Context_("");
        mjpegConverter = new ConvertToMJpeg(SynchronizationContext.Current);

        InitializeComponent();
    }

    public IGMjpegFileConverterDialog(string inputFilePath)
    {
        ShowInTaskbar = false;
        this.myy = new Context_(inputFilePath);
        mjpegConverter = new ConvertToMJpeg(SynchronizationContext.Current);
        InitializeComponent();
    }

    public string OutputFile => Context.OutputFilePath;

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        // Canceled fires for any close unless a started conversion reached progress 1 with no
        // error. That includes closing before Start and closing after an error.
        if (!Context.IsFinished && Canceled != null)
            Canceled();

        base.OnClosing(e);
    }

    /// <summary>
    /// The same button starts the conversion while waiting; in every later state it closes the
    /// window.
    /// </summary>
    private void button_OnClick(object? sender, RoutedEventArgs args)
    {
        if (Context.IsWatingToStart)
        {
            Start();
        }
        else
        {
            // Progress of exactly 1 means the run has ended, so only a run that is still going or
            // that stopped short is stopped before closing.
            if (Context.Progress != 1.0f)
                Stop();
            Close();
        }
    }

    private async void Start()
    {
        // The spin box values are cast to whole pixel counts.
        int newWidth = (int)maxWidthNumericUpDown.Value!;
        int newHeight = (int)maxHeightNumericUpDown.Value!;
        string sourcePath = Context.OutputFilePath;
        var containedPath = Path.GetDirectoryName(sourcePath)??"";
        // Every dot-separated part except the last two is kept, so dots in folder names survive.
        // For example, "dir/clip.mjpeg.avi" splits into "dir/clip", "mjpeg" and "avi", which gives
        // "dir/clip-1280x720.mjpeg.avi" for 1280 by 720.
        var splits = sourcePath.Split('.');
        var path = $"{string.Join('.', splits, 0, splits.Length - 2)}-{newWidth}x{newHeight}.{splits[^2]}.{splits[^1]}";
        Path.Combine(containedPath, path);

        Context.OutputFilePath = Path.Combine(containedPath, path);

        // A file already converted at this size is reported and reused, and no conversion runs.
        if (File.Exists(Context.OutputFilePath))
        {
            Context.Progress = 1;
            if (VideoFileConverted != null)
                VideoFileConverted(Context.OutputFilePath);
            Close();
        }
        else
        {
            // The context switches to converting first, so the button reads Stop before any
            // callback arrives. The handlers are attached on each call to Start.
            Context.StartConverting();
            mjpegConverter!.ErrorOccured += OnErrorOccured;
            mjpegConverter.Progressed += OnProgressed;
            mjpegConverter.Finished += OnFinished;
            mjpegConverter.MaxWidth = newWidth;
            mjpegConverter.MaxHeight = newHeight;
            mjpegConverter.Convert(Context.InputFilePath, Context.OutputFilePath, false);
        }
    }

    public void OnErrorOccured(string error)
    {
        Context.LastError = error;
    }

    public void OnProgressed(float progress)
    {
        // The converter reports a percentage, and the context stores a fraction. For example, 37.4
        // becomes 0.374, which is shown as 37%.
        Context.Progress = progress / 100.0f;
    }

    public void OnFinished(bool success)
    {
        // After Stop, the partial output is removed, and no event or state change follows.
        if (closing)
        {
            File.Delete(Context.OutputFilePath);
            return;
        }

        // The progress is set to full even on failure. A failed run leaves the window open, so the
        // user closes it with the button.
        Context.Progress = 1.0f;
        if (success)
        {
            if (VideoFileConverted != null) VideoFileConverted(Context.OutputFilePath);
            Close();
        }
    }

    private void Stop()
    {
        // The flag is set before the converter is stopped, so a Finished callback caused by
        // stopping already sees it.
        closing = true;
        mjpegConverter?.Stop();
        Close();
    }

    private Context_ Context => this.myy;

    private class Context_ : ReactiveObject
    {
        public Context_(string inputFilePath)
        {
            this.inputFilePath = inputFilePath;
            // Output starts as the converted file's name beside the input ("clip.mp4" gives
            // "clip.mjpeg.avi", as the program's other conversions name it); Start derives the
            // sized name from this value ("clip-1280x720.mjpeg.avi").
            this.outputFilePath = Path.Combine(Path.GetDirectoryName(inputFilePath) ?? "",
                Path.GetFileNameWithoutExtension(inputFilePath) + ".mjpeg.avi");
            this.lastError = "";
        }

        /// <summary>
        /// An empty string means no error; any other text counts as a failure.
        /// </summary>
        public bool IsErrorOccurred => lastError != "";

        /// <summary>
        /// Every state flag and the caption depend on the error, so all of them are raised
        /// together.
        /// </summary>
        public string LastError
        {
            get => lastError;
            set
            {
                if (lastError == value)
                    return;

                lastError = value;
                this.RaisePropertyChanged("LastError");
                this.RaisePropertyChanged("IsErrorOccurred");
                this.RaisePropertyChanged("IsWatingToStart");
                this.RaisePropertyChanged("IsConverting");
                this.RaisePropertyChanged("IsFinished");
                this.RaisePropertyChanged("ButtonTitle");
            }
        }


        /// <summary>
        /// The dialog is waiting only before StartConverting, at progress 0 and with no error.
        /// Converting covers a started run below 1; finished needs exactly 1. An error clears all
        /// three flags.
        /// </summary>
        public bool IsWatingToStart
        {
            get
            {
                if (wasStarted || Progress != 0)
                    return false;

                return !IsErrorOccurred;
            }
        }

        public bool IsConverting
        {
            get
            {
                if (!wasStarted || Progress >= 1.0f)
                    return false;

                return !IsErrorOccurred;
            }
        }

        public bool IsFinished
        {
            get
            {
                if (!wasStarted || Progress != 1.0f)
                    return false;

                return !IsErrorOccurred;
            }
        }

        private bool wasStarted;

        /// <summary>
        ///     The current progress, between 0 and 1
        /// </summary>
        private float progress;

        /// <summary>
        ///     Information about the latest error.
        /// </summary>
        private string lastError;

        /// <summary>
        ///     The file path to get the frame from frame from.
        /// </summary>
        private string inputFilePath;

        /// <summary>
        ///     The file path to save the converted file to.
        /// </summary>
        private string outputFilePath;

        public string InputFilePath => inputFilePath;

        /// <summary>
        /// Clearing the error here lets a new run begin cleanly. IsFinished is not raised because
        /// the progress has not changed.
        /// </summary>
        public void StartConverting()
        {
            wasStarted = true;
            this.lastError = "";
            this.RaisePropertyChanged("LastError");
            this.RaisePropertyChanged("IsErrorOccurred");
            this.RaisePropertyChanged("IsWatingToStart");
            this.RaisePropertyChanged("IsConverting");
            this.RaisePropertyChanged("ButtonTitle");
        }

        public string OutputFilePath
        {
            get => this.outputFilePath;

            set
            {
                if (outputFilePath == value)
                    return;

                this.outputFilePath = value;

                this.RaisePropertyChanged("OutputFilePath");
                this.RaisePropertyChanged("OutputFileName");
            }
        }

        public string OutputFileName => Path.GetFileName(outputFilePath);

        /// <summary>
        /// Rounds the fraction to a whole percent. For example, 0.374 × 100 gives 37.4, which
        /// rounds to 37.
        /// </summary>
        public int ProgressPerc => (int)MathF.Round(this.progress * 100.0f);
        public string ProgressPercStr => $"{ProgressPerc}%";


        public float Progress
        {
            get => this.progress;

            set
            {
                if (this.progress == value)
                    return;

                this.progress = value;
                this.RaisePropertyChanged("Progress");
                this.RaisePropertyChanged("ProgressPerc");
                this.RaisePropertyChanged("ProgressPercStr");

                // Only reaching 1 moves the state from converting to finished. The change away
                // from waiting was already raised by StartConverting.
                if (this.progress == 1)
                {
                    this.RaisePropertyChanged("IsConverting");
                    this.RaisePropertyChanged("IsFinished");
                    this.RaisePropertyChanged("ButtonTitle");
                }
            }
        }

        private const string CloseButtonTitle = "Close convert";
        private const string StartButtonTitle = "Start convert";
        private const string StopButtonTitle = "Stop";
        private const string FinishedButtonTitle = "Finish";

        /// <summary>
        /// The caption is chosen in priority order: an error beats waiting, waiting beats finished,
        /// and anything else reads as a running conversion.
        /// </summary>
        public string ButtonTitle
        {
            get
            {
                if (IsErrorOccurred)
                    return CloseButtonTitle;
                else if (IsWatingToStart)
                    return StartButtonTitle;
                else if (IsFinished)
                    return FinishedButtonTitle;
                else
                    return StopButtonTitle;
            }
        }
    }
}
