/*
 * Converts each input file of a job to an MJPEG AVI in the same folder, one file at a time,
 * through the FFMpeg wrapper. Convert walks the inputs and updates the progress percentages. It
 * stops after the current file when a stop is requested. Any exception becomes a logged error, a
 * stored message and a false result. DoConvert adds each output path to the job even when that
 * file already exists and is skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using FenbeRa.SystemUtils;
using FenbeRa.Video.FFMpeg;

/// <summary>
/// Converts video files to MJPEG
/// </summary>
internal sealed class VideoConverter
{
    private string LastError;
    private bool Cancelled;
    private ConvertToMJpeg FFMpeg;
    private float ProgressPerCentage;
    private float ProgressStepPerCentage;

    public string GetErrorMessage()
    {
        return LastError;
    }

    private void SetLastError(string err)
    {
        LastError = err;
    }

    public bool IsStopRequested()
    {
        return Cancelled;
    }

    public void SetStopRequested(bool c)
    {
        Cancelled = c;
    }

    /// <summary>
    /// Returns true on success and clears the error text; on failure GetErrorMessage gives the
    /// exception message.
    /// </summary>
    public bool Convert(ConvertJob conv)
    {
        try
        {
            if (conv.GetInputFiles().Count == 0)
            {
                throw new Exception("No files to convert");
            }

            // Share of the total for each file: 4 inputs give 25.
            ProgressStepPerCentage = 100.0f / (float)conv.GetInputFiles().Count;

            for (int index = 0; index < conv.GetInputFiles().Count; index++)
            {
                // Progress before the file starts: index 2 of 4 gives 50.
                ProgressPerCentage = 100.0f * (float)index / (float)conv.GetInputFiles().Count;

                string source = conv.GetInputFiles()[index];

                DoConvert(source, conv);

                // The stop flag is checked only after a file finishes, so a conversion in progress
                // is not interrupted.
                if (IsStopRequested())
                {
                    break;
                }
            }
        }
        catch (Exception e)
        {
            EZLogger.Error("Video convert failed: " + e.ToString());
            SetLastError(e.Message);
            return false;
        }

        SetLastError("");

        return true;
    }

    private void DoConvert(string filePath, ConvertJob conv)
    {
        string iaPath = Path.GetDirectoryName(filePath);

        // Makes sure the folder ends with a backslash, so an input in C:\clips named a.mp4 becomes
        // C:\clips\a.mjpeg.avi.
        if (iaPath.Last() != '\\')
        {
            iaPath += '\\';
        }

        string outFileName = iaPath + Path.GetFileNameWithoutExtension(filePath) + ".mjpeg.avi";

        // The path is recorded before the existence check, so files skipped because they already
        // exist still appear in the job's outputs.
        conv.GetOutputFiles().Add(outFileName);

        if (File.Exists(outFileName))
            return;

        FFMpeg.MaxWidth = conv.GetMaxWidth();
        FFMpeg.MaxHeight = conv.GetMaxHeight();

        // A failed conversion throws; Convert catches the exception, so the remaining inputs are
        // not processed.
        if (!FFMpeg.Convert(filePath, outFileName, true))
        {
            throw new Exception("Can't convert " + filePath + ": " + FFMpeg.LastError);
        }
    }

    #region Conversion

    /// <summary>
    /// Holds the input list, the output list and the maximum frame size; the setters replace the
    /// lists by reference.
    /// </summary>
    public sealed class ConvertJob
    {
        int MaxWidthValue;
        int MaxHeightValue;

        List<string> SourceFiles = new List<string>();
        List<string> ResultingFiles = new List<string>(); // List of converted files

        public int GetMaxWidth()
        {
            return MaxWidthValue;
        }

        public void SetMaxWidth(int maxWidth)
        {
            MaxWidthValue = maxWidth;
        }

        public int GetMaxHeight()
        {
            return MaxHeightValue;
        }

        public void SetMaxHeight(int maxHeight)
        {
            MaxHeightValue = maxHeight;
        }

        public List<string> GetInputFiles()
        {
            return SourceFiles;
        }

        public void SetInputFiles(List<string> files)
        {
            SourceFiles = files;
        }

        public List<string> GetOutputFiles()
        {
            return ResultingFiles;
        }

        public void SetOutputFiles(List<string> files)
        {
            ResultingFiles = files;
        }
    }
    #endregion
}
