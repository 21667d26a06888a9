/*
 * Runs the ffmpeg tool to re-encode a video into an AVI of JPEG frames, optionally scaled down,
 * and reports progress, errors and completion through three delegate fields. Convert first probes
 * the input with FFMpegUtils.GetVideoInfo and builds the command line, using GetNewSize for the
 * scale filter. It then starts the process and hands its stderr to a background task that turns
 * frame counts into a progress value from 10 to 90. Every delegate call is posted to the
 * SynchronizationContext given to the constructor, so handlers run on that context's thread rather
 * than on the reader task. Stop kills whichever process the last Convert call started.
 */
using System.Diagnostics;
using FenbeRa.SystemUtils;

namespace FenbeRa.Video.FFMpeg;

public class ConvertToMJpeg
{
    public delegate void DErrorOccured(string error);
    /// <summary>
    /// Called with LastError after Convert fails; when it is null, nothing is posted.
    /// </summary>
    public DErrorOccured? ErrorOccured;
    public delegate void DProgressed(float progress);
    /// <summary>
    /// Receives the progress value, which ranges from 10 to 90. It is posted only when that value
    /// changes.
    /// </summary>
    public DProgressed? Progressed;
    public delegate void DFinished(bool success);
    /// <summary>
    /// Receives true once the encoder's stderr ends, or false when Convert throws before the reader
    /// task starts.
    /// </summary>
    public DFinished? Finished;

    private string mLastError;
    private float mProgress = 0;
    private int mMaxWidth = 0;
    private int mMaxHeight = 0;
    /// Used to work with Winform thread
    private SynchronizationContext mAsyncOperation;
    /// <summary>
    /// Each Convert call replaces this process, and Stop acts on whichever one is current.
    /// </summary>
    private Process? mProcess;

    /// Used to work with Winform thread
    public ConvertToMJpeg(SynchronizationContext syncContext)
    {
        mAsyncOperation = syncContext;
    }

    public string LastError
    {
        get
        {
            return mLastError;
        }
    }

    private void SetLastError(string error)
    {
        mLastError = error;
    }

    public float Progress
    {
        get
        {
            return mProgress;
        }
    }

    private void SetProgress(float progress)
    {
        mProgress = progress;
    }

    public int MaxWidth
    {
        get
        {
            return mMaxWidth;
        }
        set
        {
            mMaxWidth = value;
        }
    }

    public int MaxHeight
    {
        get
        {
            return mMaxHeight;
        }
        set
        {
            mMaxHeight = value;
        }
    }

