/*
 * Models a video scene as an ordered list of scene elements, each holding an optional generator
 * and a normalized rectangle, and drives those generators for LED rendering, live preview,
 * playback and XML persistence. PrepareForRender fills one shared CanvasState per element with a
 * mask, a time fraction, bounds and a colour effect, then hands it to that element's generator,
 * which appends render tasks. GeneratePreview calls it, merges the tasks' LED data and draws a
 * background image, element previews and the LEDs onto a Skia bitmap. A one-shot rebuild flag set
 * by ForceConfigurationRebuild is cleared after the next render pass. Playback calls fan out to
 * each generator, and the upload hash folds in settings and every element's hash.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media.Imaging;
using FenbeRa.Performance;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;

namespace LSS.Data.Scenes.VideoScenes
{
    public class VideoScene : SceneItem, IXmlPersistable
    {
        /// <summary>
        /// Fixed 16:9 size of 1280 by 720 pixels for live preview video.
        /// </summary>
        public const int LivePreviewVideoWidth = 1280;
        public const int LivePreviewVideoHeight = 720;

        public VideoScene()
        {
            // Subscribing here keeps the ReversedElements and VisibleElements change notifications
            // in step with every add, remove or clear on the element list.
            Elements.CollectionChanged += new NotifyCollectionChangedEventHandler(OnElementsChanged);
        }

        /// <summary>
        /// Static, so a change applies to every video scene at once.
        /// </summary>
        private static bool allowRefreshVideosPreview = true;
        private static bool allowRenderVideosPreview = true;

        public static bool AllowRefreshVideosPreview { get => allowRefreshVideosPreview; set => allowRefreshVideosPreview = value; }
        public static bool AllowRenderVideosPreview { get => allowRenderVideosPreview; set => allowRenderVideosPreview = value; }

        public override string TypeName => "SceneVideo";

        public override bool PreviewShowStrips => false;

        /// <summary>
        /// Scene length is the longest generator duration, and elements without a generator count
        /// as zero, so an empty scene reports 0. Example: generators of 4000 ms and 2500 ms give
        /// 4000. The setter ignores assignments because the value is always derived.
        /// </summary>
        public override long Duration
        {
            get
            {
                long maxDuration = 0;
                foreach (var e in elements)
                {
                    long d = 0;
                    if (e.Generator != null)
                    {
                        d = e.Generator.DurationMs;
                    }

                    if (d > maxDuration)
                    {
                        maxDuration = d;
                    }
                }
                return maxDuration;
            }
            set { }
        }

        /// <summary>
        /// True only when every element's generator reports ready. An empty scene counts as ready.
        /// </summary>
        public override bool IsReadyToRendering
        {
            get
            {
                foreach (var e in elements)
                {
                    if (!e.Generator.IsReadyToRendering)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // To preview in edit mode
        private PositionValue? editPreviewTime = null;
        public PositionValue? EditPreviewTime { get => editPreviewTime; set => editPreviewTime = value; }

        // Config
        private int speedPerc;
        /// <summary>
        /// A single canvas state reused for every element in PrepareForRender. Its contents are
        /// overwritten element by element, and Stop replaces it with a fresh instance.
        /// </summary>
        private CanvasState rvc = new CanvasState();
        /// <summary>
        /// Scene-wide colour adjustment. A clone of it is the starting effect for each element
        /// before that element's own settings are merged in.
        /// </summary>
        private ColorAdjustment vcs = new ColorAdjustment();

        // Properties
        private AvaloniaList<SceneElement> elements = new AvaloniaList<SceneElement>();

        public CanvasState RenderContext => rvc;
        public ColorAdjustment ColorSettings { get => vcs; set => vcs = value; }
        // The callers' names of ColorSettings (the same scene under the other name set).
        public ColorAdjustment VCS { get => ColorSettings; set => ColorSettings = value; }
        public ColorAdjustment SceneColorSettings { get => ColorSettings; set => ColorSettings = value; }
        internal AvaloniaList<SceneElement> Elements => elements;
        private bool isPaused = false;

        /// <summary>
        /// Builds a new list on every read, so callers get a reversed snapshot, not a live view of
        /// Elements.
        /// </summary>
        internal AvaloniaList<SceneElement> ReversedElements
        {
            get => new AvaloniaList<SceneElement>(Elements.Reverse());
        }

        /// <summary>
        /// The global PrioritizeTopLayers setting picks the order: the reversed copy when set, the
        /// stored list otherwise.
        /// </summary>
        internal AvaloniaList<SceneElement> VisibleElements
        {
            get
            {
                return ApplicationController.GetInstance().Context.PrioritizeTopLayers
                    ? ReversedElements
                    : Elements;
            }
        }

        //constants
        private ColorRGBW lowColorLevel = ColorsRGBW.Transparent;
        public ColorRGBW LowColorLevel { get => lowColorLevel; set => lowColorLevel = value; }

        /// <summary>
        /// Matches only the exact runtime type, so derived types do not match.
        /// </summary>
        public override bool ContainsSceneType(Type type)
        {
            return GetType() == type;
        }

        /// <summary>
        /// One-shot flag. ForceConfigurationRebuild sets it, the next PrepareForRender honours it
        /// and then clears it, and GeneratePreview clears it again at its end.
        /// </summary>
        private bool forceConfigRebuild = false;
        /// <summary>
        /// Must run before the returned tasks are read. For each element with a generator it builds
        /// or reuses an LED snapshot, computes the element's normalized time, sets the bounds, the
        /// flipped clip and the merged colour effect, and then lets the generator append tasks to
        /// refRenderTasks. Because rvc is shared, the state set for one element is overwritten by
        /// the next one.
        /// </summary>
        public override void PrepareForRender(ref List<ExtensionBase> refRenderTasks, RenderState2 rc)
        {
            rvc.SetClip(rc);

            for (int i = 0; i < elements.Count; i++)
            {
                var elem = elements[i];

                if (elem.Generator != null)
                {
                    var vpc = (LedSnapshot)null;
                    // Without a timeline there is no cached snapshot, so a fresh one is captured
                    // from the source on every call and its colours are cleared.
                    if (rc.Timeline == null)
                    {
                        vpc = new LedSnapshot();

                        vpc.Capture(rc.Source);
                        vpc.ClearColors();
                    }
                    else
                    {
                        // With a timeline, the snapshot for element index i is reused. It is
                        // recaptured only when it no longer matches the source or a rebuild was
                        // forced. Otherwise its colours are cleared only if the generator asks for
                        // it.
                        vpc = rc.Timeline.GetVideoPipesConfig(i);

                        bool needBuildConfig = vpc.IsOutdated(rc.Source);
                        needBuildConfig |= forceConfigRebuild;

                        if (needBuildConfig)
                        {
                            vpc.Capture(rc.Source);
                            vpc.ClearColors();
                        }
                        else if (elem.Generator.IsClearColorRequired)
                        {
                            vpc.ClearColors();
                        }
                    }

                    rvc.SetMask(vpc);

                    // Realtime preview follows the generator's own clock, while other modes derive
                    // milliseconds from progress times scene duration. The time is then wrapped
                    // into the generator's length and normalized. Example: 7000 ms on a 3000 ms
                    // generator gives 1000/3000, about 0.333. A zero-length generator gets 0.
                    long previewTime = rc.Mode == RenderState2.PreviewQuality.REALTIME_P
                        ? elem.Generator.PreviewTimeMs
                        : (long)(rc.Progress * rc.Duration);
                    rvc.SetTime(elem.Generator.DurationMs > 0 ? (previewTime % elem.Generator.DurationMs) / (float)elem.Generator.DurationMs : 0.0);

                    // The bounds keep the unflipped rectangle, and the clip below gets the flipped
                    // one.
                    float x1 = (float)elem.Rect.Left;
                    float y1 = (float)elem.Rect.Top;
                    float x2 = (float)elem.Rect.Right;
                    float y2 = (float)elem.Rect.Bottom;
                    rvc.SetBounds(new SKRect(x1, y1, x2, y2));

                    // Swapping the edges mirrors the clip horizontally and leaves Left greater
                    // than Right. InvertY does the same vertically.
                    if (elem.InvertX)
                    {
                        float temp = x1;

                        x1 = x2;
                        x2 = temp;
                    }

                    if (elem.InvertY)
                    {
                        float temp = y1;

                        y1 = y2;
                        y2 = temp;
                    }

                    rvc.GetClip().Bounds = new SKRect(x1, y1, x2, y2);
                    rvc.GetClip().ScaleX = rc.FirstPixel;
                    rvc.GetClip().ScaleY = rc.LastPixel;

                    rvc.SetIsEnabled(elem.InvertX);
                    rvc.SetIsLocked(elem.InvertY);
                    // Each element gets its own clone of the scene colour settings, so the
                    // realtime brightness override and the merge below never change vcs itself.
                    rvc.SetEffect(vcs.Clone());

                    // Realtime preview forces brightness to 1.0 before the element's own settings
                    // are merged over it.
                    if (rc.Mode == RenderState2.PreviewQuality.REALTIME_P)
                    {
                        rvc.GetEffect().Brightness = 1.0;
                    }

                    rvc.GetEffect().MergeFrom(elem.ColorSettings);

                    elem.Generator.PrepareForRender(ref refRenderTasks, rvc, rc.Brightness, true);
                }
            }

            // The flag is cleared only after the loop, so every element's snapshot sees the forced
            // rebuild.
            if (forceConfigRebuild)
            {
                forceConfigRebuild = false;
            }
        }

        RenderTargetBitmap videoPreviewBitmap = null;
        /// <summary>
        /// Renders one frame into a new bitmap of the requested size. It builds a RenderState2 with
        /// progress time/Duration, brightness 255 and no timeline, runs PrepareForRender, and
        /// merges the LED data read from every task. It then draws the background image, the
        /// element previews and the LEDs. A ledSize of zero or less selects the full-scale image
        /// over the unit rectangle; a positive ledSize selects the scene image over a viewport
        /// computed from progress.
        /// </summary>
        public override SKBitmap GeneratePreview(long time, int previewWidth, int previewHeight, float ledSize = -1f, RenderState2.PreviewQuality renderType = RenderState2.PreviewQuality.REALTIME_P, SKBitmap waterMark = null)
        {
            var bitmap = new SKBitmap(previewWidth, previewHeight);

            var webViews = ApplicationController.GetInstance().Context.WEViews;
            var canvas = new SKCanvas(bitmap);
            try
            {
                canvas.Clear(SKColors.Black);

                var wc = ApplicationController.GetInstance().Context;
                var leds = wc.WEStrips;
                RenderState2 rc = new RenderState2();
                rc.Mode = renderType;
                rc.Source = leds;
                rc.Duration = Duration;
                // Progress is the fraction of the scene played. Example: time 1500 on a 6000 ms
                // scene gives 0.25.
                rc.Progress = (double)time / Duration;
                rc.Brightness = 255;

                List<ExtensionBase> rrt = new List<ExtensionBase>();

                PrepareForRender(ref rrt, rc);

                // Collects the LED data of all render tasks into one set for the preview renderer.
                LedStripSet dd = new LedStripSet();

                for (int i = 0; i < rrt.Count; i++)
                {
                    var item = rrt[i];
                    var groupData = new LedStripSet();

                    List<BlendSample> pStatic = null;

                    // Each task fills a fresh set, which is merged into dd only if the task leaves
                    // it non-null.
                    item.ReadItems(ref groupData, ref pStatic);

                    if (groupData != null)
                    {
                        dd.MergeFrom(groupData);
                    }
                }

                if (ledSize <= 0)
                {
                    // The unit rectangle maps the whole normalized scene onto the bitmap, so the
                    // render rectangle below becomes (0, 0, width, height).
                    var previewRect = new Rect(0, 0, 1, 1);

                    {
                        if (webViews.FullscalePreviewImage != null)
                        {
                            // Background opacity is the 0 to 100 intensity scaled to a byte.
                            // Example: 40 becomes 102.
                            DrawPreviewImage(
                                webViews.FullscalePreviewImage,
                                canvas,
                                previewRect,
                                previewWidth,
                                previewHeight,
                                (byte)((float)webViews.BackgroundIntensityInt * 255 / 100)
                            );
                        }

                        DrawVideoElementPreviews(canvas, previewWidth, previewHeight);

                        // Shifting by -X/Width and scaling by 1/Width maps the chosen rectangle
                        // onto the bitmap. With the unit rectangle this leaves the placement
                        // unchanged.
                        ApplicationController.GetInstance().Context.PreviewRenderer.Render(
                            dd,
                            canvas,
                            new Rect(
                                -(double)previewWidth * previewRect.X / previewRect.Width,
                                -(double)previewHeight * previewRect.Y / previewRect.Height,
                                previewWidth / previewRect.Width,
                                previewHeight / previewRect.Height
                            ),
                            ledSize
                        );
                    }
                }
                else
                {
                    // The viewport is computed from scene progress and the bitmap size.
                    var previewViewport = ComputePreviewBounds(
                        rc.Progress,
                        previewWidth,
                        previewHeight
                    );

                    {
                        if (webViews.ScenePreviewImage != null)
                        {
                            DrawPreviewImage(
                                webViews.ScenePreviewImage,
                                canvas,
                                previewViewport,
                                previewWidth,
                                previewHeight,
                                (byte)((float)webViews.BackgroundIntensityInt * 255 / 100)
                            );
                        }

                        DrawVideoElementPreviews(canvas, previewWidth, previewHeight);

                        // Example: a viewport at X 0.25 with width 0.5 on a 400 px bitmap gives
                        // left -200 and width 800, so the viewport's region fills the bitmap.
                        ApplicationController.GetInstance().Context.PreviewRenderer.Render(
                            dd,
                            canvas,
                            new Rect(
                                -(double)previewWidth * previewViewport.X / previewViewport.Width,
                                -(double)previewHeight * previewViewport.Y / previewViewport.Height,
                                previewWidth / previewViewport.Width,
                                previewHeight / previewViewport.Height
                            ),
                            ledSize
                        );
                    }
                }

                // The watermark is stretched over the whole bitmap with alpha 180 out of 255.
                if (waterMark != null)
                {
                    using var renderingPaint = new SKPaint
                    {
                        IsAntialias = true,
                        FilterQuality = SKFilterQuality.Medium,
                        Color = SKColors.White.WithAlpha(180), // Semi-transparent
                    };

                    canvas.DrawBitmap(
                        waterMark,
                        SKRect.Create(previewWidth * 0, 0, previewWidth, previewHeight),
                        renderingPaint
                    );
                }

                // PrepareForRender above has normally cleared the flag already. This check clears
                // it again.
                if (forceConfigRebuild)
                {
                    forceConfigRebuild = false;
                }
            }
            finally
            {
                // The canvas is released on every path, including when rendering throws.
                canvas.Dispose();
            }
            return bitmap;
        }

        /// <summary>
        /// Maps rect into the viewport's own unit space, where the viewport's top-left becomes 0
        /// and its bottom-right becomes 1. Example: a left edge of 0.5 in a viewport spanning 0.25
        /// to 0.75 gives (0.5 - 0.25) / 0.5 = 0.5.
        /// </summary>
        public static SKRect TransformToViewport(SKRect rect, SKRect viewport)
        {
            float viewportWidth = viewport.Right - viewport.Left;
            float viewportHeight = viewport.Bottom - viewport.Top;

            // Protection against zero or very small sizes
            if (Math.Abs(viewportWidth) < 0.000001f || Math.Abs(viewportHeight) < 0.000001f)
            {
                return new SKRect(0, 0, 0, 0);
            }

            // Normalize by viewport size and shift
            float left = (rect.Left - viewport.Left) / viewportWidth;
            float top = (rect.Top - viewport.Top) / viewportHeight;
            float right = (rect.Right - viewport.Left) / viewportWidth;
            float bottom = (rect.Bottom - viewport.Top) / viewportHeight;

            return new SKRect(left, top, right, bottom);
        }

        /// <summary>
        /// Only sets the flag. The actual rebuild happens on the next PrepareForRender.
        /// </summary>
        public void ForceConfigurationRebuild() => forceConfigRebuild = true;

        /// <summary>
        /// Lets each generator draw its own preview before the LED layer is drawn over it. Each
        /// element's rectangle is scaled to pixels, flipped if inverted, normalized back to 0..1,
        /// mapped into a viewport computed from that element's own position, and scaled to pixels
        /// again. Opacity is the global setting scaled to a byte; for example, 0.5 becomes 127.
        /// </summary>
        private void DrawVideoElementPreviews(SKCanvas canvas, int previewWidth, int previewHeight)
        {
            // + loop through the elements of the scene
            byte layerBrightness = (byte)(ApplicationController.GetInstance().Context.WESettings.VideoScenePreviewOpacity * 255);
            for (int i = 0; i < elements.Count; i++)
            {
                var elem = elements[i];

                if (elem.Generator != null)
                {
                    // The element's own preview clock sets both its position and the frame shown,
                    // not the time passed to GeneratePreview.
                    var elemTime = elem.Generator.PreviewTimeMs;
                    float elemPosition = 0;
                    if (elem.Generator.DurationMs > 0)
                    {
                        // Position is the fraction played. Example: 1500 ms of 6000 ms gives 0.25.
                        // Zero-length generators stay at 0.
                        elemPosition = (float)elemTime / elem.Generator.DurationMs;
                    }
                    else
                    {
                        elemPosition = 0;
                    }

                    // Element size
                    float x1 = (float)elem.Rect.Left * previewWidth;
                    float y1 = (float)elem.Rect.Top * previewHeight;
                    float x2 = (float)elem.Rect.Right * previewWidth;
                    float y2 = (float)elem.Rect.Bottom * previewHeight;

                    if (elem.InvertX)
                    {
                        float temp = x1;

                        x1 = x2;
                        x2 = temp;
                    }

                    if (elem.InvertY)
                    {
                        float temp = y1;

                        y1 = y2;
                        y2 = temp;
                    }


                    // Calculate the size of the element in pixels for the viewport
                    var elemRectAtViewport = new SKRect(x1, y1, x2, y2);

                    // Normalize the element coordinates relative to the grid
                    var viewport = ComputePreviewBounds(
                        elemPosition,
                        previewWidth,
                        previewHeight
                    );

                    // Dividing by the bitmap size undoes the pixel scaling above, so only the
                    // flips remain in effect.
                    var elemRectNormalized = new SKRect(
                        elemRectAtViewport.Left / previewWidth,
                        elemRectAtViewport.Top / previewHeight,
                        elemRectAtViewport.Right / previewWidth,
                        elemRectAtViewport.Bottom / previewHeight
                    );

                    var elemRectTransformedToViewport = TransformToViewport(elemRectNormalized, new SKRect((float)viewport.Left, (float)viewport.Top, (float)viewport.Right, (float)viewport.Bottom));
                    var elemRectPlacedToPreview = new SKRect(
                        elemRectTransformedToViewport.Left * previewWidth,
                        elemRectTransformedToViewport.Top * previewHeight,
                        elemRectTransformedToViewport.Right * previewWidth,
                        elemRectTransformedToViewport.Bottom * previewHeight
                    );

                    // Milliseconds are passed to the generator as seconds. Example: 1500 becomes
                    // 1.5.
                    elem.Generator.RenderPreview(canvas, new PositionValue(elemTime / 1000f), vcs, elemRectPlacedToPreview, layerBrightness);
                }
            }
        }

        /// <summary>
        /// After the base load, scans the child nodes for colour settings and the low-level colour.
        /// Video elements are read separately, in LoadProps.
        /// </summary>
        public override bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            bool ret = base.Load(loadFile, parent);

            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == "ColorSettings")
                {
                    vcs.LoadFromXml(loadFile, node);
                }

                // Called for every child node, whatever its name.
                XmlUtils.TryToLoadRGBWColor(node, "LowLevelColor", ref lowColorLevel);
            }

            return ret;
        }

        /// <summary>
        /// Writes the base data, a ColorSettings element and the low-level colour, under the same
        /// names that Load reads back.
        /// </summary>
        public override void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            base.Save(saveFile, parent);

            XmlElement subElem = saveFile.XmlDoc.CreateElement("ColorSettings");

            vcs.SaveToXml(saveFile, subElem);

            parent.AppendChild(subElem);

            XmlUtils.SaveRGBWColor(saveFile, parent, "LowLevelColor", lowColorLevel);
        }

        /// <summary>
        /// Writes one VideoElement node per element, in list order, which LoadProps restores in the
        /// same order.
        /// </summary>
        protected override void SaveProps(XmlSaveFile saveFile, XmlElement parent)
        {
            foreach (var elem in elements)
            {
                XmlElement subElem = saveFile.XmlDoc.CreateElement("VideoElement");

                elem.SaveXml(saveFile, subElem);

                parent.AppendChild(subElem);
            }
        }

        /// <summary>
        /// Elements whose LoadXml fails are skipped. Loaded ones get their generator linked back to
        /// this scene and element before being added. Always reports success, even when no element
        /// loaded.
        /// </summary>
        protected override bool LoadProps(XmlLoadFile loadFile, XmlNode parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == "VideoElement")
                {
                    var vse = new SceneElement();

                    if (vse.LoadXml(loadFile, node))
                    {
                        vse.Generator.ParentSV = this;
                        vse.Generator.ParentElem = vse;
                        elements.Add(vse);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Restores the stored speed only when resuming from a pause, because Pause set each
        /// generator's speed to 0. Then starts each generator.
        /// </summary>
        public override void Play()
        {
            isPlaying = true;
            if (isPaused)
            {
                isPaused = false;

                foreach (var elem in elements)
                {
                    if (elem.Generator != null)
                    {
                        elem.Generator.SetSpeed(speedPerc);
                    }
                }
            }

            foreach (var elem in elements)
            {
                if (elem.Generator != null)
                    elem.Generator.Play();
            }
        }

        /// <summary>
        /// Besides stopping the generators, replaces the shared canvas state with a new one and
        /// drops the preview bitmap reference.
        /// </summary>
        public override void Stop()
        {
            isPlaying = false;
            foreach (var elem in elements)
            {
                if (elem.Generator != null)
                {
                    elem.Generator.Stop();
                }
            }

            rvc = new CanvasState();
            videoPreviewBitmap = null;
        }

        /// <summary>
        /// Setting the current value does nothing. A new value is pushed to each generator at once.
        /// </summary>
        public override int Speed
        {
            get => speedPerc;
            set
            {
                if (speedPerc == value) return;
                speedPerc = value;
                foreach (var elem in elements)
                {
                    if (elem.Generator != null)
                    {
                        elem.Generator.SetSpeed(speedPerc);
                    }
                }
            }
        }

        /// <summary>
        /// Pauses by setting each generator's speed to 0 rather than stopping it. Play restores
        /// speedPerc afterwards.
        /// </summary>
        public override bool Pause()
        {
            isPaused = true;

            foreach (var elem in elements)
            {
                if (elem.Generator != null)
                {
                    elem.Generator.SetSpeed(0);
                }
            }

            return true;
        }

        /// <summary>
        /// Passes the pause time to each generator and marks the scene paused, so the next Play
        /// reapplies speedPerc.
        /// </summary>
        public override bool ForcePause(long time)
        {
            isPaused = true;

            foreach (var elem in elements)
            {
                if (elem.Generator != null)
                {
                    elem.Generator.ForcePause(time);
                }
            }

            return true;
        }

        /// <summary>
        /// Collects the resources of every generator while holding a lock on this scene. Duplicates
        /// across elements are kept.
        /// </summary>
        public override List<string> GetResources()
        {
            var ret = new List<string>();

            lock (this)
            {
                foreach(var elem in elements)
                {
                    ret.AddRange(elem.Generator.GetResources());
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the bounding box of every LED strip touched by an element, in the strips' own
        /// coordinates. Example: strips spanning 0.1 to 0.4 and 0.3 to 0.8 horizontally give X 0.1
        /// and width 0.7.
        /// </summary>
        public override Rect GetBoundsAtTime(double relTime)
        {
            double minleft = 1;
            double maxright = 0;
            double mintop = 1;
            double maxbottom = 0;
            GetStripsForRendering(out var strips);

            var idx = 0;
            foreach (var s in strips)
            {
                var b = s.Bounds;

                if (b.Left < minleft)
                {
                    minleft = b.Left;
                }

                if (b.Top < mintop)
                {
                    mintop = b.Top;
                }

                if (maxright < b.Right)
                {
                    maxright = b.Right;
                }

                if (maxbottom < b.Bottom)
                {
                    maxbottom = b.Bottom;
                }

                idx++;
            }

            // idx counts strips. Zero means the starting min and max values were never replaced,
            // so the whole unit rectangle is returned.
            if (idx == 0)
                return new Rect(0, 0, 1, 1);

            return new Rect(minleft, mintop, maxright - minleft, maxbottom - mintop);
        }

        /// <summary>
        /// Adds each global LED strip at most once, in strip order, if its bounds overlap any
        /// element's rectangle. Edges that only touch count, because the comparisons are inclusive.
        /// The break stops checking further elements once an overlap is found.
        /// </summary>
        public void GetStripsForRendering(
            out List<LedStrip> outStrips
        )
        {
            outStrips = new List<LedStrip>();

            var wc = ApplicationController.GetInstance().Context;
            var leds = wc.WEStrips;
            var strips = leds.LEDStrips;

            foreach (var strip in strips)
            {
                foreach (var vmd in elements)
                {
                    var rScene = vmd.Rect;
                    var rStrip = strip.Bounds;

                    // Horizontal overlap is checked first; the nested test checks vertical
                    // overlap.
                    if ((rScene.Left <= rStrip.Right && rScene.Right >= rStrip.Left) || (rStrip.Left <= rScene.Right && rStrip.Right >= rScene.Left))
                    {
                        if ((rScene.Top <= rStrip.Bottom && rScene.Bottom >= rStrip.Top) || (rStrip.Top <= rScene.Bottom && rStrip.Bottom >= rScene.Top))
                        {
                            outStrips.Add(strip);
                            break;
                        }
                    }
                }
            }
        }

        public override void LoadToRam()
        {
            foreach (var elem in elements)
            {
                if (elem.Generator != null)
                {
                    elem.Generator.LoadToRam();
                }
            }
        }

        public override void UnloadFromRam()
        {
            foreach (var elem in elements)
            {
                if (elem.Generator != null)
                {
                    elem.Generator.UnloadFromRam();
                }
            }
        }

        /// <summary>
        /// Builds a new scene with cloned elements whose generators point to the copy, plus a clone
        /// of the colour settings.
        /// </summary>
        protected override SceneItem CreateCopy()
        {
            var ret = new VideoScene();

            foreach (var sce in elements)
            {
                var sceCopy = sce.CloneElement();

                ret.elements.Add(sceCopy);
                sceCopy.Generator.ParentSV = ret;
            }

            ret.ColorSettings = ColorSettings.Clone();

            return ret;
        }

        /// <summary>
        /// Replaces this scene's contents with another's: it resets and removes the current
        /// elements, then adds clones re-parented to this scene. It does nothing when the argument
        /// is not a video scene. The canvas state object is shared with the source, while the
        /// colour settings are cloned.
        /// </summary>
        protected override void CopyMembers(SceneItem scene)
        {
            if (scene is not VideoScene vSce)
                return;

            rvc = vSce.rvc;
            vcs = vSce.vcs.Clone();

            foreach (var sce in elements)
            {
                sce.Reset();
            }

            elements.Clear();

            foreach (var sce in vSce.elements)
            {
                var sceCopy = sce.CloneElement();

                elements.Add(sceCopy);
                sceCopy.Generator.ParentSV = this;
            }

        }

        /// <summary>
        /// Each element is reset before the list is cleared, the same way CopyMembers does it.
        /// </summary>
        protected override void ClearInnerData()
        {
            foreach (var elem in elements)
            {
                elem.Reset();
            }

            elements.Clear();
        }

        /// <summary>
        /// Combines hashes with seed 19 and multiplier 31, so element order matters: swapping two
        /// elements changes the result. In the default unchecked context the long arithmetic wraps
        /// on overflow.
        /// </summary>
        public override long GetUploadCRC()
        {
            long crc = 19;

            crc = crc * 31 + base.GetUploadCRC();
            crc = crc * 31 + vcs.ComputeSettingsHash();
            crc = crc * 31 + CrcHelper.Hash(speedPerc);

            foreach (var elem in elements)
            {
                crc = crc * 31 + elem.ComputeHash();
            }

            crc = crc * 31 + CrcHelper.Hash(lowColorLevel);

            return crc;
        }

        /// <summary>
        /// Raised for any list change, so bindings on the two derived views re-read them.
        /// </summary>
        private void OnElementsChanged(object sender, NotifyCollectionChangedEventArgs _)
        {
            this.RaisePropertyChanged(nameof(ReversedElements));
            this.RaisePropertyChanged(nameof(VisibleElements));
        }
    }
}
