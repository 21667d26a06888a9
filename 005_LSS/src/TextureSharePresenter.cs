global using SelectMappingAction = SelectMapping;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using LSS.GUI.Timelines;
using FenbeRa.Performance;
using SkiaSharp;
using Spectra.Capture.TextureShare;

/// <summary>
/// Rule that samples strip colors from a shared texture and produces a preview image.
/// </summary>
public sealed class TextureSharePresenter : RuleBase
{
    private IHasRect graphicsSource;
    private LayerCollection layers;
    private ColorAdjustments colorAdjustments;
    private string textureName;
    private TextureShareProcessingMode processingMode;
    private SyncMode syncMode;
    private double startTimeInSeconds;
    private int targetFPS;
    private byte alpha;
    private SKRect roi;
    private bool sourceFlipX;
    private bool sourceFlipY;

    // reusable buffers for sampling & returned colors
    private SamplePoint[] samplePoints;
    private PixelColor[] rgbColors;

    // preview pixels are copied from the server into this stable buffer
    private byte[] previewBufferBGRA;
    private long lastValidFrameNumber;
    private long lastValidFrameTimestamp;
    private bool validationCleared;
    private double lastAppliedFps;
    private double lastAppliedOffset;
    private long ticksLastApplied;

    // shared lock for per-texture frame logging (global)
    private static readonly object s_logDedupLock = new object();
    private static readonly Dictionary<string, long> s_lastLoggedFrameByName = new();

    // minimum interval between re-applying performance parameters (one second in Stopwatch ticks)
    private static readonly long ApplyThrottleTicks = Math.Max(1, (Stopwatch.Frequency * 1000L) / 1000L);
    private static readonly double FrameStuckThresholdMs = 500.0;

    private static void LogFrameDelta(long sourceFrameNumber, string name)
    {
        // The dictionary is static and shared by every presenter, so all access goes through this
        // lock. Logging failures are swallowed so they cannot affect sampling.
        lock (s_logDedupLock)
        {
            try
            {
                // The first frame seen for a name is measured against -1, so frame 10 records a
                // delta of 11. A frame number smaller than the last records nothing but still
                // becomes the new baseline.
                if (!s_lastLoggedFrameByName.ContainsKey(name)) s_lastLoggedFrameByName[name] = -1;
                long last = s_lastLoggedFrameByName[name];
                if (sourceFrameNumber >= last)
                {
                    long delta = sourceFrameNumber - last;
                    ApplicationHost.GetInstance().PresenterTimingLogger?.RecordFrameDelta(delta);
                }

                s_lastLoggedFrameByName[name] = sourceFrameNumber;
            }
            catch
            {
            }
        }
    }

    public override void Process(ref RenderContext current_frame, ref List<ThumbnailPair> listOfLayers)
    {
        // Without a texture name, nothing is sampled and no frames are set for this rule.
        if (string.IsNullOrWhiteSpace(textureName))
            return;

        bool hasVideoData = SampleTexture(ref current_frame);
        // Frames are built even when sampling failed, so strips show held or zeroed colors. Only
        // the preview depends on fresh data.
        BuildFrames(ref current_frame);

        if (hasVideoData)
        {
            UpdatePreview(ref listOfLayers);
        }
    }

