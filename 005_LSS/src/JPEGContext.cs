/*
 * Pairs a timeline item with its SKBitmap thumbnail; the global alias lets every file in the
 * project call this struct ThumbnailPair, and the read-only properties return the same two fields
 * under other names.
 */
global using ThumbnailPair = BlendSample;
using SkiaSharp;
using System.Collections.Generic;
using System.Text.Json;
using System;

public struct BlendSample {
    public ITimelineItem Element;
    public SKBitmap Thumbnail;

    public BlendSample(ITimelineItem element, SKBitmap thumbnail) {
        Element = null!;
        Thumbnail = null!;

        Element = element;
        Thumbnail = thumbnail;
    }

    // The names its callers use (ThumbnailPair repeats this struct under another name, issue 6).
    public ITimelineItem DrawingImageBuffer => Element;
    public ITimelineItem PreviewFrame => Element;
    public SKBitmap NumPixels => Thumbnail;
    public SKBitmap ShaderImage => Thumbnail;
    public SKBitmap SkBitmap => Thumbnail;
    public SKBitmap bitmap => Thumbnail;
}
