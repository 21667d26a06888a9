/*
 * Renders one frame of a strip scene into a RenderContext keyed by strip, and can add a thumbnail
 * bitmap of the result. The constructor copies the animation and strip path dictionaries and fixes
 * the time, level, overlay colour and thumbnail size for that frame. Process builds a colour frame
 * for each strip from its animation, either in parallel or in one loop depending on UseParallel.
 * When the overlay colour is visible, it replaces those frames with a flat coloured fill. It then
 * copies the result into the caller's context and draws a preview bitmap if a thumbnail list is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using FenbeRa.Performance;
using SkiaSharp;
using StripAnimation = LSS.Data.Scenes.StripScene.StripAnimation;

public sealed class StripSceneRenderer : RuleBase
{
    private double time;
    private byte level;
    public int Width;
    public int Height;
    private Dictionary<int, StripAnimation> animations = new Dictionary<int, StripAnimation>();
    private Dictionary<int, StripPath> stripPaths = new Dictionary<int, StripPath>();
    private ColorRGBW overlayColor = new ColorRGBW();

    public StripSceneRenderer(Dictionary<int, StripAnimation> animations, Dictionary<int, StripPath> stripPaths, double time, byte level, ColorRGBW overlayColor, int width, int height)
    {
        // Entries are copied into the renderer's own dictionaries, so adding or removing keys in
        // the caller's dictionaries afterwards does not change what is rendered.
        foreach (KeyValuePair<int, StripAnimation> pair in animations)
        {
            this.animations.Add(pair.Key, pair.Value);
        }
        foreach (KeyValuePair<int, StripPath> pair in stripPaths)
        {
            this.stripPaths.Add(pair.Key, pair.Value);
        }
        this.time = time;
        this.level = level;
        this.overlayColor = overlayColor;
        Width = width;
        Height = height;
    }

    public override void Process(ref RenderContext context, ref List<ThumbnailPair> thumbnails)
    {
        ParallelFrameWorker worker = new ParallelFrameWorker();
        worker.owner = this;
        RenderContext frames = new RenderContext();

        if (ApplicationHost.GetInstance().Context.UseParallel)
        {
            // Putting the pairs into a list gives each a fixed position, so each chunk writes into
            // its own slots of the shared arrays without locking.
            List<KeyValuePair<int, StripPath>> paths = stripPaths.ToList();
            worker.frameKeys = new int[paths.Count];
            worker.frames = new ColorFrame[paths.Count];
            Parallel.ForEach(
                ParallelHelper.Partition(paths, ParallelHelper.PartitionCount),
                new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                worker.ProcessChunk);
            // Frames go into the context one at a time after all chunks finish, in the list's
            // order.
            for (int i = 0; i < paths.Count; i++)
            {
                frames.SetStripFrame(worker.frameKeys[i], worker.frames[i]);
            }
        }
        else
        {
            // The sequential path walks the animation keys and looks up a strip path for each one.
            foreach (int key in animations.Keys)
            {
                StripAnimation animation = animations[key];
                StripPath path = stripPaths[key];
                // A null animation gives a blank frame at level 0 for that strip.
                if (animation == null)
                {
                    frames.SetStripFrame(key, ColorFrame.CreateBlank(path, 0));
                }
                else
                {
                    frames.SetStripFrame(key, animation.GenerateStripFrame(time, level, path));
                }
            }
        }

        // A visible, non-black overlay discards the animated frames. Each strip gets a blank frame
        // at the renderer's level, which ApplyColors then tints with the overlay colour.
        if (overlayColor.A > 0 && !overlayColor.IsBlack)
        {
            RenderContext colored = new RenderContext();
            foreach (int key in animations.Keys)
            {
                StripPath path = stripPaths[key];
                colored.SetStripFrame(key, ColorFrame.CreateBlank(path, level));
            }
            ColorApplier.ApplyColors(colored, overlayColor);
            frames = colored;
        }
        context.CopyFrom(frames);

        // Without a thumbnail list, the method ends after filling the context.
        if (thumbnails == null)
        {
            return;
        }

        SKBitmap bitmap = new SKBitmap(Width, Height, false);
        Rect bounds = new Rect(0d, 0d, bitmap.Width, bitmap.Height);
        using (SKCanvas canvas = new SKCanvas(bitmap))
        {
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = SKColors.Transparent;
                canvas.DrawBitmap(bitmap, new SKRect(0f, 0f, Width, Height), paint);
            }
            ApplicationHost.GetInstance().Context.PreviewRenderer.DrawPreview(context, canvas, bounds, 1.35f);
        }
        thumbnails.Add(new ThumbnailPair(new FullFrameLayerSource(), bitmap));
    }

    /// <summary>
    /// Holds the state shared by the Parallel.ForEach calls; each ProcessChunk call fills only its
    /// own range of frameKeys and frames.
    /// </summary>
    private sealed class ParallelFrameWorker
    {
        public StripSceneRenderer owner;
        public int[] frameKeys;
        public ColorFrame[] frames;

        internal void ProcessChunk((IList<KeyValuePair<int, StripPath>>, int) chunk)
        {
            IList<KeyValuePair<int, StripPath>> items = chunk.Item1;
            // Item2 is the chunk's start position within the partitioned list, so index offset + i
            // matches the entry's position there.
            int offset = chunk.Item2;
            for (int i = 0; i < items.Count; i++)
            {
                KeyValuePair<int, StripPath> item = items[i];
                int key = item.Key;
                // The animation dictionary is only read here, never written.
                StripAnimation animation = owner.animations[key];
                StripPath path = item.Value;
                frameKeys[offset + i] = key;
                if (animation == null)
                {
                    frames[offset + i] = ColorFrame.CreateBlank(path, 0);
                }
                else
                {
                    frames[offset + i] = animation.GenerateStripFrame(owner.time, owner.level, path);
                }
            }
        }
    }
}
