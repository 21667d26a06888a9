// Stand-in for SkiaSharp.Views.Desktop.Common's Extensions.ToSKBitmap, written from the program's
// caller. The real one takes a System.Drawing (GDI+) bitmap, which does not work on Linux; here the
// bitmap it takes is the one the OpenCvSharp4.Extensions stand-in's BitmapConverter.ToBitmap gives: an
// SKBitmap of unpremultiplied BGRA pixels. Its pixels are converted into a new SKBitmap of the
// platform's colour type, premultiplied, as the real one gives.
using System;
using SkiaSharp;

namespace SkiaSharp.Views.Desktop
{
    public static class Extensions
    {
        public static SKBitmap ToSKBitmap(this SKBitmap bitmap)
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            var result = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
            using (var pixmap = bitmap.PeekPixels())
            {
                if (!pixmap.ReadPixels(result.Info, result.GetPixels(), result.RowBytes))
                {
                    result.Dispose();
                    throw new ArgumentException("The bitmap's pixels cannot be converted.", nameof(bitmap));
                }
            }
            return result;
        }
    }
}
