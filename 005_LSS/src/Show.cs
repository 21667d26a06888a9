/*
 * Holds one show: a name, a timeline of event tracks and a synchronization object, and exposes
 * them to the UI through ReactiveUI change notifications. Preview rendering picks a time with
 * PreviewTime and asks the timeline for effect extensions at that time. Their LED strip sets are
 * merged into one, and the context's preview renderer draws that set over a scaled background
 * image. Both the preview and exported frames read the shared ApplicationController context for
 * scene size, images and strips. RenderPreview must fill the bitmap before UpdatePreviewSource
 * turns it into the Avalonia bitmap that bindings show. Clip scene addresses can be remapped or
 * swapped, and the show is saved to and loaded from XML elements.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using LSS.GUI.MainWindow;
using LSS.GUI.Timelines;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

public class Show : ReactiveObject
{
    private String name;
    private SKBitmap bitmap;
    private WriteableBitmap writeableBitmap;
    private Timeline timeline;
    private ShowSynchronization synchronization;

    public String Name
    {
        get => name;
        set
        {
            // Returning early on an equal value stops bindings from getting needless change
            // notifications.
            if (name == value) return;
            name = value;
            this.RaisePropertyChanged(nameof(Name));
            // NameReadonly reads the same field, so it must be notified as well or views bound to
            // it go stale.
            this.RaisePropertyChanged(nameof(NameReadonly));
        }
    }
    public String NameReadonly => name;
    public Timeline Timeline => timeline;

    /// <summary>
    /// A synchronizer time past the last event lengthens the show, so the duration is the larger of
    /// the two.
    /// </summary>
    public Int64 Duration => Math.Max(timeline.GetRangeEnd(), Synchronization.SelectedSynchronizer.GetTime());
    public Int64 PreviewTime
    {
        get
        {
            // Builds one (track index, start, end) span per event; a null track still advances the
            // index so indices stay aligned with track positions.
            List<(int Line, long Start, long End)> spans = new List<(int Line, long Start, long End)>();
            int lineIndex = 0;
            foreach (EventTrack l in timeline.GetTracks())
            {
                List<TimelineEvent>? events = l?.GetEvents();
                if (events == null)
                {
                    lineIndex++;
                    continue;
                }
                foreach (TimelineEvent? e in events)
                {
                    if (e == null) continue;
                    long start = e.Time;
                    long end = e.Time + e.Duration;
                    // Spans whose end comes before their start, from a negative duration, are
                    // dropped.
                    if (end < start) continue;
                    spans.Add((lineIndex, start, end));
                }
                lineIndex++;
            }
            if (spans.Count == 0)
            {
                return 0;
            }

            (long Start, long End) first = spans.OrderBy(x => x.Start).Select(x => (x.Start, x.End)).First();
            // Midpoint of the earliest-starting span, used when no two tracks overlap; for example
            // a span 100..300 gives 200.
            long fallback = first.Start + (first.End - first.Start) / 2;

            List<(long Time, bool IsStart, int Line, long Start, long End)> edges = new List<(long Time, bool IsStart, int Line, long Start, long End)>();
            foreach ((int Line, long Start, long End) span in spans)
            {
                edges.Add((span.Start, true, span.Line, span.Start, span.End));
                edges.Add((span.End, false, span.Line, span.Start, span.End));
            }
            // Sweep order is by time, and at equal times starts come before ends, so spans that
            // only touch at one instant still count as overlapping there.
            edges.Sort((x, y) =>
            {
                int c = x.Time.CompareTo(y.Time);
                if (c != 0) return c;
                if (x.IsStart == y.IsStart) return 0;
                return x.IsStart ? -1 : 1;
            });

            Dictionary<int, (long Start, long End)> active = new Dictionary<int, (long Start, long End)>();
            int best = 0;
            long result = fallback;
            bool found = false;
            for (int i = 0; i < edges.Count; i++)
            {
                (long Time, bool IsStart, int Line, long Start, long End) edge = edges[i];
                if (edge.IsStart)
                {
                    // Keyed by track, so a later span on the same track replaces the earlier one
                    // as that track's active span.
                    active[edge.Line] = (edge.Start, edge.End);
                }
                else if (active.TryGetValue(edge.Line, out (long Start, long End) current) && current.Start == edge.Start && current.End == edge.End)
                {
                    active.Remove(edge.Line);
                }
                // The state after the last edge is not measured, since nothing remains to sweep.
                if (i + 1 < edges.Count)
                {
                    int count = active.Count;
                    if (count > 0)
                    {
                        // The common part of all active spans runs from their latest start to
                        // their earliest end; for 0..100 and 40..160 that is 40..100, giving 70.
                        long latestStart = long.MinValue;
                        long earliestEnd = long.MaxValue;
                        foreach ((long Start, long End) a in active.Values)
                        {
                            if (a.Start > latestStart) latestStart = a.Start;
                            if (a.End < earliestEnd) earliestEnd = a.End;
                        }
                        // Only a strictly larger count wins, so among equal overlaps the earliest
                        // one in time is kept.
                        if (latestStart <= earliestEnd && count > best)
                        {
                            best = count;
                            result = latestStart + (earliestEnd - latestStart) / 2;
                            found = true;
                            // Once every track has an active span no better overlap is possible,
                            // so the sweep stops.
                            if (best == timeline.GetTracks().Count) break;
                        }
                    }
                }
            }
            // An overlap of only one track is no better than the fallback, so the midpoint of the
            // first span is used.
            if (!found || best <= 1)
            {
                return fallback;
            }
            return result;
        }
    }

    public ShowSynchronization Synchronization => synchronization;
    public SKBitmap? PreviewImage => bitmap;
    public Bitmap? PreviewImageSource => writeableBitmap;

    /// <summary>
    /// Links the timeline back to this show and builds the synchronization bound to it; the
    /// timeline field must already be set.
    /// </summary>
    private void Initialize()
    {
        name = "";
        timeline.AttachShow(this);
        synchronization = new ShowSynchronization(this);
    }
    private void OnReset()
    {
        Reset();
    }

    /// <summary>
    /// Fields are written directly, so no change notifications are raised here.
    /// </summary>
    public void Reset()
    {
        name = "";
        timeline.ClearContents();
        synchronization.ResetShow();
    }
    public Show Clone()
    {
        Show s = new Show();
        s.CopyFrom(this);
        return s;
    }
    /// <summary>
    /// Reset runs first so tracks and synchronization state of this show do not mix with the copied
    /// ones.
    /// </summary>
    public void CopyFrom(Show s)
    {
        Reset();
        name = s.name;
        timeline.CopyFrom(s.timeline);
        synchronization.CopyFrom(s.synchronization);
    }
    /// <summary>
    /// Returns the whole image in normalized 0..1 coordinates, whatever the argument.
    /// </summary>
    public Avalonia.Rect DefaultViewport(double a)
    {
        return new Rect(0d, 0d, 1d, 1d);
    }
    public void ClearPreviewImage()
    {
        // Notification is raised only when a bitmap was actually removed.
        if (bitmap != null)
        {
            bitmap = null;
            this.RaisePropertyChanged(nameof(PreviewImage));
        }
    }
    /// <summary>
    /// Converts the Skia bitmap to an Avalonia bitmap by encoding it as JPEG at quality 100 and
    /// decoding the stream; it expects bitmap to hold a rendered frame, as RenderPreview provides.
    /// </summary>
    public void UpdatePreviewSource()
    {
        using SKImage image = SKImage.FromBitmap(bitmap);
        using SKPixmap pixmap = image.PeekPixels();
        using SKData data = pixmap.Encode(SKEncodedImageFormat.Jpeg, 100);
        using Stream stream = data.AsStream();
        writeableBitmap = WriteableBitmap.Decode(stream);
    }
    /// <summary>
    /// The flag decides whether bindings are told about the new image; the previous bitmap is
    /// disposed before a new one is made.
    /// </summary>
    public void RenderPreview(bool a)
    {
        if (bitmap != null)
        {
            bitmap.Dispose();
            bitmap = null;
        }
        int w = ApplicationController.GetInstance().Context.WESettings.SceneWidth;
        int h = ApplicationController.GetInstance().Context.WESettings.SceneWidth;
        bitmap = new SKBitmap(w, h, false);
        ActionContext r = ApplicationController.GetInstance().Context;
        PreviewViews views = r.WEViews;
        StripCollection strips = r.WEStrips;

        RenderState2 state = new RenderState2();
        state.Progress = 0d;
        state.Time = PreviewTime;
        state.Brightness = 255;
        state.Source = strips;
        state.Duration = Duration;
        state.Mode = RenderState2.PreviewQuality.High;
        List<ExtensionBase> extensions = new List<ExtensionBase>();
        // The timeline fills the list with extensions for the given state; each one's items are
        // read into a fresh set and merged, and a set left null is skipped.
        timeline.ApplyEffects(ref extensions, state);
        LedStripSet merged = new LedStripSet();
        foreach (ExtensionBase extension in extensions)
        {
            LedStripSet set = new LedStripSet();
            List<BlendSample>? samples = null;
            extension.ReadItems(ref set, ref samples);
            if (set != null)
            {
                merged.MergeFrom(set);
            }
        }

        // With this unit viewport the transform rect below works out to (0, 0, w, h): for example
        // -w*0/1 is 0 and w/1 is w.
        Avalonia.Rect pFR = new Avalonia.Rect(0d, 0d, 1d, 1d);
        using (SKCanvas canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Black);
            if (views.FullscalePreviewImage != null)
            {
                // Background intensity is a percentage turned into an alpha byte; 50 gives 127.5,
                // stored as 127.
                DrawScaledBitmap(views.ScenePreviewImage, canvas, pFR, w, h, (byte)(views.BackgroundIntensityInt * 255f / 100f));
            }
            Show? pShow = timeline.GetShow();
            if (pShow != null && pShow.Synchronization.SelectedSynchronizer != null)
            {
                TimelinePlayer s_player = pShow.Synchronization.SelectedSynchronizer.GetPlayer(pShow);
                s_player.Activate();
                // Quality is raised to 160 only while the synchronizer player draws its background
                // into the lower half, then the previous value is restored.
                int o = timeline.GetState().Quality;
                timeline.GetState().Quality = 160;
                s_player.DrawBackground(canvas, 0, h / 2, w, h, 0L);
                s_player.Deactivate();
                timeline.GetState().Quality = o;
            }

            // The merged strips are drawn last so they sit above both backgrounds.
            ApplicationController.GetInstance().Context.PreviewRenderer.Render(merged, canvas, new Avalonia.Rect(-(double)w * pFR.X / pFR.Width, -(double)h * pFR.Y / pFR.Height, w / pFR.Width, h / pFR.Height), 1.35f);
        }

        // Runs after the canvas block ends, so all drawing into the bitmap is finished before it
        // is encoded.
        UpdatePreviewSource();

        if (a)
        {
            this.RaisePropertyChanged(nameof(PreviewImage));
            this.RaisePropertyChanged(nameof(PreviewImageSource));
        }
    }
    /// <summary>
    /// Renders time t into a new bitmap that the caller owns; a value of a at or below zero uses
    /// the full-scale image and whole viewport, otherwise a scene rect. The value a is also passed
    /// as the renderer's last argument.
    /// </summary>
    public virtual SKBitmap RenderFrame(Int64 t, int w, int h, int a, RenderState2.PreviewQuality s, SKBitmap? bar)
    {
        SKBitmap output = new SKBitmap(w, h, false);
        using (SKCanvas canvas = new SKCanvas(output))
        {
            canvas.Clear(SKColors.Black);
            ActionContext context = ApplicationController.GetInstance().Context;
            PreviewViews views = context.WEViews;
            StripCollection strips = context.WEStrips;

            RenderState2 state = new RenderState2();
            state.Progress = 0d;
            state.StartTime = t;
            state.Time = t;
            state.Brightness = 255;
            state.Source = strips;
            state.Duration = Duration;
            state.Mode = s;
            List<ExtensionBase> extensions = new List<ExtensionBase>();
            timeline.ApplyEffects(ref extensions, state);
            LedStripSet merged = new LedStripSet();
            foreach (ExtensionBase extension in extensions)
            {
                LedStripSet set = new LedStripSet();
                List<BlendSample>? samples = null;
                extension.ReadItems(ref set, ref samples);
                if (set != null)
                {
                    merged.MergeFrom(set);
                }
            }

            if (a <= 0)
            {
                Rect f = new Rect(0d, 0d, 1d, 1d);
                if (views.FullscalePreviewImage != null)
                {
                    DrawScaledBitmap(views.FullscalePreviewImage, canvas, f, w, h, (byte)(views.BackgroundIntensityInt * 255f / 100f));
                }
                ApplicationController.GetInstance().Context.PreviewRenderer.Render(merged, canvas, new Avalonia.Rect(-(double)w * f.X / f.Width, -(double)h * f.Y / f.Height, w / f.Width, h / f.Height), (float)a);
            }
            else
            {
                // Progress is still 0 here, so that is the value ComputeSceneRect receives.
                Rect r = ComputeSceneRect(state.Progress, w, h);
                if (views.ScenePreviewImage != null)
                {
                    DrawScaledBitmap(views.ScenePreviewImage, canvas, r, w, h, (byte)(views.BackgroundIntensityInt * 255f / 100f));
                }

                ApplicationController.GetInstance().Context.PreviewRenderer.Render(merged, canvas, new Avalonia.Rect(-(double)w * r.X / r.Width, -(double)h * r.Y / r.Height, w / r.Width, h / r.Height), (float)a);
            }

            // The overlay is stretched over the whole frame at alpha 180.
            if (bar != null)
            {
                using (SKPaint barPaint = new SKPaint())
                {
                    barPaint.IsAntialias = true;
                    barPaint.FilterQuality = SKFilterQuality.Medium;
                    barPaint.Color = SKColors.White.WithAlpha(180);
                    canvas.DrawBitmap(bar, SKRect.Create(0f, 0f, (float)w, (float)h), barPaint);
                }
            }
        }
        return output;
    }

    /// <summary>
    /// pFR is a normalized region of the source image, stretched over the whole w by h target; an
    /// image of 2000 by 1000 with pFR (0.25, 0, 0.5, 1) takes source (500, 0, 1000, 1000).
    /// </summary>
    protected void DrawScaledBitmap(SKBitmap pImage, SKCanvas pCanvas, Avalonia.Rect pFR, int w, int h, byte a)
    {
        using SKPaint sKPaint = new SKPaint();

        sKPaint.IsAntialias = true;
        sKPaint.FilterQuality = SKFilterQuality.Medium;
        sKPaint.Color = SKColors.White.WithAlpha(a);
        float pW = pImage.Width;
        float pH = pImage.Height;

        float gW = (float)w;
        float gH = (float)h;

        float x1, y1, x2, y2;

        x1 = (float)pFR.Left;
        x2 = (float)pFR.Right;
        y1 = (float)pFR.Top;
        y2 = (float)pFR.Bottom;

        pCanvas.DrawBitmap(pImage, SKRect.Create(x1 * pW, y1 * pH, (x2 - x1) * pW, (y2 - y1) * pH), SKRect.Create(0f, 0f, gW, gH), sKPaint);
    }

    /// <summary>
    /// Returns an empty rect when there is no scene image; otherwise it widens the viewport around
    /// its center and then squares it in normalized coordinates.
    /// </summary>
    protected Avalonia.Rect ComputeSceneRect(double a, int w, int h)
    {
        double multy, pW, pH, w_leftSpace, w_rightSpace, h_leftSpace, h_rightSpace, cX, cY, t;
        PreviewViews views = ApplicationController.GetInstance().Context.WEViews;
        if (views.ScenePreviewImage == null)
        {
            return new Rect();
        }
        SKBitmap scenePreviewImage = views.ScenePreviewImage;
        Avalonia.Rect fR = DefaultViewport(a);
        double b = 1.38;
        double o_min = 0.02;
        // Enlarges by 1.38, or by enough to reach a size of 0.02 when the compared side is smaller
        // than that.
        if (fR.Height < fR.Width)
        {
            if (fR.Width < o_min)
                multy = o_min / fR.Width;
            else
                multy = b;
        }
        else
        {
            if (fR.Height < o_min)
                multy = o_min / fR.Height;
            else
                multy = b;
        }


        Avalonia.Point daCenter;
        daCenter = fR.Center;
        cX = daCenter.X;
        daCenter = fR.Center;
        cY = daCenter.Y;

        fR = new Rect(cX + (fR.X - cX) * multy, cY + (fR.Y - cY) * multy, fR.Width * multy, fR.Height * multy);

        // There must be a better way to find this out.
        if (1d < fR.Width || 1d < fR.Height || fR.Left < 0d || fR.Top < 0d || 1d < fR.Right || 1d < fR.Bottom)
        {
            fR = new Rect(0d, 0d, 1d, 1d);
        }

        pW = scenePreviewImage.Width;
        pH = scenePreviewImage.Height;

        w_leftSpace = 0;
        w_rightSpace = 0;
        h_leftSpace = 0;
        h_rightSpace = 0;

        // Now correct proportions.
        if (fR.Height < fR.Width)
        {
            multy = fR.Width / fR.Height;
            t = (fR.Top + fR.Bottom) / (double)2;
            w_leftSpace = fR.Left;
            w_rightSpace = fR.Right;
            h_leftSpace = t + (fR.Top - t) * multy;
            h_rightSpace = t + (fR.Bottom - t) * multy;
        }
        else
        {
            multy = fR.Height / fR.Width;
            cX = (fR.Left + fR.Right) / (double)2;
            h_leftSpace = fR.Top;
            h_rightSpace = fR.Bottom;
            w_leftSpace = cX + (fR.Left - cX) * multy;
            w_rightSpace = cX + (fR.Right - cX) * multy;
        }

        return new Rect(w_leftSpace, h_leftSpace, w_rightSpace - w_leftSpace, h_rightSpace - h_leftSpace);
    }


    /// <summary>
    /// Every clip's effect is cast to SceneEffect, so a clip with another effect type makes the
    /// cast throw; the address is changed on a local and assigned back through the property.
    /// </summary>
    public void RemapSceneAddress(int srcAddr, int destAddr)
    {

        foreach (TimelineEvent s in timeline.GetClips())
        {
            SceneEffect ts = (SceneEffect)s.Effect;
            if (ts.SceneAddress.Address == srcAddr)
            {
                SceneAddress sadr = ts.SceneAddress;
                sadr.Address = destAddr;
                ts.SceneAddress = sadr;
            }
        }
    }
    /// <summary>
    /// The else branch keeps a clip just moved from A to B from being moved back in the same pass.
    /// </summary>
    public void SwapSceneAddress(int addrA, int addrB)
    {

        foreach (TimelineEvent s in timeline.GetClips())
        {
            SceneEffect ts = (SceneEffect)s.Effect;
            SceneAddress sadr = ts.SceneAddress;
            if (sadr.Address == addrA)
            {
                sadr.Address = addrB;
                ts.SceneAddress = sadr;
            }
            else if (sadr.Address == addrB)
            {
                sadr.Address = addrA;
                ts.SceneAddress =  sadr;
            }
        }
    }
    public void ReplayTimeline()
    {
        TimelinePlayer? player = ApplicationController.GetInstance().Context.GetTimelinePlayer(timeline);
        TimelineUC? uc = ApplicationController.GetInstance().Context.GetTimelineUC(timeline);

        // Replay needs both the player and the control for this timeline; if either is missing,
        // nothing happens.
        if (player == null || uc == null) return;
        player.OnReplay(uc);
    }

    /// <summary>
    /// Writes Name, then a Loop element holding the selected synchronizer index as text, then the
    /// synchronization, and then one Line element per track in track order.
    /// </summary>
    public void SaveShow(XmlSaveFile s, XmlElement node)
    {
        XmlUtils.AppendElement(s.XmlDoc, node, "Name", name);
        XmlUtils.AppendElement(s.XmlDoc, node, "Loop", synchronization.SelectedSynchronizerIndex.ToString());

        XmlElement n = s.XmlDoc.CreateElement("Synchronization");
        synchronization.Save(s, n);
        node.AppendChild(n);
        foreach (EventTrack l in timeline.GetTracks())
        {
            XmlElement lN = s.XmlDoc.CreateElement("Line");
            l.SaveEvents(s, lN);
            node.AppendChild(lN);
        }
    }

    /// <summary>
    /// Children are matched by name, not position, so order in the file does not matter; loaded
    /// tracks are appended to whatever the timeline already holds.
    /// </summary>
    public bool LoadShow(XmlLoadFile s, XmlNode node)
    {
        EZLogger.Info("Load show");

        int NameCount = 0;
        bool loop = false;
        foreach (XmlNode n in node.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(n, "Name", ref name))
            {
                NameCount++;
            }
            XmlUtils.TryToLoadBool(n, "Loop", false, ref loop);
            if (n.Name == "Line")
            {
                EventTrack l = new EventTrack();
                // A track is added only if its events load successfully; a failing Line is skipped
                // silently.
                if (l.LoadEvents(s, n))
                {
                    l.SetOwner(timeline);
                    timeline.AddTrack(l);
                }
            }
            if (n.Name == "Synchronization")
            {
                synchronization.Load(s, n);
            }
        }
        // The range end is set from the loaded events so Duration covers them.
        timeline.SetRangeEnd(timeline.GetEnd());

        synchronization.SelectedSynchronizer.SetLoop(loop);

        // Success only requires at least one Name element; a missing Line or Synchronization
        // element does not fail the load.
        return NameCount >= 1;
    }
}
