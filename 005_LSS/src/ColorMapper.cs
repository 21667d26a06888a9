/*
 * Samples colours from a rendered image onto the vertices of every pixel group in every strip of
 * an LED snapshot, storing red, green and blue on the vertex and the pixel's alpha in its Mode
 * field. The two Skia overloads first map each vertex into the viewport rectangle, optionally
 * mirrored, and then scale it to pixel coordinates. The System.Drawing overload uses vertex
 * coordinates directly as fractions of the bitmap size. The Skia overloads cut the strips into
 * chunks for Parallel.ForEach when the application context asks for parallel work, and otherwise
 * walk them in order. Vertices whose sample lands outside the image keep their colour, and
 * ComputeFitRect gives a unit-square rectangle with a given aspect ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Avalonia;

internal sealed class ColorMapper
{
    /// <summary>
    /// bitmap is read as a row-major array of width × height colours, so its length must cover
    /// width * height for any in-range index. Nothing is returned: the result is written into the
    /// snapshot's own point lists.
    /// </summary>
    public static void ApplyColorMap(SKColor[] bitmap, int width, int height, LedSnapshot snapshot, SKRect skiaViewPortation, bool flipX, bool flipY)
    {
        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            // The strips are put into a list so they can be cut into chunks of
            // ChunkIterators.DefaultChunkSize. Each chunk becomes one work item, run on at most as
            // many threads as there are processors.
            List<KeyValuePair<int, StripLayout>> supportList = snapshot.GetStrips().ToList();
            Parallel.ForEach(ChunkIterators.ChunkKeyValueTuples(supportList, ChunkIterators.DefaultChunkSize), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                (range) =>
                {
                    // Item1 of a chunk holds the strips that this work item handles.
                    IList<KeyValuePair<int, StripLayout>> localSupport = range.Item1;
                    for (int counter = 0; counter < localSupport.Count; counter++)
                    {
                        StripLayout strip = localSupport[counter].Value;
                        foreach (PixelGroup2 group in strip.Entries())
                        {
                            List<Vertex> points = group.GetPoints();
                            // The loop runs to GetPointCount() rather than the list's Count, so
                            // only that many points are coloured.
                            for (int pointIndex = 0; pointIndex < group.GetPointCount(); pointIndex++)
                            {
                                float x = points[pointIndex].X, y = points[pointIndex].Y;
                                // Normalise x into the viewport: with Left 0.25 and Width 0.5, a
                                // point at 0.3 becomes (0.3 - 0.25) / 0.5 = 0.1. A width of 0.0001
                                // or less is not divided by, and x is set to the Left value itself
                                // instead.
                                if (skiaViewPortation.Width > (float)0.0001) x = (float)((x - skiaViewPortation.Left) / skiaViewPortation.Width);
                                else x = (float)skiaViewPortation.Left;
                                // Mirroring happens after normalising, so 0.1 becomes 0.9.
                                if (flipX) x = 1f - x;
                                if (skiaViewPortation.Height > (float)0.0001) y = (float)((y - skiaViewPortation.Top) / skiaViewPortation.Height);
                                else y = (float)skiaViewPortation.Top;
                                if (flipY) y = 1f - y;

                                // The int cast truncates toward zero, so with width 200 the 0.9
                                // above gives sampleX 180. A value between -1 and 0 also truncates
                                // to 0 and still samples the first column or row.
                                int sampleX = (int)(x * width), sampleY = (int)(y * height);
                                // Samples that fall outside the image leave the vertex as it was.
                                if ((0 <= sampleX) && (sampleX < width) && (0 <= sampleY) && (sampleY < height))
                                {
                                    SKColor sample = bitmap[(sampleY * width) + sampleX];
                                    Vertex vertex = points[pointIndex];
                                    vertex.Red = sample.Red;
                                    vertex.Green = sample.Green;
                                    vertex.Blue = sample.Blue;
                                    vertex.Mode = sample.Alpha;
                                    // The changed vertex is written back to the same slot of the
                                    // list, which keeps the update even if Vertex is a value type.
                                    points[pointIndex] = vertex;
                                }
                            }
                        }
                    }
                }
            );
            // Returning here keeps the sequential path below from running a second time.
            return;
        }

        // Sequential path: the same per-point mapping as above, run on the calling thread.
        foreach (KeyValuePair<int, StripLayout> kvp in snapshot.GetStrips())
        {
            foreach (PixelGroup2 group in kvp.Value.Entries())
            {
                List<Vertex> points = group.GetPoints();
                for (int pointIndex = 0; pointIndex < group.GetPointCount(); pointIndex++)
                {
                    float x = points[pointIndex].X, y = points[pointIndex].Y;
                    if (skiaViewPortation.Width > (float)0.0001) x = (float)((x - skiaViewPortation.Left) / skiaViewPortation.Width);
                    else x = (float)skiaViewPortation.Left;
                    if (flipX) x = 1f - x;
                    if (skiaViewPortation.Height > (float)0.0001) y = (float)((y - skiaViewPortation.Top) / skiaViewPortation.Height);
                    else y = (float)skiaViewPortation.Top;
                    if (flipY) y = 1f - y;

                    int sampleX = (int)(x * width), sampleY = (int)(y * height);
                    if ((0 <= sampleX) && (sampleX < width) && (0 <= sampleY) && (sampleY < height))
                    {
                        SKColor sample = bitmap[(sampleY * width) + sampleX];
                        Vertex vertex = points[pointIndex];
                        vertex.Red = sample.Red;
                        vertex.Green = sample.Green;
                        vertex.Blue = sample.Blue;
                        vertex.Mode = sample.Alpha;
                        points[pointIndex] = vertex;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same mapping as the array overload but reads straight from the SKBitmap's pixel
    /// memory. The index sampleY * width + sampleX treats that memory as width SKColor values per
    /// row.
    /// </summary>
    public static unsafe void ApplyColorMap(SKBitmap bitmap, LedSnapshot snapshot, SKRect skiaViewPortation, bool flipX, bool flipY)
    {
        int width = bitmap.Width, height = bitmap.Height;
        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            List<KeyValuePair<int, StripLayout>> supportList = snapshot.GetStrips().ToList();
            Parallel.ForEach(ChunkIterators.ChunkKeyValueTuples(supportList, ChunkIterators.DefaultChunkSize), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                (range) =>
                {
                    IList<KeyValuePair<int, StripLayout>> localSupport = range.Item1;
                    // Each work item takes its own copy of the pixel pointer, and the pixels are
                    // only read.
                    SKColor* ptr = (SKColor*)bitmap.GetPixels();
                    for (int counter = 0; counter < localSupport.Count; counter++)
                    {
                        StripLayout strip = localSupport[counter].Value;
                        foreach (PixelGroup2 group in strip.Entries())
                        {
                            List<Vertex> points = group.GetPoints();
                            for (int pointIndex = 0; pointIndex < group.GetPointCount(); pointIndex++)
                            {
                                float x = points[pointIndex].X, y = points[pointIndex].Y;
                                if (skiaViewPortation.Width > (float)0.0001) x = (float)((x - skiaViewPortation.Left) / skiaViewPortation.Width);
                                else x = (float)skiaViewPortation.Left;
                                if (flipX) x = 1f - x;
                                if (skiaViewPortation.Height > (float)0.0001) y = (float)((y - skiaViewPortation.Top) / skiaViewPortation.Height);
                                else y = (float)skiaViewPortation.Top;
                                if (flipY) y = 1f - y;

                                int sampleX = (int)(x * width), sampleY = (int)(y * height);
                                if ((0 <= sampleX) && (sampleX < width) && (0 <= sampleY) && (sampleY < height))
                                {
                                    SKColor sample = *(ptr + ((sampleY * width) + sampleX));
                                    Vertex vertex = points[pointIndex];
                                    vertex.Red = sample.Red;
                                    vertex.Green = sample.Green;
                                    vertex.Blue = sample.Blue;
                                    vertex.Mode = sample.Alpha;
                                    points[pointIndex] = vertex;
                                }
                            }
                        }
                    }
                }
            );
            return;
        }

        // Sequential path, reading through the same pixel pointer.
        SKColor* pixels = (SKColor*)bitmap.GetPixels();
        foreach (KeyValuePair<int, StripLayout> kvp in snapshot.GetStrips())
        {
            foreach (PixelGroup2 group in kvp.Value.Entries())
            {
                List<Vertex> points = group.GetPoints();
                for (int pointIndex = 0; pointIndex < group.GetPointCount(); pointIndex++)
                {
                    float x = points[pointIndex].X, y = points[pointIndex].Y;
                    if (skiaViewPortation.Width > (float)0.0001) x = (float)((x - skiaViewPortation.Left) / skiaViewPortation.Width);
                    else x = (float)skiaViewPortation.Left;
                    if (flipX) x = 1f - x;
                    if (skiaViewPortation.Height > (float)0.0001) y = (float)((y - skiaViewPortation.Top) / skiaViewPortation.Height);
                    else y = (float)skiaViewPortation.Top;
                    if (flipY) y = 1f - y;

                    int sampleX = (int)(x * width), sampleY = (int)(y * height);
                    if ((0 <= sampleX) && (sampleX < width) && (0 <= sampleY) && (sampleY < height))
                    {
                        SKColor sample = *(pixels + ((sampleY * width) + sampleX));
                        Vertex vertex = points[pointIndex];
                        vertex.Red = sample.Red;
                        vertex.Green = sample.Green;
                        vertex.Blue = sample.Blue;
                        vertex.Mode = sample.Alpha;
                        points[pointIndex] = vertex;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Vertex X and Y are used as fractions of the bitmap size, with no viewport, no mirroring and
    /// no parallel path. With width 100, a point at X 0.25 samples column 25.
    /// </summary>
    public static unsafe void ApplyColorMap(System.Drawing.Bitmap bitmap, LedSnapshot snapshot)
    {
        int width = bitmap.Width, height = bitmap.Height;
        System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(0, 0, width, height);
        // Locking with Format32bppArgb gives four bytes per pixel whatever the bitmap's own
        // format, and the fixed byte offsets below depend on that.
        System.Drawing.Imaging.BitmapData bitmapDataImpl = bitmap.LockBits(bounds, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        try
        {
            byte* ptr = (byte*)(void*)bitmapDataImpl.Scan0;
            foreach (KeyValuePair<int, StripLayout> kvp in snapshot.GetStrips())
            {
                foreach (PixelGroup2 group in kvp.Value.Entries())
                {
                    List<Vertex> points = group.GetPoints();
                    for (int pointIndex = 0; pointIndex < group.GetPointCount(); pointIndex++)
                    {
                        int sampleX = (int)(points[pointIndex].X * width), sampleY = (int)(points[pointIndex].Y * height);
                        if ((0 <= sampleX) && (sampleX < width) && (0 <= sampleY) && (sampleY < height))
                        {
                            // Rows are addressed by Stride, which can exceed width * 4: with
                            // Stride 800, pixel (10, 2) starts at byte 2 * 800 + 10 * 4 = 1640.
                            int offsetImp = (sampleY * bitmapDataImpl.Stride) + (sampleX * 4);

                            // In memory a Format32bppArgb pixel is stored as blue, green, red,
                            // alpha.
                            var B = ptr[offsetImp];
                            var G = ptr[offsetImp + 1];
                            var R = ptr[offsetImp + 2];
                            var A = ptr[offsetImp + 3];

                            Vertex vertex = points[pointIndex];
                            vertex.Red = R;
                            vertex.Green = G;
                            vertex.Blue = B;
                            vertex.Mode = A;
                            points[pointIndex] = vertex;
                        }
                    }
                }
            }
        }
        finally
        {
            // Unlocking in finally releases the bitmap even if a sampling step throws.
            bitmap.UnlockBits(bitmapDataImpl);
        }
    }

    /// <summary>
    /// Returns a rectangle inside the unit square with the same aspect ratio as size, centred along
    /// the shorter side.
    /// </summary>
    public static Avalonia.Rect ComputeFitRect(Size size)
    {
        float viewportx, viewporty, sizex, sizey;
        if (size.Height < size.Width)
        {
            viewportx = 0;
            // For a 200 × 100 size the ratio is 0.5, so the result is (0, 0.25, 1, 0.5), centred
            // vertically.
            viewporty = (float)(1 - (size.Height / size.Width)) / 2;
            sizex = 1;
            sizey = (float)size.Height / (float)size.Width;
        }
        else
        {
            // Taller and square sizes take this branch; a square gives (0, 0, 1, 1).
            viewportx = (float)(1 - (size.Width / size.Height)) / 2;
            viewporty = 0;
            sizex = (float)size.Width / (float)size.Height;
            sizey = 1;
        }
        return new Avalonia.Rect(viewportx, viewporty, sizex, sizey);
    }
}
