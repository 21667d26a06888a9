using LSS.GUI.Utils;
using LSS.GUI.Plugins.VideoSceneContexts;
using LSS.GUI.DialogConstructor;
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
}
