/*
 * Encodes a sequence of SkiaSharp bitmaps into a video by starting the ffmpeg executable and
 * writing raw BGRA frames to its standard input. TryToOpenVideoFile builds the command line,
 * allocates a frame buffer and starts the process. AddImage converts each image to the output size
 * and format and writes it. Close ends input and waits for ffmpeg. Failures are logged and
 * reported through ErrorOccured, and Close reports the outcome through Finished.
 */
using Avalonia.Media.Imaging;
using FenbeRa.SystemUtils;
using OpenCvSharp.Flann;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace FenbeRa.Video.FFMpeg
{
    public class BitmapToVideoEncoder : IDisposable
    {
        public delegate void DErrorOccured(string error);
        public DErrorOccured ErrorOccured;

        public delegate void DProgressed(int progress);
        public DProgressed Progressed;

        public delegate void DFinished(bool success);
        public DFinished Finished;

        /// <summary>
        /// Only the first entry is read, as the default for Preset; the property accepts any
        /// string.
        /// </summary>
        private static string[] Presets = new[]
        {
            "veryslow",
            "slower",
            "medium",
            "fast"
        };

        Avalonia.Size outputSize;

        Process? ffmpeg;
        int frames;

        /// <summary>
        /// Holds one BGRA frame of width times height times four bytes, which is 8,294,400 bytes
        /// for 1920x1080.
        /// </summary>
        byte[] videoImage;
        SkiaSharp.SKBitmap resizer;

        public int FPS { get; set; } = 25;
        public int CRF { get; set; } = 20;
        public string Preset { get; set; } = Presets[0];

        public bool TryToOpenVideoFile(string fileName, int width, int height, string audioPath = "", int audioRepeat = 1)
        {
            try
            {
                // An odd width or height ends here with false and an ErrorOccured report, because
                // the throw is caught below.
                if (((width & 1) == 1) || ((height & 1) == 1))
                    throw new Exception("Width and height must be even multipliers.");

                outputSize = new(width, height);
                videoImage = new byte[width * height * 4];
                string audioCommand = string.Empty;
                if (!string.IsNullOrWhiteSpace(audioPath))
                {
                    // -stream_loop counts extra plays, so audioRepeat 3 becomes -stream_loop 2 and
                    // the audio plays three times; values of 1 or less add nothing.
                    if (audioRepeat > 1)
                        audioCommand += $"-stream_loop {audioRepeat - 1} ";

                    // apad extends the audio with silence without end and -shortest stops at the
                    // shortest stream, so the output length follows the video.
                    audioCommand += $"-i \"{EscapeQuotes(audioPath)}\" -shortest -af \"apad\" ";
                }

                string Command =
                          $"-y -an -f rawvideo -s {width}x{height} -pix_fmt bgra -i pipe:0"
                        + $" -r {DoubleToString(FPS)} "
                        + audioCommand
                        + $"-preset {Preset} -crf {CRF}"
                        + $" \"{EscapeQuotes(fileName)}\"";

                ffmpeg = new Process() { StartInfo = { FileName = FFMpegSettings.FFMPEGExe, Arguments = Command, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true, RedirectStandardOutput = false, CreateNoWindow = true }, EnableRaisingEvents = true };
                if (!ffmpeg.Start())
                {
                    throw new Exception("Couldn't start ffmpeg");
                }
                // Standard error is redirected, so it is drained in the background to keep ffmpeg
                // from stalling once that pipe's buffer fills.
                Task.Run(ReadStderr);

                frames = 0;
                return true;
            }
            catch (Exception _E)
            {
                EZLogger.Error(_E.ToString());
                ErrorOccured?.Invoke(_E.Message);
                return false;
            }
        }

        private static string EscapeQuotes(string value)
        {
            // Escapes double quotes so a path containing one stays a single quoted argument; null
            // passes through as null.
            return value?.Replace("\"", "\\\"");
        }

        void ReadStderr()
        {
            try
            {
                var stream = ffmpeg.StandardError;
                // Reads and discards lines until the stream ends; any exception ends the reader
                // silently.
                while (stream.ReadLine() != null) { }
            }
            catch { }
        }

        /// <summary>
        /// Closing stdin signals end of input so ffmpeg finalizes the file; WaitForExit blocks
        /// until it does.
        /// </summary>
        /// <summary>
        /// Sends one frame to ffmpeg as raw BGRA at the size given to TryToOpenVideoFile; an image
        /// of another size or pixel format is first drawn scaled into that size. Does nothing
        /// when no video is open or the image is null.
        /// </summary>
        public void AddImage(SkiaSharp.SKBitmap image)
        {
            if (ffmpeg == null || image == null)
            {
                return;
            }

            try
            {
                int width = (int)outputSize.Width;
                int height = (int)outputSize.Height;
                SkiaSharp.SKBitmap frame = image;
                // Any mismatch in width, height or color type sends the image through the resizer,
                // which stretches it to fill the frame without keeping its aspect ratio, over
                // black.
                if (image.Width != width || image.Height != height || image.ColorType != SkiaSharp.SKColorType.Bgra8888)
                {
                    resizer ??= new SkiaSharp.SKBitmap(width, height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul);
                    using (var canvas = new SkiaSharp.SKCanvas(resizer))
                    {
                        canvas.Clear(SkiaSharp.SKColors.Black);
                        canvas.DrawBitmap(image, new SkiaSharp.SKRect(0, 0, width, height));
                    }
                    frame = resizer;
                }

                // Copies exactly one frame of bytes from the pixel memory, relying on frame being
                // width by height in Bgra8888 with rows packed at width times four.
                System.Runtime.InteropServices.Marshal.Copy(frame.GetPixels(), videoImage, 0, videoImage.Length);
                ffmpeg.StandardInput.BaseStream.Write(videoImage, 0, videoImage.Length);
                frames++;
            }
            catch (Exception _E)
            {
                EZLogger.Error(_E.ToString());
                ErrorOccured?.Invoke(_E.Message);
            }
        }

        public void Close()
        {
            try
            {
                if (ffmpeg != null)
                {
                    ffmpeg.StandardInput.Close();
                    ffmpeg.WaitForExit();
                    ffmpeg.Dispose();
                    ffmpeg = null;

                    // Raised only when a process was open; a second Close only disposes the
                    // resizer.
                    Finished?.Invoke(true);
                }
                resizer?.Dispose();
                resizer = null;
            }
            catch (Exception _E)
            {
                EZLogger.Error(_E.ToString());
                ErrorOccured?.Invoke(_E.Message);
                // Any failure while closing raises ErrorOccured and then Finished(false).
                Finished?.Invoke(false);
            }
        }

        public void Dispose()
        {
            Close();
        }

        public static string DoubleToString(double n)
        {
            // Invariant culture keeps a dot as the decimal separator whatever the system locale,
            // so ffmpeg reads values such as 29.97 correctly.
            return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
