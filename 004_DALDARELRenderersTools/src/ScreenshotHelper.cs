/*
 * Captures a rectangle of the main macOS display through CoreGraphics and CoreFoundation P/Invoke
 * and copies its pixels into a SkiaSharp bitmap. CaptureScreen first calls
 * EnsureScreenRecordingAccess and, if that fails, opens the Screen Recording settings and returns
 * without capturing. Otherwise it reads the display bounds and the scale from GetDisplayScale,
 * converts the request to pixel space when the scale is not 1, clips it with Intersect, takes a
 * CGImage of the clipped area and copies it row by row. Each row passes through the static rowData
 * buffer, which every call shares. Native objects obtained through Create or Copy calls are
 * released in finally blocks.
 */
using System;
using System.Drawing;
using LSS.Renderers.Tools;
using SkiaSharp;

namespace LSS.Renderers.Tools
{
    public class ScreenshotHelper
    {
        /// <summary>
        /// Staging buffer for one destination row (bitmap width times 4 bytes). It is reused across
        /// CaptureScreen calls and reallocated only when that row size changes.
        /// </summary>
        public static byte[] rowData;
        // --- Core Graphics P/Invoke (minimal) ---
        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGMainDisplayID")]
        private static extern uint CGMainDisplayID();

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayCreateImage")]
        private static extern IntPtr CGDisplayCreateImage(uint displayId);

        /// <summary>
        /// Returns a CGImage that the caller owns. CaptureScreen releases it with CFRelease in its
        /// outer finally, which covers every early return after creation.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayCreateImageForRect")]
        private static extern IntPtr CGDisplayCreateImageForRect(uint displayId, in CGRect rect);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGImageGetWidth")]
        private static extern int CGImageGetWidth(IntPtr image);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGImageGetHeight")]
        private static extern int CGImageGetHeight(IntPtr image);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGImageGetBytesPerRow")]
        private static extern int CGImageGetBytesPerRow(IntPtr image);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGImageGetDataProvider")]
        private static extern IntPtr CGImageGetDataProvider(IntPtr image);

        /// <summary>
        /// Returns a copy of the image bytes that the caller owns. CaptureScreen releases it in the
        /// inner finally once the rows have been copied.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDataProviderCopyData")]
        private static extern IntPtr CGDataProviderCopyData(IntPtr provider);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFDataGetBytePtr")]
        private static extern IntPtr CFDataGetBytePtr(IntPtr data);

