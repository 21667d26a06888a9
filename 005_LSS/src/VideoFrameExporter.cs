/*
 * Exports a scene or a show frame by frame as a background RunnableTask. Each frame is written
 * either to an .mp4 through an FFMpeg-based encoder or to numbered .png files beside the target
 * path. OnStarted resets the counter and disables window commands. CanStartCore then renders
 * batches of frames, and each frame advances a shared index that drives both the render time and
 * the ProgressGoal percentage. OnFinished or OnConcluded closes the encoder under the write lock
 * and re-enables commands on the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Video.FFMpeg;
using ReactiveUI;
using SkiaSharp;

public sealed class VideoFrameExporter : RunnableTask
{
    /// <summary>
    /// Passed as the last argument to every render call.
    /// </summary>
    private SKBitmap previewBitmap;

    private BitmapToVideoEncoder videoEncoder;

    private SceneItem render;

    private Show renderSketch;

    private string _videoPath;

    private int _width;

    private int _height;

    private long _renderPosition;

    private long _renderEndPosition;

    /// <summary>
    /// Counts frames across all repeats, from 0 up to numberOfRanges * _repeat.
    /// </summary>
    private int _renderCurrentIndex;

    /// <summary>
    /// Number of frames in one pass over the duration.
    /// </summary>
    private int numberOfRanges;

    private int _repeat;

    /// <summary>
    /// Renders the scene, frame by frame at the rate, into the video (.mp4) or a numbered picture
    /// per frame (.png), the whole played the given number of times.
    /// </summary>
    public VideoFrameExporter(SceneItem scene, string videoPath, int width, int height, int fps, int repeat)
        : this(videoPath, width, height, fps, repeat, scene.Duration)
    {
        // Only one of render and renderSketch is set; RenderFrameInternal checks render first.
        render = scene;
    }

    public VideoFrameExporter(Show show, string videoPath, int width, int height, int fps, int repeat)
        : this(videoPath, width, height, fps, repeat, show.Duration)
    {
        renderSketch = show;
    }

    /// <summary>
    /// One frame every 1000 / fps ms over the duration: frame i is rendered at i * 1000 / fps ms.
    /// </summary>
    private VideoFrameExporter(string videoPath, int width, int height, int fps, int repeat, long durationMs)
    {
        _videoPath = videoPath;
        _width = width;
        _height = height;
        _repeat = repeat;
        _renderEndPosition = fps;
        // Multiplying before dividing keeps precision, and the remainder is truncated: 1999 ms at
        // 25 fps gives 49975 / 1000 = 49 frames.
        numberOfRanges = (int)(durationMs * fps / 1000);
    }

    public string VideoPath
    {
        get => _videoPath;
        set => this.RaiseAndSetIfChanged(ref _videoPath, value);
    }

    public int Width
    {
        get => _width;
        set => this.RaiseAndSetIfChanged(ref _width, value);
    }

    public int Height
    {
        get => _height;
        set => this.RaiseAndSetIfChanged(ref _height, value);
    }

    public int Repeat
    {
        get => _repeat;
        set => this.RaiseAndSetIfChanged(ref _repeat, value);
    }

    public int ProgressGoal
    {
        get
        {
            // Without this guard, a duration shorter than one frame interval (0 frames) would
            // divide by zero.
            if (numberOfRanges <= 0)
            {
                return 0;
            }

            // Percent done over all repeats: 30 of 50 frames with repeat 2 gives 3000 / 100 = 30.
            return _renderCurrentIndex * 100 / (numberOfRanges * _repeat);
        }
    }

    /// <summary>
    /// Resets the frame counter and drops any earlier encoder so the next frame opens a new file.
    /// </summary>
    protected override void OnStarted(ActionContext c)
    {
        using (LockManager.Instance.ReadLock())
        {
            _renderCurrentIndex = 0;
            videoEncoder = null;
            c.MainWindow.WindowContext.DisableCommands();
        }
    }

    /// <summary>
    /// Renders frames back to back for roughly 250 ms. Returns false as soon as a frame reports
    /// that the export is complete or the encoder failed to open, and true when time runs out with
    /// frames still left.
    /// </summary>
    protected override bool CanStartCore(ActionContext c)
    {
        Stopwatch sw = Stopwatch.StartNew();
        long swElapsedLimitMs = 250;

        while (sw.ElapsedMilliseconds <= swElapsedLimitMs)
        {
            bool r = RenderFrameInternal(c);
            if (!r)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Renders the frame for the current index and writes it out, then advances the index. Returns
    /// whether more frames remain.
    /// </summary>
    private bool RenderFrameInternal(ActionContext c)
    {
        string path;
        string path2;
        string text;
        long renderPosition = 0;
        SKBitmap bitmap = null;

        using (LockManager.Instance.WriteLock())
        {
            path = Path.GetDirectoryName(_videoPath);
            path2 = Path.GetFileNameWithoutExtension(_videoPath);
            text = Path.GetExtension(_videoPath).ToLower();

            if (numberOfRanges > 0)
            {
                // The modulo restarts the time at 0 for each repeat: 50 frames at 25 fps and index
                // 53 give 3 * 1000 / 25 = 120 ms.
                renderPosition = (_renderCurrentIndex % numberOfRanges) * 1000L / _renderEndPosition;
            }

            if (render != null)
            {
                bitmap = render.GeneratePreview(renderPosition, _width, _height, -1f, RenderState2.PreviewQuality.All, previewBitmap);
            }
            else if (renderSketch != null)
            {
                bitmap = renderSketch.RenderFrame(renderPosition, _width, _height, -1, RenderState2.PreviewQuality.All, previewBitmap);
            }

            // The encoder is opened once on the first frame, under the lock, and reused until
            // OnFinished or OnConcluded closes it.
            if (text == ".mp4" && videoEncoder == null)
            {
                // Stays empty unless the show's selected synchronizer is a MusicSynchronizer,
                // which supplies the quality string.
                string quality = "";

                if (renderSketch != null)
                {
                    var sl = renderSketch.Synchronization.SelectedSynchronizer;

                    if (sl != null && sl is MusicSynchronizer)
                    {
                        MusicSynchronizer s = sl as MusicSynchronizer;

                        quality = s.GetQuality();
                    }
                }

                videoEncoder = new BitmapToVideoEncoder();

                if (!videoEncoder.TryToOpenVideoFile(_videoPath, _width, _height, quality, this._repeat))
                {
                    // Records the message and stops the loop in CanStartCore by returning false.
                    error = "Could not open " + _videoPath;
                    return false;
                }
            }
        }

        if (text == ".png")
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(path);
            stringBuilder.Append(FilePaths.Fix(@"\"));
            // Frame numbers start at 1: index 6 with file name "clip" gives "clip007.png".
            stringBuilder.Append(AddLeadingZeros(_renderCurrentIndex + 1, 3, path2));
            stringBuilder.Append(".png");
            bool flag = false;

            using (SKPixmap sKPixmap = bitmap?.PeekPixels())
            {
                if (sKPixmap != null)
                {
                    using (SKFileWStream output = new SKFileWStream(stringBuilder.ToString()))
                    {
                        // Looks up the PNG options type and its Encode overload by name. If any
                        // lookup fails or encoding returns false, the plain Encode call below is
                        // used instead.
                        Type? type = Type.GetType("SkiaSharp.SKPngEncoderOptions, SkiaSharp");
                        Type? type2 = Type.GetType("SkiaSharp.SKPngEncoderFilterFlags, SkiaSharp");

                        if (type != null && type2 != null)
                        {
                            object? value = Enum.Parse(type2, "None");
                            ConstructorInfo? constructorInfo = type.GetConstructor(new Type[2] { type2, typeof(int) });
                            // Builds the options with filter flags None and integer argument 1.
                            object? obj = constructorInfo?.Invoke(new object[2] { value, 1 });
                            MethodInfo? method = typeof(SKPixmap).GetMethod("Encode", new Type[2] { typeof(SKWStream), type });

                            if (method != null && obj != null)
                            {
                                flag = (bool)method.Invoke(sKPixmap, new object[2] { output, obj });
                                output.Flush();
                            }
                        }

                        if (!flag)
                        {
                            flag = sKPixmap.Encode(output, SKEncodedImageFormat.Png, 100);
                            output.Flush();
                        }
                    }
                }
            }

            if (!flag)
            {
                using SKImage sKImage = SKImage.FromBitmap(bitmap);
                using SKData sKData = sKImage.Encode(SKEncodedImageFormat.Png, 100);
                using FileStream stream = new FileStream(_videoPath, FileMode.Create, FileAccess.Write, FileShare.None, 65536, FileOptions.SequentialScan);
                sKData.SaveTo(stream);
                stream.Flush();
            }
        }
        else
        {
            // Any extension other than .png sends the bitmap to the encoder.
            videoEncoder.AddImage(bitmap);
        }

        UiDispatcher.Post2(ReqireRenderProgressGoal, null);
        ++this._renderCurrentIndex;
        // True while frames remain: 50 frames with repeat 2 stop after the 100th.
        return this._renderCurrentIndex < this.numberOfRanges * this._repeat;
    }

    /// <summary>
    /// Closes the encoder under the write lock so no frame can be added while it shuts down.
    /// Controls are re-enabled through the UI dispatcher.
    /// </summary>
    protected override void OnFinished(ActionContext c)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (videoEncoder != null)
            {
                videoEncoder.Close();
                videoEncoder = null;
            }
        }

        UiDispatcher.Post2(_ =>
        {
            c.MainWindow.UpdateControls();
            c.MainWindow.WindowContext.EnableCommands();
        }, null);
    }

    /// <summary>
    /// Same cleanup as OnFinished. The posted callback also resets the counter and raises
    /// ProgressGoal so the displayed progress returns to 0.
    /// </summary>
    protected override void OnConcluded(ActionContext c)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (videoEncoder != null)
            {
                videoEncoder.Close();
                videoEncoder = null;
            }
        }

        UiDispatcher.Post2(_ =>
        {
            _renderCurrentIndex = 0;
            this.RaisePropertyChanged("ProgressGoal");
            c.MainWindow.UpdateControls();
            c.MainWindow.WindowContext.EnableCommands();
        }, null);
    }

    /// <summary>
    /// Builds a format such as "{0:000}" with one zero per digit: value 7, 3 digits, text "clip"
    /// gives "clip007".
    /// </summary>
    private static string AddLeadingZeros(int value, int numberOfDigits, string text)
    {
        string arg = "{0:";
        for (int i = 0; i < numberOfDigits; i++)
        {
            arg += "0";
        }

        arg += "}";
        return text + string.Format(arg, value);
    }

    /// <summary>
    /// Posted through UiDispatcher after each frame so the ProgressGoal notification is raised on
    /// the UI side.
    /// </summary>
    private void ReqireRenderProgressGoal(object obj)
    {
        this.RaisePropertyChanged("ProgressGoal");
    }
}
