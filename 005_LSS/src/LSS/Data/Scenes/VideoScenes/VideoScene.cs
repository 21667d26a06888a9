/*
 * Represents a video scene as an ordered list of SceneElement layers, each placed by a normalized
 * rectangle and driven by its own ImageGenerator. The scene passes transport calls (play, pause,
 * speed, RAM loading) to every generator. For output, PrepareForRender fills one shared
 * CanvasState per element and asks its generator to append render tasks. GeneratePreview runs that
 * same path, merges the task results and draws a background image, the element previews and LED
 * output onto a Skia bitmap. XML persistence, copying and an upload checksum cover the scene color
 * settings, the low color level and the element list.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using LSS.ViewModels;
using FenbeRa.FileUtils;
using FenbeRa.Performance;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;

namespace LSS.Data.Scenes.VideoScenes;

public class VideoScene : Scene, IXmlPersistable
{
    public const int LivePreviewVideoWidth = 1280;
    public const int LivePreviewVideoHeight = 720;

    static bool allowRefreshVideosPreview = true;
    static bool allowRenderVideosPreview = true;

   
    public static bool AllowRefreshVideosPreview
    {
        get => allowRefreshVideosPreview;
        set => allowRefreshVideosPreview = value;
    }

    public static bool AllowRenderVideosPreview
    {
        get => allowRenderVideosPreview;
        set => allowRenderVideosPreview = value;
    }

    int speedPerc = 0;
    bool isPaused = false;
    /// <summary>
    /// Read and written only through EditPreviewTime.
    /// </summary>
    PreviewContext? editPreviewTime = null;
    /// <summary>
    /// Set by ForceConfigurationRebuild and cleared after the next PrepareForRender or
    /// GeneratePreview pass. It forces every layer configuration in that pass to be rebuilt.
    /// </summary>
    bool forceConfigRebuild = false;
    /// <summary>
    /// One shared CanvasState that PrepareForRender fills again for each element before that
    /// element's generator uses it. Stop replaces it with a fresh instance.
    /// </summary>
    CanvasState rvc = new CanvasState();
    Avalonia.Media.Imaging.RenderTargetBitmap? videoPreviewBitmap = null;
    ColorAdjustments vcs = new ColorAdjustments();
    AvaloniaList<SceneElement> elements = new AvaloniaList<SceneElement>();
    ColorRGBW lowColorLevel = ColorsRGBW.Transparent;

    public VideoScene()
    {
        Elements.CollectionChanged += Elements_CollectionChanged;
    }

    public override string TypeName => "SceneVideo";
    public override bool PreviewShowStrips => false;

    /// <summary>
    /// The scene is as long as its longest element, and elements without a generator count as 0.
    /// For example, generators of 3000 ms and 5000 ms give 5000; an empty scene gives 0. Assigned
    /// values are discarded.
    /// </summary>
    public override long Duration
    {
        get
        {
            long maxLen = 0;
            foreach (SceneElement ve in elements)
            {
                long len = 0;
                if (ve.ImageGenerator != null)
                    len = ve.ImageGenerator.DurationMs;
                if (len > maxLen)
                    maxLen = len;
            }
            return maxLen;
        }
        set
        {
        }
    }

    public override bool IsReadyToRendering
    {
        get
        {
            foreach (SceneElement ve in elements)
            {
                if (!ve.ImageGenerator.IsReadyToRendering)
                    return false;
            }
            return true;
        }
    }

    public PreviewContext? EditPreviewTime { get => editPreviewTime; set => editPreviewTime = value; }

    
    /// <summary>
    /// Exposes the shared CanvasState, which each PrepareForRender pass overwrites per element.
    /// </summary>
    public CanvasState RenderState { get => rvc; }
    public ColorAdjustments SceneColorSettings { get => vcs; set => vcs = value; }
    internal AvaloniaList<SceneElement> Elements => elements;
    /// <summary>
    /// Builds a new reversed copy on each get, so later changes to Elements are not reflected in a
    /// copy already obtained.
    /// </summary>
    internal AvaloniaList<SceneElement> ReversedElements => new AvaloniaList<SceneElement>(Elements.Reverse());
    /// <summary>
    /// Chooses the reversed order when the host context prioritizes top layers.
    /// </summary>
    internal AvaloniaList<SceneElement> VisibleElements => ApplicationHost.GetInstance().Context.PrioritizeTopLayers ? ReversedElements : Elements;

    public bool IsEmpty => Elements.Count == 0;
        

    public ColorRGBW LowColorLevel { get => lowColorLevel; set => lowColorLevel = value; }

    public override bool ContainsSceneType(Type type)
    {
        return this.GetType() == type;
    }

    /// <summary>
    /// Fills the CanvasState for each element in list order and lets that element's generator
    /// append to refRenderTasks. Elements without a generator are skipped but keep their index, so
    /// trackIndex still matches the per-track entry in rc.effect.
    /// </summary>
    public override void PrepareForRender(ref List<RuleBase> refRenderTasks, ClipState rc)
    {
        rvc.SetViewport(rc);

        for (int trackIndex = 0; trackIndex < elements.Count; trackIndex++)
        {
            SceneElement ve = elements[trackIndex];
            if (ve.ImageGenerator == null)
                continue;

            LayerCollection? rtc = null;
            // With no effect container, a new LayerCollection is built from the mask on every
            // call. Otherwise the stored per-track collection is reused.
            if (rc.effect == null)
            {
                rtc = new LayerCollection();
                rtc.derived(rc.mask);
                rtc.makeShader();
            }
            else
            {
                rtc = rc.effect.Get(trackIndex);
                // The non-short-circuit | evaluates configChanged even when a rebuild is already
                // forced.
                if (rtc.configChanged(rc.mask) | forceConfigRebuild)
                {
                    rtc.derived(rc.mask);
                    rtc.makeShader();
                }
                else if (ve.ImageGenerator.IsClearColorRequired)
                {
                    rtc.makeShader();
                }
            }
            
            rvc.SetSelection(rtc);

            // In Universes mode the element's own preview clock is used. Otherwise the time is the
            // fade level times the loop end. For example, fadeLevel 0.5 with loopEndMs 8000 gives
            // 4000 ms.
            long sceneTime = (rc.blendMode == ClipState.BlendMode.Universes) ? ve.ImageGenerator.PreviewTimeMs : ((long)(rc.fadeLevel * rc.loopEndMs));
            // The time wraps within the element's duration to give a 0..1 zoom level. For example,
            // 4000 ms over a 3000 ms element gives 1000/3000 ≈ 0.33. A zero duration skips the
            // modulo and uses 0.
            if(ve.ImageGenerator.DurationMs > 0)
                rvc.SetZoomLevel((float)(sceneTime % ve.ImageGenerator.DurationMs) / (float)ve.ImageGenerator.DurationMs);
            else
                rvc.SetZoomLevel(0);

            float x0 = (float)ve.Rect.Left;
            float y0 = (float)ve.Rect.Top;
            float x1 = (float)ve.Rect.Right;
            float y1 = (float)ve.Rect.Bottom;
            // The bounds are set from the rectangle before any inversion, while cropRect below
            // gets the swapped edges.
            rvc.SetBounds(new SKRect(x0, y0, x1, y1));
            if (ve.InvertX)
            {
                float t = x0;
                x0 = x1;
                x1 = t;
            }
            if (ve.InvertY)
            {
                float t = y0;
                y0 = y1;
                y1 = t;
            }
            rvc.GetViewport().cropRect = new SKRect(x0, y0, x1, y1);
            rvc.GetViewport().scaleX = rc.sourceIndex;
            rvc.GetViewport().scaleY = rc.sourceSubIndex;

            rvc.SetIsDirty(ve.InvertX);
            rvc.SetIsLocked(ve.InvertY);
            // The scene color settings are cloned for each element before that element's own
            // settings are merged in.
            rvc.SetPalette(vcs.Clone());
            if (rc.blendMode == ClipState.BlendMode.Universes)
            {
                // In Universes mode brightness is fixed at 1.0, so the scene brightness is not
                // applied there.
                rvc.GetPalette().Brightness = 1.0;
            }

            rvc.GetPalette().MergeFrom(ve.ColorSettings);
            ve.ImageGenerator.PrepareForRender(ref refRenderTasks, rvc, rc.layerOrder, true);
            
        }
        // Clearing the flag after the loop means a forced rebuild covers exactly one full pass
        // over the elements.
        if (forceConfigRebuild)
            forceConfigRebuild = false;


    }

    /// <summary>
    /// Renders one preview frame at an absolute time in milliseconds. It builds a ClipState from
    /// the host's strip list, gathers render tasks through PrepareForRender and merges each task's
    /// RenderContext into one. It then draws in order: background image, element previews, LED
    /// output and an optional watermark. A positive ledSize crops the view to the scene bounds;
    /// otherwise the whole unit area is shown.
    /// </summary>
    public override SKBitmap GeneratePreview(long time, int previewWidth, int previewHeight, float ledSize = -1, 
        ClipState.BlendMode renderType = ClipState.BlendMode.Universes, SKBitmap? waterMark = null)
    {
        SKBitmap destinationBitmap = new SKBitmap(previewWidth, previewHeight);
        using SKCanvas canvas = new SKCanvas(destinationBitmap);

        #region Draw black background
        canvas.Clear(SKColors.Black);
        #endregion

        #region Make render config and prepare for render
        ApplicationHost host = ApplicationHost.GetInstance();
        MainViewModel context = host.Context;
        LedStripCollection stripList = context.WEStrips;
        ViewPreviewSettings viewList = host.Context.WEViews;
        ClipState rc = new ClipState();
        rc.mask = stripList;
        // Converts the absolute time into a fraction of the scene duration. For example, 2500 ms
        // of a 10000 ms scene gives 0.25.
        rc.fadeLevel = ((double)time) / Duration;
        rc.loopEndMs = Duration;
        rc.blendMode = renderType;

        // Set Opacity range from [0...255]
        rc.layerOrder = (byte)255;

        List<RuleBase> renderTasks = new List<RuleBase>();
        PrepareForRender(ref renderTasks, rc);
        #endregion

        // Collects the output of every render task so that the preview renderer draws them all in
        // one call.
        var outBboxRTLTasks = new RenderContext();
        foreach (var renderTask in renderTasks)
        {
            RenderContext? outRT = new RenderContext();
            List<ThumbnailPair>? ignored = null;

            renderTask.Process(ref outRT, ref ignored);

            if(outRT != null)
                outBboxRTLTasks.concatenate(outRT);
        }        

        if (ledSize <= 0.0f)
        {
            // The unit rectangle maps the whole normalized area onto the preview.
            Rect drawingRect = new Rect(0.0f, 0, 1, 1);

            if (viewList.FullscalePreviewImage != null)
                DrawLayerWithBounds(viewList.FullscalePreviewImage, canvas, drawingRect, previewWidth, previewHeight, (byte)(viewList.BackgroundIntensityInt * 255 / 100.0f));

            DrawVideoElementPreviews(canvas, previewWidth, previewHeight);

            // The target rectangle scales and offsets the canvas so that drawingRect fills the
            // preview. For the unit rectangle it is (0, 0, previewWidth, previewHeight).
            ApplicationHost.GetInstance().Context.PreviewRenderer.Render(outBboxRTLTasks, canvas,
                new Rect(-previewWidth * drawingRect.X / drawingRect.Width, -previewHeight * drawingRect.Y / drawingRect.Height,
                        previewWidth / drawingRect.Width, previewHeight / drawingRect.Height), ledSize);
        }
        else
        {
            // Crops the view to the bounds of the strips that the elements cover.
            Rect drawingRect = GetBoundsAtTime(rc.fadeLevel, previewWidth, previewHeight);

            if (viewList.ScenePreviewImage != null)
                DrawLayerWithBounds(viewList.ScenePreviewImage, canvas, drawingRect, previewWidth, previewHeight, (byte)(viewList.BackgroundIntensityInt * 255 / 100.0f));

            DrawVideoElementPreviews(canvas, previewWidth, previewHeight);

            ApplicationHost.GetInstance().Context.PreviewRenderer.Render(outBboxRTLTasks, canvas,
                new Rect(-previewWidth * drawingRect.X / drawingRect.Width, -previewHeight * drawingRect.Y / drawingRect.Height,
                        previewWidth / drawingRect.Width, previewHeight / drawingRect.Height), ledSize);
        }

        if (waterMark != null)
        {
            using var paint = new SKPaint();
            paint.IsAntialias = true;
            paint.FilterQuality = SKFilterQuality.Medium;
            paint.Color = SKColors.White.WithAlpha(180);
            // The watermark is stretched over the whole preview at alpha 180 of 255.
            canvas.DrawBitmap(waterMark, SKRect.Create(0, 0, previewWidth, previewHeight), paint);
        }

        if (forceConfigRebuild)
            forceConfigRebuild = false;

        return destinationBitmap;
    }

    /// <summary>
    /// Re-expresses rect in coordinates relative to the viewport, where the viewport's left/top
    /// become 0 and its right/bottom become 1. For example, left 0.5 in a viewport from 0.25 to
    /// 0.75 gives (0.5-0.25)/0.5 = 0.5. A viewport narrower or shorter than 1e-6 yields an all-zero
    /// rect.
    /// </summary>
    public static SKRect TransformToViewport(SKRect rect, SKRect viewport)
    {
        float vw = viewport.Right - viewport.Left;
        float vh = viewport.Bottom - viewport.Top;
        if (Math.Abs(vw) < 1e-6f || Math.Abs(vh) < 1e-6f)
            return new SKRect(0, 0, 0, 0);
        return new SKRect(
            (rect.Left - viewport.Left) / vw,
            (rect.Top - viewport.Top) / vh,
            (rect.Right - viewport.Left) / vw,
            (rect.Bottom - viewport.Top) / vh
        );
    }

    /// <summary>
    /// Makes the next render pass rebuild every layer configuration, even when the mask is
    /// unchanged.
    /// </summary>
    public void ForceConfigurationRebuild()
    {
        forceConfigRebuild = true;
    }

    /// <summary>
    /// Draws each element's own preview into its placed rectangle. The rectangle is computed in
    /// pixels with the inversion swaps applied, then normalized back, then re-based onto the strip
    /// bounds from GetBoundsAtTime for the element's progress, and finally scaled to pixels again.
    /// </summary>
    void DrawVideoElementPreviews(SKCanvas canvas, int previewWidth, int previewHeight)
    {
        // The opacity setting is scaled to a byte. For example, 0.5 gives 127.
        byte alpha = (byte)(ApplicationHost.GetInstance().Context.WESettings.VideoScenePreviewOpacity * 255);

        for (int ei = 0; ei < elements.Count; ei++)
        {
            SceneElement ve = elements[ei];
            if (ve.ImageGenerator != null)
            {
                long timeMs = ve.ImageGenerator.PreviewTimeMs;
                float elemProgress = 0;
                if (ve.ImageGenerator.DurationMs > 0)
                {
                    // Progress is the preview time over the duration, and it is not wrapped. For
                    // example, 1500 ms of 3000 ms gives 0.5.
                    elemProgress = (float)(timeMs) / (float)ve.ImageGenerator.DurationMs;
                }
                else
                {
                    elemProgress = 0;
                }

                float x0 = (float)ve.Rect.Left * previewWidth;
                float y0 = (float)ve.Rect.Top * previewHeight;
                float x1 = (float)ve.Rect.Right * previewWidth;
                float y1 = (float)ve.Rect.Bottom * previewHeight;

                if (ve.InvertX)
                {
                    float t = x0;
                    x0 = x1;
                    x1 = t;
                }
                if (ve.InvertY)
                {
                    float t = y0;
                    y0 = y1;
                    y1 = t;
                }

                SKRect rect = new SKRect((float)x0, (float)y0, (float)x1, (float)y1);
                Rect currentPreviewRect = GetBoundsAtTime(elemProgress, previewWidth, previewHeight);
                rect = new SKRect(rect.Left / previewWidth,
                        rect.Top / previewHeight,
                        rect.Right / previewWidth,
                        rect.Bottom / previewHeight);
                rect = TransformToViewport(rect, new SKRect((float)currentPreviewRect.Left, (float)currentPreviewRect.Top, (float)currentPreviewRect.Right, (float)currentPreviewRect.Bottom));
                rect = new SKRect(rect.Left * previewWidth,
                        rect.Top * previewHeight,
                        rect.Right * previewWidth,
                        rect.Bottom * previewHeight);

                // The preview time is passed in seconds, and the scene color settings are used
                // without the element's own settings merged in.
                ve.ImageGenerator.RenderPreview(canvas, new PreviewContext(timeMs / 1000.0f), vcs, rect, alpha);
            }

        }
    }

    /// <summary>
    /// After the base load, scans the direct children for the ColorSettings node and offers each
    /// child to the low-level-color loader. The elements are loaded separately through LoadProps.
    /// </summary>
    public override bool Load(XmlLoadFile loadFile, XmlNode parent)
    {
        bool res = base.Load(loadFile, parent);

        foreach (XmlNode node in parent.ChildNodes)
        {
            if (node.Name == ("ColorSettings"))
            {
                vcs.LoadFromXml(loadFile, node);
            }

            XmlUtils.TryToLoadRGBWColor(node, "LowLevelColor", ref lowColorLevel);
        }


        return res;
    }

    /// <summary>
    /// Writes the color settings as a ColorSettings child and then the low level color, matching
    /// what Load reads.
    /// </summary>
    public override void Save(XmlSaveFile saveFile, XmlElement parent)
    {
        base.Save(saveFile, parent);

        XmlElement colorSettingsElem = saveFile.XmlDoc.CreateElement("ColorSettings");
        vcs.SaveToXml(saveFile, colorSettingsElem);
        parent.AppendChild(colorSettingsElem);
        XmlUtils.SaveRGBWColor(saveFile, parent, "LowLevelColor", lowColorLevel);
    }
    /// <summary>
    /// Writes each element, in list order, as a VideoElement child.
    /// </summary>
    protected override void SaveProps(XmlSaveFile saveFile, XmlElement parent)
    {
        foreach (SceneElement ve in elements)
        {
            XmlElement videoElement = saveFile.XmlDoc.CreateElement("VideoElement");
            ve.SaveXml(saveFile, videoElement);
            parent.AppendChild(videoElement);
        }

    }

    /// <summary>
    /// Appends elements to the existing list without clearing it. Non-VideoElement nodes and
    /// elements whose LoadXml fails are skipped. Each loaded generator is linked back to this scene
    /// and to its element. The method returns true regardless.
    /// </summary>
    protected override bool LoadProps(XmlLoadFile loadFile, XmlNode parent)
    {
        foreach (XmlNode node in parent.ChildNodes)
        {
            if (node.Name != "VideoElement")
                continue;

            SceneElement veElem = new SceneElement();
            if (!veElem.LoadXml(loadFile, node))
                continue;

            veElem.ImageGenerator.ParentSV = this;
            veElem.ImageGenerator.ParentElem = veElem;
            elements.Add(veElem);            
        }

        return true;
    }



    /// <summary>
    /// A resume after Pause restores the stored speed first, because Pause set each generator's
    /// speed to 0. Every generator is then started.
    /// </summary>
    public override void Play()
    {
        isProjectRunning = true;

        if (isPaused)
        {
            isPaused = false;
            foreach (SceneElement ve in elements)
            {
                if (ve.ImageGenerator != null)
                {
                    ve.ImageGenerator.SetSpeed(speedPerc);
                }
            }
        }

        foreach (SceneElement ve in elements)
        {
            if (ve.ImageGenerator != null)
            {
                ve.ImageGenerator.Play();
            }

        }
    }

    /// <summary>
    /// Stops every generator and resets the shared CanvasState and the preview bitmap, so a later
    /// render starts from fresh canvas state.
    /// </summary>
    public override void Stop()
    {
        isProjectRunning = false;

        foreach (SceneElement ve in elements)            
        {
            if (ve.ImageGenerator == null)
                continue;            
            ve.ImageGenerator.Stop();
        }           

        rvc = new CanvasState();
        videoPreviewBitmap = null;
    }

    public override int Speed
    {
        get => speedPerc;
        // A value equal to the current one is ignored. A new value is stored and passed to every
        // generator.
        set
        {
            if (speedPerc == value)
                return;

            speedPerc = value;

            foreach (SceneElement ve in elements)
            {
                if (ve.ImageGenerator == null)
                    continue;

                ve.ImageGenerator.SetSpeed(speedPerc);
            }
        }
    }

    /// <summary>
    /// Zeroes each generator's speed but keeps speedPerc, so Play can restore it.
    /// </summary>
    public override bool Pause()
    {
        isPaused = true;

        foreach (SceneElement ve in elements)
        {
            if (ve.ImageGenerator == null)
                continue;

            ve.ImageGenerator.SetSpeed(0);
        }
        return true;
    }

    /// <summary>
    /// Passes the time to each generator's ForcePause. Because isPaused is set, the next Play also
    /// reapplies the stored speed.
    /// </summary>
    public override bool ForcePause(long time)
    {
        isPaused = true;
        foreach (SceneElement ve in elements)
        {
            if (ve.ImageGenerator == null)
                continue;

            ve.ImageGenerator.ForcePause(time);
        }
        return true;
    }

    public override List<string> GetResources()
    {
        List<string> files = new List<string>();
        // Collects the resources of all elements while holding a lock on this scene.
        lock (this)
        {
            foreach (SceneElement ve in elements)
            {
                files.AddRange(ve.ImageGenerator.GetResources());
            }
        }

        return files;
    }

    /// <summary>
    /// Get Bounds of the video scene at specific time
    /// </summary>
    /// <param name="relTime"></param>
    /// <returns></returns>
    public override Rect GetBoundsAtTime(double relTime)
    {
        double minX = 1, maxX = 0, minY = 1, maxY = 0;

        List<LedStrip> stripsToRender;
        GetStripsForRendering(out stripsToRender);
        int count = 0;

        foreach (LedStrip stripInfo in stripsToRender)
        {
            Rect originalBounds = stripInfo.Bounds;
            
            if (originalBounds.Left < minX)
                minX = originalBounds.Left;

            if (originalBounds.Top < minY)
                minY = originalBounds.Top;

            if (maxX < originalBounds.Right)
                maxX = originalBounds.Right;

            if (maxY < originalBounds.Bottom)
                maxY = originalBounds.Bottom;
            count++;
        }

        if (count == 0)
            return new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// Filter strip list what intersect with Video Elements bounds
    /// </summary>
    /// <param name="outStrips"></param>
    public void GetStripsForRendering(out List<LedStrip> outStrips)
    {
        outStrips = new List<LedStrip>();

        MainViewModel context = ApplicationHost.GetInstance().Context;
        LedStripCollection stripList = context.WEStrips;

        foreach (LedStrip item in stripList.LEDStrips)
        {
            foreach (SceneElement ve in elements)
            {
                Rect veRect = ve.Rect;
                Rect sourceStripRect = item.Bounds;
                if ((veRect.Left <= sourceStripRect.Right && veRect.Right >= sourceStripRect.Left) ||
                    ((sourceStripRect.Left <= veRect.Right) && (sourceStripRect.Right >= veRect.Left)))
                {
                    if ((veRect.Top <= sourceStripRect.Bottom && veRect.Bottom >= sourceStripRect.Top) ||
                        (sourceStripRect.Top <= veRect.Bottom && sourceStripRect.Bottom >= veRect.Top))
                    {
                        outStrips.Add(item);
                        break;
                    }
                }
            }
        }
    }

    public override void LoadToRam()
    {
        foreach (SceneElement ve in elements)
        {
            if (ve.ImageGenerator == null)
                continue;

            ve.ImageGenerator.LoadToRam();
        }
    }

    public override void UnloadFromRam()
    {
        foreach (SceneElement ve in elements)
        {
            if (ve.ImageGenerator == null)
                continue;

            ve.ImageGenerator.UnloadFromRam();
        }
    }

    /// <summary>
    /// Each element is cloned into the new scene and its generator is pointed at the copy. The
    /// color settings are cloned as well.
    /// </summary>
    protected override Scene CreateCopy()
    {
        VideoScene copy = new VideoScene();

        foreach (SceneElement ve in elements)
        {
            SceneElement veCopy = ve.CloneElement();
            copy.elements.Add(veCopy);
            veCopy.ImageGenerator.ParentSV = copy;
        }

        copy.SceneColorSettings = SceneColorSettings.Clone();

        return copy;
    }

    /// <summary>
    /// Scenes that are not VideoScene are ignored. The CanvasState is taken by reference, while the
    /// color settings and elements are cloned. The current elements are reset before the list is
    /// cleared, and each new clone's generator is pointed at this scene.
    /// </summary>
    protected override void CopyMembers(Scene scene)
    {
        VideoScene? videoScene = scene as VideoScene;
        if (videoScene == null)
            return;

        rvc = videoScene.rvc;
        vcs = videoScene.vcs.Clone();
        foreach (SceneElement ve in elements) //removeing old elements copies goes here (have to be done first)
        {
            ve.ResetToDefaults();
        }

        elements.Clear();
        foreach (SceneElement ve in videoScene.elements)
        {
            SceneElement veCopy = ve.CloneElement();
            elements.Add(veCopy);
            veCopy.ImageGenerator.ParentSV = this;
        }
    }

    /// <summary>
    /// Resets every element before emptying the list.
    /// </summary>
    protected override void ClearInnerData()
    {
        foreach (SceneElement ve in elements)
        {
            ve.ResetToDefaults();
        }
        elements.Clear();
    }


    /// <summary>
    /// Combines the base checksum, color settings, speed, every element in order and the low color
    /// level with the multiply-by-31 pattern. Reordering the elements therefore changes the result.
    /// </summary>
    public override long GetUploadCRC()
    {
        long crc = 19;
        crc = crc * 31 + base.GetUploadCRC();
        crc = crc * 31 + vcs.ComputeHashCode();
        crc = crc * 31 + HashUtils.Hash(speedPerc);
        foreach (SceneElement ve in elements)
        {
            crc = crc * 31 + ve.ComputeChecksum();
        }
        crc = crc * 31 + HashUtils.Hash(lowColorLevel);
        return crc;
    }

    /// <summary>
    /// ReversedElements, VisibleElements and IsEmpty are computed on every get, so any list change
    /// has to raise their change notifications for bound views.
    /// </summary>
    private void Elements_CollectionChanged(object? _, NotifyCollectionChangedEventArgs __)
    {
        this.RaisePropertyChanged(nameof(ReversedElements));
        this.RaisePropertyChanged(nameof(VisibleElements));
        this.RaisePropertyChanged(nameof(IsEmpty));
    }
}