        /// <summary>
        /// Releases each owned native object taken here: the display mode, the copied CFData and
        /// the CGImage.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
            EntryPoint = "CFRelease")]
        private static extern void CFRelease(IntPtr cf);

        // Permission helpers
        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGPreflightScreenCaptureAccess")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool CGPreflightScreenCaptureAccess();

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGRequestScreenCaptureAccess")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
        private static extern bool CGRequestScreenCaptureAccess();

        /// <summary>
        /// Four sequential doubles, so the layout matches CoreGraphics' origin-and-size rectangle
        /// of 64-bit CGFloat values that is passed to and returned from the native calls.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public readonly struct CGRect
        {
            public readonly double X;
            public readonly double Y;
            public readonly double Width;
            public readonly double Height;

            public CGRect(double x, double y, double width, double height)
            {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }
        }

        // Display helpers for scaling and clipping
        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayBounds")]
        private static extern CGRect CGDisplayBounds(uint displayId);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayPixelsWide")]
        private static extern UIntPtr CGDisplayPixelsWide(uint displayId);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayPixelsHigh")]
        private static extern UIntPtr CGDisplayPixelsHigh(uint displayId);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayCopyDisplayMode")]
        private static extern IntPtr CGDisplayCopyDisplayMode(uint displayId);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayModeGetWidth")]
        private static extern int CGDisplayModeGetWidth(IntPtr mode);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayModeGetHeight")]
        private static extern int CGDisplayModeGetHeight(IntPtr mode);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayModeGetPixelWidth")]
        private static extern int CGDisplayModeGetPixelWidth(IntPtr mode);

        [System.Runtime.InteropServices.DllImport(
            "/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics",
            EntryPoint = "CGDisplayModeGetPixelHeight")]
        private static extern int CGDisplayModeGetPixelHeight(IntPtr mode);

        /// <summary>
        /// Returns the overlap of two rectangles given as origin plus size. For a=(0,0,100,100) and
        /// b=(50,50,100,100) it yields (50,50,50,50).
        /// </summary>
        private static CGRect Intersect(in CGRect a, in CGRect b)
        {
            double x1 = Math.Max(a.X, b.X);
            double y1 = Math.Max(a.Y, b.Y);
            double x2 = Math.Min(a.X + a.Width, b.X + b.Width);
            double y2 = Math.Min(a.Y + a.Height, b.Y + b.Height);
            // Disjoint inputs give a negative span, which is clamped to 0. CaptureScreen treats a
            // zero width or height as nothing to capture, and the origin is still the larger of
            // the two origins.
            double w = Math.Max(0, x2 - x1);
            double h = Math.Max(0, y2 - y1);
            return new CGRect(x1, y1, w, h);
        }

        /// <summary>
        /// Computes the ratio of physical pixels to logical points for the display's current mode.
        /// If no mode is returned, it falls back to (1,1).
        /// </summary>
        private static (double sx, double sy) GetDisplayScale(uint displayId)
        {
            IntPtr mode = CGDisplayCopyDisplayMode(displayId);
            if (mode == IntPtr.Zero)
            {
                return (1.0, 1.0);
            }
            try
            {
                int logicalW = CGDisplayModeGetWidth(mode);
                int logicalH = CGDisplayModeGetHeight(mode);
                int pixelW = CGDisplayModeGetPixelWidth(mode);
                int pixelH = CGDisplayModeGetPixelHeight(mode);
                // For example, a logical width of 1440 and a pixel width of 2880 give sx = 2.0. A
                // zero logical size would divide by zero, so it maps to 1.0 instead.
                double sx = logicalW > 0 ? (double)pixelW / logicalW : 1.0;
                double sy = logicalH > 0 ? (double)pixelH / logicalH : 1.0;
                // Guards against a non-positive or NaN ratio, so callers always get a usable
                // positive scale.
                if (sx <= 0 || double.IsNaN(sx)) sx = 1.0;
                if (sy <= 0 || double.IsNaN(sy)) sy = 1.0;
                return (sx, sy);
            }
            finally
            {
                // The mode came from a Copy call, so it is released here even when the early
                // return inside try is taken.
                CFRelease(mode);
            }
        }

        // Ensure permission; optionally prompts the user if not granted
        public static bool EnsureScreenRecordingAccess(bool requestIfNeeded = true)
        {
            // Any exception from the native calls, such as the framework failing to load off
            // macOS, is swallowed and reported as no access.
            try
            {
                if (CGPreflightScreenCaptureAccess())
                {
                    return true;
                }
                if (requestIfNeeded)
                {
                    // This triggers the OS permission prompt. On recent macOS, the call can
                    // immediately return false even if the user later grants; so we still return
                    // whatever CGRequestScreenCaptureAccess says, but callers can recall preflight.
                    bool requested = CGRequestScreenCaptureAccess();
                    // The prompt result is returned as is. A false here does not stop a later
                    // preflight from succeeding.
                    return requested;
                }
            }
            catch
            {
                // ignore, assume no permission
            }
            // Reached when access is missing and no prompt was asked for, or when a native call
            // threw.
            return false;
        }

        // Opens System Settings to Screen Recording pane
        public static void OpenScreenRecordingSettings()
        {
            // The fallback runs only if starting the open process throws. A nonzero exit from open
            // does not reach the catch.
            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "open",
                    Arguments = "x-apple.systempreferences:com.apple.preference.security?Privacy_ScreenCapture",
                    UseShellExecute = false,
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch
            {
                // Fallback to generic Security pref
                try
                {
                    // A failure of this second attempt is ignored, so the method never throws.
                    var psi = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "open",
                        Arguments = "/System/Library/PreferencePanes/Security.prefPane",
                        UseShellExecute = false,
                    };
                    System.Diagnostics.Process.Start(psi);
                }
                catch { }
            }
        }

        // Captures the main display and copies into the provided SkiaSharp bitmap.
        public static void CaptureScreen(ref SkiaSharp.SKBitmap skBitmap, System.Drawing.Rectangle rectangle)
        {
            // Ensure access before attempting capture
            if (!EnsureScreenRecordingAccess(requestIfNeeded: true))
            {
                // Prompt user if first time or previously denied
                // Guide to settings
                OpenScreenRecordingSettings();
                // Don't capture if denied; leave bitmap untouched
                return;
            }

            // Only the main display is captured. Both the rectangle's coordinates and the display
            // bounds below are compared in that display's space.
            uint displayId = CGMainDisplayID();

            // Inputs (treat as logical points)
            var inRect = new CGRect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
            // Display geometry in logical points
            var displayRectPts = CGDisplayBounds(displayId);

            // The scale decides whether the rectangle and bounds are converted to pixels and
            // whether the bitmap is resized.
            var (scaleX, scaleY) = GetDisplayScale(displayId);

            // If scaling > 1 (retina), convert rects to pixel space
            if (scaleX != 1.0 || scaleY != 1.0)
            {
                // Only the size is multiplied by the scale; the origin is just rounded. At scale
                // 2, the rectangle (10,20,100,50) becomes (10,20,200,100).
                inRect = new CGRect(
                    Math.Round(inRect.X),
                    Math.Round(inRect.Y),
                    Math.Round(inRect.Width * scaleX),
                    Math.Round(inRect.Height * scaleY)
                );
                // Ensure destination bitmap has pixel dimensions equal to requested physical size
                if (skBitmap.Width != (int)Math.Round(inRect.Width) || skBitmap.Height != (int)Math.Round(inRect.Height))
                {
                    // Keeps the bitmap's color and alpha types, disposes the old bitmap and hands
                    // the new one back through ref. The caller must not keep using its previous
                    // bitmap reference.
                    var info = new SkiaSharp.SKImageInfo((int)Math.Round(inRect.Width), (int)Math.Round(inRect.Height), skBitmap.ColorType, skBitmap.AlphaType);
                    skBitmap.Dispose();
                    skBitmap = new SkiaSharp.SKBitmap(info);
                }
                // Scales the display bounds into the same pixel space so the intersection below
                // compares like units.
                displayRectPts = new CGRect(
                    Math.Round(displayRectPts.X * scaleX),
                    Math.Round(displayRectPts.Y * scaleY),
                    Math.Round(displayRectPts.Width * scaleX),
                    Math.Round(displayRectPts.Height * scaleY)
                );
            }

            // Clip to display bounds
            var clipped = Intersect(inRect, displayRectPts);
            // Returning here can still leave the caller with a freshly resized bitmap whose pixels
            // were never written.
            if (clipped.Width <= 0 || clipped.Height <= 0)
            {
                return; // fully outside
            }

            // Obtain a screenshot of the clipped region as CGImage
            IntPtr cgImage = CGDisplayCreateImageForRect(displayId, in clipped);
            if (cgImage == IntPtr.Zero)
            {
                return; // likely missing Screen Recording permission
            }

            // Everything after creation runs under this try so the CGImage is released on every
            // exit path.
            try
            {
                // Get image properties and pixel buffer
                int imgWidth = CGImageGetWidth(cgImage);
                int imgHeight = CGImageGetHeight(cgImage);
                // The source row stride can exceed width times 4 because of padding, so source
                // rows are addressed with this value rather than the copy width.
                int bytesPerRow = CGImageGetBytesPerRow(cgImage);

                // The provider is obtained through a Get call and is not owned, so it is not
                // released.
                var provider = CGImageGetDataProvider(cgImage);
                if (provider == IntPtr.Zero)
                {
                    return;
                }

                var cfData = CGDataProviderCopyData(provider);
                if (cfData == IntPtr.Zero)
                {
                    return;
                }

                try
                {
                    IntPtr bytePtr = CFDataGetBytePtr(cfData);
                    if (bytePtr == IntPtr.Zero)
                    {
                        return;
                    }

                    // Copy pixels into SKBitmap. We assume the capture format is 32-bit BGRA, 8:8:8:8.
                    // SkiaSharp expects RGBA or BGRA layouts depending on platform; on macOS, SKColorType.Bgra8888 works.
                    // For safety, we copy row by row to match bytesPerRow.
                    IntPtr dstPtr = skBitmap.GetPixels();
                    // Throwing here still releases cfData and cgImage through both finally blocks.
                    if (dstPtr == IntPtr.Zero)
                    {
                        throw new InvalidOperationException("SKBitmap not allocated.");
                    }
                    // Destination rows are taken as tightly packed 4-byte pixels, matching the
                    // size used to allocate rowData.
                    int dstRowBytes = skBitmap.Width * 4; // assuming 32-bit
                    // Copies the narrowest of the image, the bitmap and the clipped area. For a
                    // 200-wide clip into a 200-wide bitmap, 800 bytes are copied per row; narrower
                    // results leave the rest of each bitmap row unchanged.
                    int copyWidth = Math.Min(Math.Min(imgWidth, skBitmap.Width), (int)clipped.Width);
                    int rowBytesToCopy = copyWidth * 4;

                    // rowBytesToCopy never exceeds the buffer, because copyWidth is at most the
                    // bitmap width.
                    if (rowData == null || rowData.Length != dstRowBytes)
                        rowData = new byte[dstRowBytes];
                    // Rows are limited in the same way, and pixels below the copied rows keep
                    // their previous contents.
                    int rowsToCopy = Math.Min(Math.Min(imgHeight, skBitmap.Height), (int)clipped.Height);
                    for (int y = 0; y < rowsToCopy; y++)
                    {
                        // Source offsets step by the native stride, while destination offsets step
                        // by the bitmap's packed row size; the copied area lands in the bitmap's
                        // top-left corner.
                        IntPtr src = IntPtr.Add(bytePtr, y * bytesPerRow);
                        IntPtr dst = IntPtr.Add(dstPtr, y * dstRowBytes);
                        // Each row goes from native memory into the managed buffer, then from the
                        // buffer into the bitmap's pixel memory.
                        System.Runtime.InteropServices.Marshal.Copy(src, rowData, 0, rowBytesToCopy);
                        System.Runtime.InteropServices.Marshal.Copy(rowData, 0, dst, rowBytesToCopy);
                    }
                    GC.KeepAlive(dstPtr);
                    GC.KeepAlive(bytePtr);
                }
                finally
                {
                    // The copied bytes are not needed after the loop, so the CFData is released
                    // before the image.
                    CFRelease(cfData);
                }

                GC.KeepAlive(provider);
            }
            finally
            {
                // Runs last, after cfData has been released by the inner finally, and on every
                // return or exception after the image was created.
                CFRelease(cgImage);
            }
        }
    }
}