    private bool SampleTexture(ref RenderContext current_frame)
    {
        TextureShare.Mode = processingMode;
        ITextureShareReceiver consumer = ApplicationHost.GetInstance().TextureServerManager.GetReceiver(textureName);
        if (consumer == null)
            return false;

        // A disconnected receiver or a zero-size texture blanks every point at once instead of
        // waiting for the stale timeout.
        if (!consumer.IsConnected() || consumer.Width() <= 0 ||
            consumer.Height() <= 0)
        {
            foreach (KeyValuePair<int, StripPath> entry in layers.GetLayers())
            {
                StripPath path = entry.Value;

                foreach (PointSeries series in path.GetRuns())
                {
                    List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                    for (int j = 0; j < series.GetPointCount(); j++)
                    {
                        PositionedColor empty_point = listOfPerimeterPoints[j];

                        empty_point.Red = 0;
                        empty_point.Green = 0;
                        empty_point.Blue = 0;
                        empty_point.Brightness = 0;

                        series.GetPoints()[j] = empty_point;
                    }
                }
            }

            Array.Clear(rgbColors, 0, rgbColors.Length);
            // This marks the outputs as already blanked, so ClearIfStale does not zero them again
            // until a new frame number arrives.
            validationCleared = true;
            return false;
        }

        try
        {
            int srcWidth = consumer.Width();
            int srcHeight = consumer.Height();

            int count = 0;
            bool flipY = ResolveFlipY(sourceFlipY);

            if (ApplicationHost.GetInstance().Context.UseParallel)
            {
                var layerList = layers.GetLayers().ToList();
                for (int li = 0; li < layerList.Count; li++)
                {
                    var kvpTmp = layerList[li];
                    var path = kvpTmp.Value;
                    foreach (PointSeries series in path.GetRuns())
                    {
                        List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                        for (int i = 0; i < series.GetPointCount(); i++)
                        {
                            float nx = listOfPerimeterPoints[i].X;
                            float ny = listOfPerimeterPoints[i].Y;
                            // ROI cropping: if ROI defined, map normalized mapping coords into ROI
                            if (roi.Width > 0.0001f)
                            {
                                nx = (float)((nx - roi.Left) / roi.Width);
                            }
                            else
                            {
                                nx = (float)roi.Left;
                            }
                            // Mirroring comes after the ROI mapping, so it flips within the ROI
                            // rather than across the whole source.
                            if (sourceFlipX) nx = 1f - nx;

                            if (roi.Height > 0.0001f)
                            {
                                ny = (float)((ny - roi.Top) / roi.Height);
                            }
                            else
                            {
                                ny = (float)roi.Top;
                            }
                            if (flipY) ny = 1f - ny;

                            int X = (int)(nx * srcWidth);
                            int Y = (int)(ny * srcHeight);
                            // count runs across every layer, run and point in enumeration order.
                            // The copy-back loops walk the same order, so rgbColors[count] belongs
                            // to the same point as samplePoints[count]. Both buffers must hold at
                            // least the total point count; a shortfall throws, and the catch turns
                            // that into a false return with the points unchanged.
                            samplePoints[count] = new SamplePoint(X, Y);
                            count++;
                        }
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<int, StripPath> entry in layers.GetLayers())
                {
                    foreach (PointSeries series in entry.Value.GetRuns())
                    {
                        List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                        for (int j = 0; j < series.GetPointCount(); j++)
                        {
                            float nx = listOfPerimeterPoints[j].X;
                            float ny = listOfPerimeterPoints[j].Y;
                            // ROI cropping for sequential path
                            if (roi.Width > 0.0001f)
                            {
                                nx = (float)((nx - roi.Left) / roi.Width);
                            }
                            else
                            {
                                nx = (float)roi.Left;
                            }
                            if (sourceFlipX) nx = 1f - nx;

                            if (roi.Height > 0.0001f)
                            {
                                ny = (float)((ny - roi.Top) / roi.Height);
                            }
                            else
                            {
                                ny = (float)roi.Top;
                            }
                            if (flipY) ny = 1f - ny;

                            int X = (int)(nx * srcWidth);
                            int Y = (int)(ny * srcHeight);
                            samplePoints[count] = new SamplePoint(X, Y);
                            count++;
                        }
                    }
                }
            }

            long fetchTimestamp = Stopwatch.GetTimestamp();

            bool fetched;
            TextureFrameInfo sourceFrameInfo;
            if (syncMode == SyncMode.None)
            {
                fetched = consumer.TryGetPixels(samplePoints, rgbColors, fetchTimestamp, out sourceFrameInfo, targetFPS);
            }
            else
            {
                // Offset parameters are sent only before the alternate fetch; the plain fetch path
                // never calls ApplyPerformanceParameters.
                ApplyPerformanceParameters(consumer);
                fetched = consumer.TryGetPixelsAlt(samplePoints, rgbColors, fetchTimestamp, out sourceFrameInfo, targetFPS);
            }

            // With no pixels, points keep their previous colors until the stale check zeroes them
            // after FrameStuckThresholdMs.
            if (!fetched)
            {
                ClearIfStale();
                return false;
            }

            LogFrameDelta(sourceFrameInfo.SourceFrameNumber, textureName);

            // Only a new frame number restarts the stale timer. A source that keeps returning the
            // same frame counts as stuck once FrameStuckThresholdMs has passed.
            if (sourceFrameInfo.SourceFrameNumber != lastValidFrameNumber)
            {
                lastValidFrameNumber = sourceFrameInfo.SourceFrameNumber;
                lastValidFrameTimestamp = Stopwatch.GetTimestamp();
                validationCleared = false;
            }

            // This runs even after a successful fetch. If the frame number has not changed for 500
            // ms, it zeroes rgbColors, and the copy below then writes those zeros into every
            // point, so a stuck source shows black.
            ClearIfStale();

            // record server source fps for adapter-level measurement if available
            ApplicationHost.GetInstance().PresenterTimingLogger?.RecordSourceFps(sourceFrameInfo.SourceFps);
            ApplicationHost.GetInstance().PresenterTimingLogger?.RecordRawSourceFps(sourceFrameInfo.RawSourceFps);

            count = 0;
            if (ApplicationHost.GetInstance().Context.UseParallel)
            {
                var layerList = layers.GetLayers().ToList();
                for (int li = 0; li < layerList.Count; li++)
                {
                    var kvpTmp = layerList[li];
                    var path = kvpTmp.Value;
                    foreach (PointSeries series in path.GetRuns())
                    {
                        List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                        for (int j = 0; j < series.GetPointCount(); j++)
                        {
                            // Brightness takes the sample's alpha channel.
                            PixelColor texColor = rgbColors[count];
                            PositionedColor empty_point = listOfPerimeterPoints[j];

                            empty_point.Red = texColor.R;
                            empty_point.Green = texColor.G;
                            empty_point.Blue = texColor.B;
                            empty_point.Brightness = texColor.A;

                            // The point is written back by index so the change reaches the list
                            // even if PositionedColor is a value type.
                            series.GetPoints()[j] = empty_point;
                            count++;
                        }
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<int, StripPath> entry in layers.GetLayers())
                {
                    foreach (PointSeries series in entry.Value.GetRuns())
                    {
                        List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                        for (int j = 0; j < series.GetPointCount(); j++)
                        {
                            PixelColor texColor = rgbColors[count];
                            PositionedColor empty_point = listOfPerimeterPoints[j];

                            empty_point.Red = texColor.R;
                            empty_point.Green = texColor.G;
                            empty_point.Blue = texColor.B;
                            empty_point.Brightness = texColor.A;

                            series.GetPoints()[j] = empty_point;
                            count++;
                        }
                    }
                }
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void BuildFrames(ref RenderContext current_frame)
    {
        ParallelChunkState layerCopy = new ParallelChunkState();
        layerCopy.Owner = this;

        if (ApplicationHost.GetInstance().Context.UseParallel)
        {
            List<KeyValuePair<int, StripPath>> items = layers.GetLayers().ToList();
            // The arrays are sized to the full layer count and filled by position, so results are
            // applied in layer order whichever chunk finishes first. A layer whose frame is null
            // leaves its slot null and is skipped below.
            layerCopy.Indices = new int[items.Count];
            layerCopy.Results = new ColorFrame[items.Count];
            Parallel.ForEach(ParallelHelper.CreateChunks(items, ParallelHelper.ChunkSize),
                new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                layerCopy.ProcessChunk);
            for (int idx = 0; idx < items.Count; idx++)
            {
                int key = layerCopy.Indices[idx];
                ColorFrame frame = layerCopy.Results[idx];
                if (frame != null)
                    current_frame.SetFrame(key, frame);
            }
            return;
        }

        foreach (KeyValuePair<int, StripPath> entry in layers.GetLayers())
        {
            int key = entry.Key;
            StripPath path = entry.Value;
            ColorFrame frame = LedStrip.BuildFrame(path);
            if (frame != null)
            {
                // This is the same order as in ProcessChunk; changing one path without the other
                // makes the output depend on UseParallel.
                colorAdjustments.ApplyAdjustments(frame.GetStrips());
                frame.ScaleAlphaUnlessOpaque(alpha);
                current_frame.SetFrame(key, frame);
            }
        }
    }

    private void UpdatePreview(ref List<ThumbnailPair> a)
    {
        if (a == null)
            return;

        try
        {
            int destSize = ApplicationHost.GetInstance().Context.VideoPreviewSize;
            if (destSize <= 0)
                return;

            // This is computed in long so a large preview size cannot overflow int. A size of 256
            // needs 262,144 bytes, while 50,000 would exceed int.MaxValue and is rejected.
            long needBytesLong = (long)destSize * destSize * 4L;
            if (previewBufferBGRA == null || needBytesLong <= 0 || needBytesLong > previewBufferBGRA.Length || needBytesLong > int.MaxValue)
                return;

            // The bitmap is sized from the rw and rh returned here, not from destSize.
            if (!ApplicationHost.GetInstance().TextureServerManager.TryCopyPreview(textureName, previewBufferBGRA, destSize, destSize, Stopwatch.GetTimestamp(), out int rw, out int rh))
                return;

            int needBytes = (int)needBytesLong;
            if (rw <= 0 || rh <= 0)
                return;

            using var bmp = new SKBitmap(rw, rh, SKColorType.Rgba8888, SKAlphaType.Premul);
            var pixmap = bmp.PeekPixels();
            if (pixmap == null)
                return;

            var dst = pixmap.GetPixelSpan<byte>();
            // The copy always takes destSize × destSize × 4 bytes, so a bitmap smaller than that
            // is skipped rather than overrun.
            if (dst.Length < needBytes)
                return;
            new ReadOnlySpan<byte>(previewBufferBGRA, 0, needBytes).CopyTo(dst);

            if (bmp.Width == 0 || bmp.Height == 0)
                return;
            // flipped is not disposed here; it stays alive inside the ThumbnailPair added below.
            var flipped = new SKBitmap(rw, rh, false);
            using (var canvas = new SKCanvas(flipped))
            {
                canvas.Clear(SKColors.Transparent);
                using var paint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill };
                // Translating and then scaling by -1 mirrors the image: with width 200 and flipX
                // set, x maps to 200 − x.
                canvas.Translate(sourceFlipX ? flipped.Width : 0, sourceFlipY ? flipped.Height : 0);
                canvas.Scale(sourceFlipX ? -1 : 1, sourceFlipY ? -1 : 1);
                canvas.DrawBitmap(bmp, new SKRect(0, 0, rw, rh), paint);
            }
            a.Add(new ThumbnailPair(graphicsSource, flipped));
        }
        catch (Exception)
        {
        }
    }

    private static bool ResolveFlipY(bool a)
    {
        return a;
    }

    /// <summary>
    /// Applies performance-related parameters to avoid unnecessary server work.
    /// </summary>
    private void ApplyPerformanceParameters(ITextureShareReceiver consumer)
    {
        long nowTs = Stopwatch.GetTimestamp();
        // Throttle redundant calls (only re-apply if FPS or offset changed)
        if (ticksLastApplied > 0)
        {
            // Values are checked at most once per interval, so a change to FPS or offset made
            // within a second of the last check waits until the interval ends. The first call,
            // with ticksLastApplied still 0, always applies.
            if (nowTs - ticksLastApplied < ApplyThrottleTicks) return;
        }

        double fps = ApplicationHost.GetInstance().Context.OutputFPS;
        if (ticksLastApplied > 0)
        {
            if (fps.Equals(lastAppliedFps) && startTimeInSeconds.Equals(lastAppliedOffset))
            {
                // Unchanged values only restart the interval; SetOffset is not called.
                ticksLastApplied = nowTs;
                return;
            }
        }

        consumer.SetOffset(fps, startTimeInSeconds);

        lastAppliedFps = fps;
        lastAppliedOffset = startTimeInSeconds;
        ticksLastApplied = nowTs;
    }

    private void ClearIfStale()
    {
        // Zeroing happens once per stall; a new frame number resets validationCleared.
        if (validationCleared)
            return;

        if (lastValidFrameNumber < 0)
            return;

        long currentTimestamp = Stopwatch.GetTimestamp();
        // This converts ticks to milliseconds: 5,000,000 ticks at 10,000,000 per second gives 500
        // ms, which already counts as stuck.
        double timeSinceLastValidMs = ((currentTimestamp - lastValidFrameTimestamp) * 1000.0) / Stopwatch.Frequency;

        if (timeSinceLastValidMs < FrameStuckThresholdMs)
            return;

        foreach (KeyValuePair<int, StripPath> kvp in layers.GetLayers())
        {
            StripPath layerData = kvp.Value;

            foreach (PointSeries mapping in layerData.GetRuns())
            {
                List<PositionedColor> perimeterPoints = mapping.GetPoints();

                for (int i = 0; i < mapping.GetPointCount(); i++)
                {
                    PositionedColor zeroPoint = perimeterPoints[i];
                    zeroPoint.Red = 0;
                    zeroPoint.Green = 0;
                    zeroPoint.Blue = 0;
                    zeroPoint.Brightness = 0;
                    mapping.GetPoints()[i] = zeroPoint;
                }
            }
        }

        Array.Clear(rgbColors, 0, rgbColors.Length);
        validationCleared = true;
    }

    private sealed class ParallelChunkState
    {
        public TextureSharePresenter Owner;
        public int[] Indices;
        public ColorFrame[] Results;

        internal void ProcessChunk((IList<KeyValuePair<int, StripPath>>, int) chunk)
        {
            IList<KeyValuePair<int, StripPath>> items = chunk.Item1;
            int offset = chunk.Item2;
            // Each item writes to offset + i, its index in the full layer list, so every layer's
            // result lands in its own slot.
            for (int i = 0; i < items.Count; i++)
            {
                KeyValuePair<int, StripPath> entry = items[i];
                int key = entry.Key;
                StripPath path = entry.Value;
                ColorFrame frame = LedStrip.BuildFrame(path);
                if (frame != null)
                {
                    // Adjustments come before alpha scaling, the same order as the sequential
                    // path.
                    Owner.colorAdjustments.ApplyAdjustments(frame.GetStrips());
                    frame.ScaleAlphaUnlessOpaque(Owner.alpha);
                    Indices[offset + i] = key;
                    Results[offset + i] = frame;
                }
            }
        }
    }
}

/// <summary>
/// Item for setting the show repeat mode, restarting a playing show if needed.
/// </summary>
public sealed partial class SetShowRepeatExclusive : CommandBase2
{
    private SetShowRepeatAction.RepeatSetting _repeat;
    private MultiCommand2 _command;

    /// <summary>
    /// Constructor takes the repeat setting to apply.
    /// </summary>
    /// <param name="repeat">Repeat setting to apply.</param>
    public SetShowRepeatExclusive(SetShowRepeatAction.RepeatSetting repeat)
    {
        _repeat = repeat;
    }

    /// <inheritdoc/>
    public override string TypeName { get { return "SetShowRepeatExclusive"; } }
    /// <inheritdoc/>
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    /// <inheritdoc/>
    public override string GenerateDescription(MainViewModel m)
    {
        if (_repeat == SetShowRepeatAction.RepeatSetting.Off)
            return "Repeat Off";
        if (_repeat == SetShowRepeatAction.RepeatSetting.On)
            return "Repeat On";
        if (_repeat == SetShowRepeatAction.RepeatSetting.Switch)
            return "Repeat Switch";
        // Any other setting gets an empty description.
        return "";
    }

    /// <inheritdoc/>
    public override void Clear()
    {
        _repeat = SetShowRepeatAction.RepeatSetting.Off;
    }

    /// <inheritdoc/>
    public override void Copy(CommandBase2 o)
    {
        Clear();
        SetShowRepeatExclusive other = (SetShowRepeatExclusive)o;
        _repeat = other._repeat;
    }

    /// <inheritdoc/>
    public override CommandBase2 Clone()
    {
        SetShowRepeatExclusive o = new SetShowRepeatExclusive();
        o.Copy(this);
        return o;
    }

    /// <inheritdoc/>
    public override void Execute(MainViewModel m)
    {
        // The command is built once, on the first Execute, and reused afterwards, so the
        // stop-and-play choice and the seek position are fixed at that moment. Clone does not copy
        // it, so a clone builds its own.
        if (_command == null)
            CreateCommand(m);
        _command.Execute(m);
        ScenePreview show = m.SelectedShow;
        // The global setting is copied to the selected show after the command runs.
        if (show != null)
            show.Repeat = m.GlobalRepeat;
    }

    private void CreateCommand(MainViewModel m)
    {
        TimelinePlayer player = m.Player;
        if (player == null)
        {
            _command = new MultiCommand2(new SetShowRepeatAction(_repeat), true, "");
            return;
        }

        // A playing show is stopped, given the new setting and restarted at the current position
        // with the global repeat mode. The match is on the exact player type, so any other type
        // restarts at 0.
        if (player.IsPlaying)
        {
            long position = 0;
            if (player.GetType() == typeof(ClockPlayer))
            {
                position = m.RenderingContext.GetTransitionRenderer().GetSeekPosition();
                if (position < 0)
                    position = 0;
            }
            else if (player.GetType() == typeof(MusicPlayer))
            {
                position = m.RenderingContext.GetTransitionRenderer().GetSeekPosition();
                if (position < 0)
                    position = 0;
            }
            else if (player.GetType() == typeof(MTCPlayer))
            {
                MTCPlayer mtcPlayer = (MTCPlayer)player;
                LayerTransitionRenderer renderer = m.RenderingContext.GetTransitionRenderer();
                // An MTC player that is not allowed to play restarts at 0.
                position = mtcPlayer.IsAllowedPlaying ? renderer.GetSeekPosition() : 0;
            }

            _command = new MultiCommand2(new StopShowAction(0, true), new SetShowRepeatAction(_repeat),
                new PlayShowAction(position, false, PlayShowAction.ShowRepeatMode.Global), true, "");
            return;
        }

        _command = new MultiCommand2(new SetShowRepeatAction(_repeat), true, "");
    }
}

/// <summary>
/// Item for clearing an exemplary item from the example list.
/// </summary>
public sealed class RemoveExampleListItem : CommandBase2
{
    private ExampleWorkspaceObject removedItem;
    private int _index = -1;

    /// <inheritdoc/>
    public override string TypeName { get { return "RemoveExampleListItem"; } }
    /// <inheritdoc/>
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    /// <summary>
    /// Empty constructor.
    /// </summary>
    public RemoveExampleListItem() { }
    /// <summary>
    /// Constructor that takes an index as input.
    /// </summary>
    /// <param name="index">Index to be removed from the example list.</param>
    public RemoveExampleListItem(int index) { _index = index; }

    /// <inheritdoc/>
    public override string GenerateDescription(MainViewModel m) { return "Remove example list item"; }

    /// <inheritdoc/>
    public override void Clear()
    {
        _index = -1;
        removedItem = null;
    }

    /// <inheritdoc/>
    public override void Copy(CommandBase2 o)
    {
        Clear();
        RemoveExampleListItem other = (RemoveExampleListItem)o;
        _index = other._index;
        // The item is duplicated so a clone does not share it with the source.
        removedItem = (other.removedItem != null) ? other.removedItem.Duplicate() : null;
    }

    /// <inheritdoc/>
    public override CommandBase2 Clone()
    {
        RemoveExampleListItem o = new RemoveExampleListItem();
        o.Copy(this);
        return o;
    }

    /// <inheritdoc/>
    public override void Execute(MainViewModel m)
    {
        // The item is kept before removal so InvExecute can reinsert it at the same index.
        removedItem = m.WEExamples.ExampleList[_index];
        m.WEExamples.RemoveExampleAt(_index);
    }

    /// <inheritdoc/>
    public override void InvExecute(MainViewModel m)
    {
        m.WEExamples.InsertExample(_index, removedItem);
    }
}

/// <summary>
/// Structure that stores the timestamps of a frame's stages and whether
/// the frame was captured and presented.
/// </summary>
public struct FrameTiming
{
    public long CaptureTicks;
    public long PresentTicks;
    public long ReadyTicks;
    public long DisplayTicks;
    public bool IsCaptured;
    public bool IsPresented;

    /// <summary>
    /// Default empty constructor.
    /// </summary>
    public FrameTiming()
    {
        // -1 marks a stage that has not happened. default(FrameTiming) and new array elements skip
        // this constructor and hold 0 and false instead.
        CaptureTicks = -1;
        PresentTicks = -1;
        ReadyTicks = -1;
        DisplayTicks = -1;
        IsCaptured = false;
        IsPresented = false;
    }
}

/// <summary>
/// Item for selecting a mapping.
/// </summary>
public sealed class SelectMapping : CommandBase2
{
    private int _indexNew = -1;
    private int _indexOld = -1;

    /// <inheritdoc/>
    public override string TypeName { get { return "SelectMapping"; } }
    /// <inheritdoc/>
    public override ActionKind ActionType { get { return ActionKind.Select; } }

    /// <summary>
    /// Empty constructor.
    /// </summary>
    public SelectMapping()
    {
    }

    /// <summary>
    /// Constructor takes new selection index as parameter.
    /// </summary>
    /// <param name="newIndex">Selection index to set.</param>
    public SelectMapping(int newIndex)
    {
        _indexNew = newIndex;
    }

    /// <inheritdoc/>
    public override void Clear()
    {
        _indexNew = -1;
        _indexOld = -1;
    }

    /// <inheritdoc/>
    public override void Copy(CommandBase2 o)
    {
        Clear();
        SelectMapping other = (SelectMapping)o;
        _indexNew = other._indexNew;
        _indexOld = other._indexOld;
    }

    /// <inheritdoc/>
    public override CommandBase2 Clone()
    {
        SelectMapping o = new SelectMapping();
        o.Copy(this);
        return o;
    }

    /// <inheritdoc/>
    public override void Execute(MainViewModel m)
    {
        LSS.GUI.NewDesign.Mapping.MappingView mv;
        LSS.GUI.NewDesign.Shell.ShellWindow sw = m.NewShellWindow;
        if (sw != null && (mv = sw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView) != null)
        {
            // The index is set before Refresh so the view reads the new selection.
            m.SelMappingIndex = _indexNew;
            mv.Refresh();
            return;
        }

        m.SelMappingIndex = _indexNew;
        // The fallback path requires LastOpenedWindow to be a MappingWindow; any other window type
        // makes the cast throw.
        LSS.GUI.Mapping.MappingWindow w = (LSS.GUI.Mapping.MappingWindow)m.LastOpenedWindow;
        w.MappingDockWindow.UC.UpdateControls();
    }

    /// <inheritdoc/>
    public override void InvExecute(MainViewModel m)
    {
        LSS.GUI.NewDesign.Mapping.MappingView mv;
        LSS.GUI.NewDesign.Shell.ShellWindow sw = m.NewShellWindow;
        if (sw != null && (mv = sw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView) != null)
        {
            m.SelMappingIndex = _indexOld;
            mv.Refresh();
            return;
        }

        m.SelMappingIndex = _indexOld;
        LSS.GUI.Mapping.MappingWindow w = (LSS.GUI.Mapping.MappingWindow)m.LastOpenedWindow;
        w.MappingDockWindow.UC.UpdateControls();
    }

    /// <inheritdoc/>
    public override bool CompareProperty(CommandBase2 o)
    {
        // Any two SelectMapping commands compare as equal, whatever their indices.
        bool b = o.TypeName == TypeName;
        return b;
    }

    /// <inheritdoc/>
    public override void RememberOrigValue(MainViewModel m)
    {
        // This must run before Execute; without it, undo restores -1.
        _indexOld = m.SelMappingIndex;
    }
}

/// <summary>
/// Structure for a floating point position with an associated color.
/// </summary>
public struct ColoredPoint
{
    public System.Drawing.PointF Position;
    public ColorRGBW Tint;

    /// <summary>
    /// Constructor takes a point as input and uses a transparent color.
    /// </summary>
    /// <param name="point">Floating point position to be used.</param>
    public ColoredPoint(System.Drawing.PointF point) 
    { 
        Position = point; 
        Tint = ColorsRGBW.Transparent;
    }

    /// <summary>
    /// Constructor takes point and color as input.
    /// </summary>
    /// <param name="point">Floating point position to be used.</param>
    /// <param name="backGroundColor">Color to be used.</param>
    public ColoredPoint(System.Drawing.PointF point, ColorRGBW backGroundColor) 
    { 
        Position = point; 
        Tint = backGroundColor;
    }

    /// <summary>
    /// The conversion drops Tint; only the position survives.
    /// </summary>
    public static implicit operator System.Drawing.PointF(ColoredPoint a)
    {
        return a.Position;
    }

    public float GetX() 
    { 
        return (Position.X); 
    }
    
    /// <summary>
    /// Position is a field of a struct, so calling SetX on a copy, such as one read from a list,
    /// leaves the original unchanged.
    /// </summary>
    public void SetX(float x) 
    { 
        Position.X = x; 
    }
    public float GetY() { return (Position.Y); }
    public void SetY(float y) { Position.Y = y; }
    public ColoredPoint Copy() 
    { 
        return (new ColoredPoint(Position, Tint)); 
    }

    /// <summary>
    /// Generates a comma-separated string for the point and the color.
    /// </summary>
    /// <returns>Current states as a comma-separated string.</returns>
    public override string ToString() { return (Position.ToString() + ", " + Tint.ToString()); }
}
