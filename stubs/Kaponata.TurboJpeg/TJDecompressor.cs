// Stand-in for Kaponata.TurboJpeg's TJDecompressor, written from the program's callers: a JPEG is decoded
// by SkiaSharp and its pixels written out in the pixel format asked for.
using System;
using SkiaSharp;

namespace Kaponata.TurboJpeg
{
    /// <summary>The byte order of a decoded pixel.</summary>
    public enum TJPixelFormat
    {
        /// <summary>Alpha, red, green, blue: 4 bytes.</summary>
        ARGB
    }

    [Flags]
    public enum TJFlags
    {
        /// <summary>Asks for the fastest inverse DCT; SkiaSharp chooses its own, so it changes nothing here.</summary>
        FASTDCT
    }

    public class TJDecompressor : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Decodes the JPEG in jpegBuf into outBuf, row after row with no padding; throws when the data is
        /// not a JPEG or outBuf is too small.
        /// </summary>
        public void Decompress(ReadOnlySpan<byte> jpegBuf, Span<byte> outBuf, TJPixelFormat destPixelFormat, TJFlags flags,
            out int width, out int height, out int stride)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(TJDecompressor));

            using var data = SKData.CreateCopy(jpegBuf);
            using var codec = SKCodec.Create(data);
            if (codec == null || codec.EncodedFormat != SKEncodedImageFormat.Jpeg)
                throw new InvalidOperationException("Not a JPEG image");
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            using var bitmap = new SKBitmap(info);
            var result = codec.GetPixels(info, bitmap.GetPixels());
            if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
                throw new InvalidOperationException($"JPEG decoding failed: {result}");

            width = info.Width;
            height = info.Height;
            stride = width * 4;
            if (outBuf.Length < stride * height)
                throw new ArgumentException("The output buffer is too small for the image", nameof(outBuf));

            ReadOnlySpan<byte> bgra = bitmap.GetPixelSpan();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int s = y * bitmap.RowBytes + x * 4;
                    int d = y * stride + x * 4;
                    // BGRA in, ARGB out.
                    outBuf[d] = bgra[s + 3];
                    outBuf[d + 1] = bgra[s + 2];
                    outBuf[d + 2] = bgra[s + 1];
                    outBuf[d + 3] = bgra[s];
                }
            }
        }

        public void Dispose() => _disposed = true;
    }
}
