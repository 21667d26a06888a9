/*
 * Collects video properties by running the probe tool on a file and scanning its text output, and
 * escapes file names for quoted process arguments. GetVideoInfo starts FFMpegSettings.FFProbeExe
 * and gathers stdout and stderr into one list of lines. It runs a fixed set of scan patterns over
 * each line and fills a VideoInfo, whose fields stay 0 or empty where no pattern matches. Later
 * matching lines overwrite earlier ones. ConvertToMJpeg relies on the width, height and frame
 * count it returns, and uses EscapeArgument for both its input and output names.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using FenbeRa.SystemUtils;

namespace FenbeRa.Video.FFMpeg;

public static class FFMpegUtils
{
    /// <summary>
    /// Plain holder of probe results with every field defaulting to 0 or empty. Convert rejects a
    /// zero width or height.
    /// </summary>
    public class VideoInfo
    {
        private int mWidth = 0;
        private int mHeight = 0;
        private int mNB_frames = 0;
        private string mCodec_name = string.Empty;
        private string mCodec_long_name = string.Empty;
        private float mR_Frame_rate = 0;
        private int mDuration_in_ts = 0;
        private float mDuration = 0;
        public int width
        {
            get
            {
                return mWidth;
            }
            set
            {
                mWidth = value;
            }
        }
        public int height
        {
            get
            {
                return mHeight;
            }
            set
            {
                mHeight = value;
            }
        }
        public int nb_frames
        {
            get
            {
                return mNB_frames;
            }
            set
            {
                mNB_frames = value;
            }
        }
        public string codec_name
        {
            get
            {
                return mCodec_name;
            }
            set
            {
                mCodec_name = value;
            }
        }
        public string codec_long_name
        {
            get
            {
                return mCodec_long_name;
            }
            set
            {
                mCodec_long_name = value;
            }
        }
        public float r_frame_rate
        {
            get
            {
                return mR_Frame_rate;
            }
            set
            {
                mR_Frame_rate = value;
            }
        }
        public int duration_ts
        {
            get
            {
                return mDuration_in_ts;
            }
            set
            {
                mDuration_in_ts = value;
            }
        }
        public float duration
        {
            get
            {
                return mDuration;
            }
            set
            {
                mDuration = value;
            }
        }
        /// <summary>
        /// One-line summary used in Convert's error message, ending with a newline.
        /// </summary>
        public override string ToString()
        {
            return width.ToString() + " * " + height.ToString() + " duration=" + duration.ToString() + " #frames=" + nb_frames.ToString() + "Codec=" + codec_long_name.ToString() + "Frame rate=" + r_frame_rate.ToString() + Environment.NewLine;
        }
    }

    /// <summary>
    /// Returns null only when the process fails to start. Otherwise it returns a VideoInfo whose
    /// unmatched fields are left at their defaults.
    /// </summary>
    public static VideoInfo GetVideoInfo(string inputFilename)
    {
        // The probe without an output file prints stream details and exits; those details go to
        // stderr, which is read below with stdout.
        string getArg = string.Format("-hide_banner -i \"{0}\"", EscapeArgument(inputFilename));

        // get infomation of input file
        var process = new Process
        {
            StartInfo = {
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardInput = true,
                            FileName = FFMpegSettings.FFProbeExe,
                            Arguments = getArg,
                            CreateNoWindow = true,
                            RedirectStandardError = true
                        }
        };//end of process declaration

        if (!process.Start())
        {
            return null;
        }
        // Both streams are read to their end before waiting, so a child that fills a pipe buffer
        // cannot block.
        var stderrText = process.StandardError.ReadToEndAsync();
        string stdoutText = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        VideoInfo videoInfo = new VideoInfo();
        List<string> messages = new List<string>();
        messages.AddRange(stdoutText.Split('\n'));
        // Stdout lines come before stderr lines, so when both contain a match the value from
        // stderr is the one kept.
        messages.AddRange(stderrText.Result.Split('\n'));

        ScanFormatted scan = new ScanFormatted();
        foreach (string lineout1 in messages)
        {
            // nb_frames takes the integer directly before " fps," in a line.
            if (scan.Parse(lineout1, "%d fps,") > 0 && scan.Results[0] is int)
            {
                videoInfo.nb_frames = (int)scan.Results[0];
            }
            // The size follows a comma in the stream line ("yuv420p, 320x240"), which keeps the
            // hexadecimal tags of that line ("[0x1]", "0x31637661") from being read as a size.
            if (scan.Parse(lineout1, ", %dx") > 0 && scan.Results[0] is int)
            {
                videoInfo.width = (int)scan.Results[0];
            }
            // The same pattern, required here to yield two results, supplies the height from the
            // number after the x.
            if (scan.Parse(lineout1, ", %dx%d") > 1 && scan.Results[1] is int)
            {
                videoInfo.height = (int)scan.Results[1];
            }
            if (scan.Parse(lineout1, "%f fps") > 0 && scan.Results[0] is float)
            {
                videoInfo.r_frame_rate = (float)scan.Results[0];
            }
            // duration_ts takes the integer after "Duration: " that ends at a colon.
            if (scan.Parse(lineout1, "Duration: %d:") > 0 && scan.Results[0] is int)
            {
                videoInfo.duration_ts = (int)scan.Results[0];
            }
            if (scan.Parse(lineout1, "Duration: %f,") > 0)
            {
                videoInfo.duration = (float)scan.Results[0];
            }
            // Both string fields keep the rest of the line after a fixed count of leading
            // characters.
            if (lineout1.StartsWith("    Stream #0:0:"))
            {
                videoInfo.codec_name = lineout1.Remove(0, 11);
            }
            if (lineout1.StartsWith("  Duration:"))
            {
                videoInfo.codec_long_name = lineout1.Remove(0, 16);
            }
        }

        return videoInfo;
    }

    /// <summary>
    /// Prepares a value for placement inside double quotes on a process command line. Null or empty
    /// becomes empty. Each run of backslashes before a quote is doubled and the quote is escaped.
    /// Trailing backslashes are doubled so they cannot escape the closing quote. Example: C:\dir\
    /// becomes C:\dir\\, and a\"b becomes a\\\"b.
    /// </summary>
    internal static string EscapeArgument(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value ?? string.Empty;
        }
        string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
        return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
    }
}
