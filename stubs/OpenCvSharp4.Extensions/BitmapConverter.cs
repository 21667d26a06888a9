// Stand-in for OpenCvSharp4.Extensions' BitmapConverter.ToBitmap, written from the program's caller.
// The real one gives a System.Drawing (GDI+) bitmap, which does not work on Linux; this one gives an
// SkiaSharp SKBitmap of unpremultiplied BGRA pixels instead, the bitmap that the
// SkiaSharp.Views.Desktop.Common stand-in's ToSKBitmap takes. Grey (1 channel), BGR (3) and BGRA (4)
// images of 8-bit channels are converted; others throw, as the real one does.
using System;
using OpenCvSharp;
using SkiaSharp;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static unsafe SKBitmap ToBitmap(this Mat src)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }
            if (src.Empty() || src.Dims > 2)
            {
                throw new ArgumentException("The image is empty or not two-dimensional.", nameof(src));
            }
            if (src.Depth() != MatType.CV_8U)
            {
                throw new ArgumentException("Only images of 8-bit channels are converted.", nameof(src));
            }

            using var bgra = new Mat();
            switch (src.Channels())
            {
                case 1:
                    Cv2.CvtColor(src, bgra, ColorConversionCodes.GRAY2BGRA);
                    break;
                case 3:
                    Cv2.CvtColor(src, bgra, ColorConversionCodes.BGR2BGRA);
                    break;
                case 4:
                    src.CopyTo(bgra);
                    break;
                default:
                    throw new ArgumentException("Only images of 1, 3 or 4 channels are converted.", nameof(src));
            }

            var bitmap = new SKBitmap(new SKImageInfo(bgra.Width, bgra.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            byte* dst = (byte*)bitmap.GetPixels();
            int rowLength = bgra.Width * 4;
            for (int y = 0; y < bgra.Height; y++)
            {
                Buffer.MemoryCopy((void*)bgra.Ptr(y), dst + (long)y * bitmap.RowBytes, bitmap.RowBytes, rowLength);
            }
            return bitmap;
        }
    }
}