    /// <summary>
    /// Returns false and posts ErrorOccured and Finished(false) when probing, building the
    /// arguments or starting the process throws. Otherwise it returns true while the background
    /// reader keeps running. With wait set, it also blocks until the encoder exits.
    /// </summary>
    public bool Convert(string inputFilename, string outputFilename, bool wait)
    {
        // reset progress
        this.SetProgress(0);

        try
        {

            var videoInfo = FFMpegUtils.GetVideoInfo(inputFilename);
            // A zero dimension means no size was found in the probe output, so neither scaling nor
            // conversion is attempted.
            if (videoInfo.width == 0 || videoInfo.height == 0)
            {
                throw new Exception("Failed to convert, invalid video properties, width or height or both are 0:" + videoInfo.ToString());
            }

            string resize = string.Empty;
            resize = GetNewSize(videoInfo.width, videoInfo.height, this.MaxWidth, this.MaxHeight);
            // -y lets the encoder overwrite an existing output file without prompting; resize may
            // be empty, leaving a double space that the argument parser ignores. The frames go as
            // JPEG images into an AVI, the container MJpegFileReader reads.
            string arg = string.Format("-y -i \"{0}\" {1} -vcodec mjpeg -f avi \"{2}\"",
                                                            FFMpegUtils.EscapeArgument(inputFilename), resize, FFMpegUtils.EscapeArgument(outputFilename));
            this.mProcess = new Process
            {
                StartInfo = {
                            UseShellExecute = false,
                            RedirectStandardOutput = false,
                            RedirectStandardInput = true,
                            FileName = FFMpegSettings.FFMPEGExe,
                            Arguments = arg,
                            CreateNoWindow = true,
                            RedirectStandardError = true
                        }
            };//end of process declaration

            if (!this.mProcess.Start())
            {
                throw new Exception("Failed to start process, FFmpeg");
            }

            ScanFormatted formatted = new ScanFormatted();

            // Reads stderr line by line until the process closes it; the frame counter in each
            // status line drives progress.
            Task.Run(() =>
            {
                this.SetProgress(10);
                StreamReader stderr = this.mProcess.StandardError;
                string? line;
                float progressOld = this.Progress;
                while ((line = stderr.ReadLine()) != null)
                {
                    int n = formatted.Parse(line, "frame=%d fps=%f q=%f p=%f size=%d time=%f bitrate=%f speed=%f");
                    // a valid match happened
                    if (n != 0 && formatted.Results[0] is int)
                    {
                        int frame = (int)formatted.Results[0];
                        if (videoInfo.nb_frames != 0)
                        {
                            // Example: with nb_frames 200 and frame=50, progress is 90*50/200 =
                            // 22.5.
                            this.SetProgress((float)90 * frame / (float)videoInfo.nb_frames);
                        }
                        else
                        {
                            // Without a frame total the value stays fixed at 45, so after the
                            // first match no further progress posts follow.
                            this.SetProgress((float)45);
                        }
                        if (this.Progress != progressOld)
                        {
                            progressOld = this.Progress;
                            if (this.Progressed != null)
                            {
                                // RaiseProgress reads mProgress when the post is delivered, so it
                                // may report a later value than the one that triggered it.
                                mAsyncOperation.Post(RaiseProgress, null);
                            }
                        }
                    }
                }

                // Finished(true) is posted once stderr ends; the process's exit code is not read.
                if (this.Finished != null)
                {
                    mAsyncOperation.Post(RaiseFinished, null);
                }
            });
            Thread.Sleep(1000); //this is a dirty hack, allowing to check last error = file not exists or obtain any output when fail to convert immediately quit (eg: by passing wrong params)
            if (wait)
            {
                this.mProcess.WaitForExit();
            }

        }
        catch (Exception ex)
        {
            // Only failures on the calling thread arrive here; exceptions thrown inside the reader
            // task do not reach this handler.
            SetLastError("Failed to convert '" + inputFilename + "', error:" + ex.ToString());
            EZLogger.Error(LastError);
            if (ErrorOccured != null)
            {
                mAsyncOperation.Post(RaiseErrorOccured, null);
            }
            if (Finished != null)
            {
                mAsyncOperation.Post(RaiseFailure, null);
            }
            return false;
        }//end of try catch

        return true;
    }


    public void Stop()
    {
        // Does nothing if Convert has never created a process.
        this.mProcess?.Kill();
    }


    /// <summary>
    /// Returns an ffmpeg -vf scale argument, or an empty string to keep the source size. Example:
    /// 1920x1080 with limits 640x480 gives scales 0.333 and 0.444. The smaller one keeps the aspect
    /// ratio, giving 640x360.
    /// </summary>
    private static string GetNewSize(int width0, int height0, int sizelimitWidth, int sizelimitHeight)
    {
        if (sizelimitWidth == 0 && sizelimitHeight == 0)
        {
            return string.Empty;
        }
        if (width0 == 0 && height0 == 0)
        {
            return string.Empty;
        }
        // When only one limit is set, the other limit is 0 and this test cannot pass. The set side
        // is then always scaled to its limit, and -2 lets ffmpeg choose an even size that keeps
        // the aspect ratio.
        if (width0 < sizelimitWidth && height0 < sizelimitHeight)
        {
            return string.Empty;
        }

        if (sizelimitHeight == 0)
        {
            return string.Format("-vf scale={0}:-2", sizelimitWidth);
        }
        if (sizelimitWidth == 0)
        {
            return string.Format("-vf scale=-2:{0}", sizelimitHeight);
        }

        float scalew = (float)sizelimitWidth / (float)width0;
        float scaleh = (float)sizelimitHeight / (float)height0;

        float scale = Math.Min(scalew, scaleh);

        int newWidth = (int)(width0 * scale);
        int newHeight = (int)(height0 * scale);

        return string.Format("-vf scale={0}:{1}", newWidth, newHeight);
    }

    private void RaiseProgress(object state)
    {
        Progressed(mProgress);
    }

    private void RaiseFinished(object state)
    {
        Finished(true);
    }

    private void RaiseErrorOccured(object state)
    {
        ErrorOccured(LastError);
    }

    private void RaiseFailure(object state)
    {
        Finished(false);
    }
}
