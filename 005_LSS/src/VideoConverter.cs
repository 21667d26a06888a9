/*
 * Converts each input file of a ConvertJob into an MJPEG AVI placed beside it, passing the job's
 * width and height limits to the converter. ConvertFiles walks the inputs in order and records
 * every output path in the job. Any exception becomes a logged error, a stored message and a false
 * result. A cancel request is checked only after a file finishes, and stopping early still returns
 * true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal sealed class VideoConverter
{
  string errorMessage;
  bool cancelRequested;
  FenbeRa.Video.FFMpeg.ConvertToMJpeg converter;
  float progress;
  float progressStep;

  public string GetErrorMessage()
  {
    return errorMessage;
  }

  private void SetErrorMessage(string message)
  {
    errorMessage = message;
  }

  public bool IsCancelRequested()
  {
    return cancelRequested;
  }

  public void SetCancelRequested(bool value)
  {
    cancelRequested = value;
  }

  public bool ConvertFiles(ConvertJob job)
  {
    try
    {
      if (job.GetInputFiles().Count == 0)
        throw new Exception("No files to convert");

      progressStep = 100.0f / job.GetInputFiles().Count;

      for (int fileIndex = 0; fileIndex < job.GetInputFiles().Count; ++fileIndex)
      {
        // Percentage of files done before this one: with four inputs it reads 0, 25, 50 and 75,
        // and progressStep is 25.
        progress = 100.0f * fileIndex / job.GetInputFiles().Count;

        string inputFile =
            job.GetInputFiles()[fileIndex];

        ConvertFile(inputFile, job);

        if (IsCancelRequested())
          break;
      }
    }
    catch (Exception ex)
    {
      FenbeRa.SystemUtils.EZLogger.Error($"Video convert failed: {ex.ToString()}");
      SetErrorMessage(ex.Message);
      return false;
    }

    SetErrorMessage("");
    return true;
  }

  private void ConvertFile(string inputFile, ConvertJob job)
  {
    string directory = Path.GetDirectoryName(inputFile);

    if (directory.Last() != '\\')
      directory += '\\';

    // For example, clips\intro.mp4 becomes clips\intro.mjpeg.avi.
    string outputFile =
      directory + Path.GetFileNameWithoutExtension(inputFile) + ".mjpeg.avi";

    // The path is recorded before the existence check, so an output already on disk is still
    // listed, and it is reused without converting again.
    job.GetOutputFiles().Add(outputFile);

    if (File.Exists(outputFile))
      return;

    converter.MaxWidth = job.GetMaxWidth();
    converter.MaxHeight = job.GetMaxHeight();

    if (converter.Convert(inputFile, outputFile, true))
      return;

    // ConvertFiles catches this exception, which ends its loop, so later files are not converted.
    throw new Exception($"Can't convert {inputFile}: {converter.LastError}");
  }

  public sealed class ConvertJob
  {
    int maxWidth;
    int maxHeight;
    List<string> inputFiles = new List<string>();
    List<string> outputFiles = new List<string>();

    public int GetMaxWidth()
    {
      return maxWidth;
    }

    public void SetMaxWidth(int width)
    {
      maxWidth = width;
    }

    public int GetMaxHeight()
    {
      return maxHeight;
    }

    public void SetMaxHeight(int height)
    {
      maxHeight = height;
    }

    public List<string> GetInputFiles()
    {
      return inputFiles;
    }

    public void SetInputFiles(List<string> files)
    {
      inputFiles = files;
    }

    public List<string> GetOutputFiles()
    {
      return outputFiles;
    }

    public void SetOutputFiles(List<string> files)
    {
      outputFiles = files;
    }
  }
}
