using System.IO;
using FenbeRa.Video;
using OpenCvSharp;
using SkiaSharp;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class OpenVideoTests
{
    sealed class Receiver : ICustomSampleGrabber
    {
        public VideoInfo VideoInfo { get; set; }
        public SKBitmap? Frame;
        public void Grab(SKBitmap? frame) => Frame = frame;
    }

    [Fact]
    public void VideoOpenedThroughOpenCVShowsItsFramesColoursAndSize()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
        try
        {
            using (var writer = new VideoWriter(path, FourCC.MJPG, 25, new Size(32, 16)))
            using (var frame = new Mat(16, 32, MatType.CV_8UC3, new Scalar(200, 40, 10))) // blue, green, red
            {
                Assert.True(writer.IsOpened());
                for (int i = 0; i < 5; i++) writer.Write(frame);
            }
            var receiver = new Receiver();
            var videos = new VideoPanelMethods();

            new OpenVideo(OpenVideo.Type.OpenCV, path, receiver).Execute(videos);
            Assert.True(videos.GetVideoPlayer(1, out var player));
            player.SetTime(0);
            player.Update();

            Assert.Equal(32u, receiver.VideoInfo.Width);
            Assert.Equal(16u, receiver.VideoInfo.Height);
            Assert.Equal(25, receiver.VideoInfo.FrameRate, 1);
            var pixel = receiver.Frame!.GetPixel(16, 8);
            Assert.InRange(pixel.Red, 0, 25);
            Assert.InRange(pixel.Green, 25, 55);
            Assert.InRange(pixel.Blue, 185, 215);
            Assert.Equal(255, pixel.Alpha);
            videos.FinalizeExecutions();
        }
        finally
        {
            File.Delete(path);
        }
    }
}
