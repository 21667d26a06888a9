/*
 * Abstract base for a video source placed in a VideoScene. It keeps links to the owning scene and
 * scene element, and from them derives its position in the scene's element list and its rectangle.
 * It also formats the duration for display. Protected helpers let subclasses normalize a crop
 * rectangle, compute a scaled pixel size and keep a preview bitmap of that size. Playback,
 * rendering, persistence and copying are left abstract or default to no-ops.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ReactiveUI;
using FenbeRa.SystemUtils.Plugins;
using Avalonia;
using FenbeRa.Xml;
using SkiaSharp;
using LSS.Data.Scenes.VideoScenes;

public abstract class VideoClip : ReactiveObject, IPlugin, IHasRect, IDisposable
{
    protected SKBitmap previewBitmap;

    private VideoScene m_SV;

    private SceneElement m_Parent;

    /// <summary>
    /// Swaps edges so that Left &lt;= Right and Top &lt;= Bottom, and reports which axis was
    /// flipped. Example: (10, 0, 2, 5) becomes (2, 0, 10, 5) with rx true and ry false.
    /// </summary>
    protected void NormalizeRect(out bool rx, out bool ry, ref SKRect r)
    {
        rx = r.Right < r.Left;
        ry = r.Bottom < r.Top;
        if (rx)
        {
            r = new SKRect(r.Right, r.Top, r.Left, r.Bottom);
        }
        if (ry)
        {
            r = new SKRect(r.Left, r.Bottom, r.Right, r.Top);
        }
    }

    /// <summary>
    /// Scales each edge, takes the absolute span and truncates it, with a minimum of 1 pixel.
    /// Example: Left 0.25, Right 0.75 and kX 100 give w = 50; equal edges give 1.
    /// </summary>
    protected void GetScaledSize(out int w, out int h, SKRect r, float kX, float kY)
    {
        float num = r.Left * kX;
        float num2 = r.Right * kX;
        float num3 = r.Top * kY;
        float num4 = r.Bottom * kY;
        w = Math.Max(1, (int)((num < num2) ? (num2 - num) : (num - num2)));
        h = Math.Max(1, (int)((num3 < num4) ? (num4 - num3) : (num3 - num4)));
    }

    /// <summary>
    /// Replaces the bitmap only when it is missing or has a different size, so repeated calls at
    /// one size reuse it.
    /// </summary>
    protected void EnsureBitmapSize(int w, int h)
    {
        if (previewBitmap == null || previewBitmap.Width != w || previewBitmap.Height != h)
        {
            previewBitmap = new SKBitmap(w, h, SKColorType.Bgra8888, SKAlphaType.Opaque);
        }
    }

    public abstract string TypeName { get; }

    public VideoScene ParentSV
    {
        get
        {
            return m_SV;
        }
        set
        {
            // Order and OrderTitle depend on both parent links, so they are announced again
            // whenever either link changes.
            if (m_SV != value)
            {
                m_SV = value;
                this.RaisePropertyChanged("ParentSV");
                this.RaisePropertyChanged("Order");
                this.RaisePropertyChanged("OrderTitle");
            }
        }
    }

    public SceneElement ParentElem
    {
        get
        {
            return m_Parent;
        }
        set
        {
            if (m_Parent != value)
            {
                m_Parent = value;
                this.RaisePropertyChanged("ParentElem");
                this.RaisePropertyChanged("Order");
                this.RaisePropertyChanged("OrderTitle");
            }
        }
    }

    public int Order
    {
        get
        {
            // -1 when either link is missing; otherwise the element's index in the scene's
            // Elements.
            if (ParentSV == null || ParentElem == null)
            {
                return -1;
            }
            return ParentSV.Elements.IndexOf(ParentElem);
        }
    }

    public string OrderTitle
    {
        get
        {
            // One-based for display, so an Order of -1 shows as "0".
            return $"{Order + 1}";
        }
    }

    public Rect Rect
    {
        get
        {
            if (ParentElem == null)
            {
                // Without a parent element the clip has the empty default rectangle.
                return default(Rect);
            }
            return ParentElem.Rect;
        }
    }

    public string DurationStr
    {
        get
        {
            // Only non-zero units are written, largest first, and the trailing space is trimmed.
            // Example: 3723004 ms gives "1h 2m 3s 4ms" and 60000 ms gives "1m". 0 gives "0ms"
            // because an empty result falls back to the milliseconds part.
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(DurationMs);
            StringBuilder stringBuilder = new StringBuilder();
            if (timeSpan.Days > 0)
            {
                stringBuilder.Append($"{timeSpan.Days}d ");
            }
            if (timeSpan.Hours > 0)
            {
                stringBuilder.Append($"{timeSpan.Hours}h ");
            }
            if (timeSpan.Minutes > 0)
            {
                stringBuilder.Append($"{timeSpan.Minutes}m ");
            }
            if (timeSpan.Seconds > 0)
            {
                stringBuilder.Append($"{timeSpan.Seconds}s ");
            }
            if (timeSpan.Milliseconds > 0 || stringBuilder.Length == 0)
            {
                stringBuilder.Append($"{timeSpan.Milliseconds}ms");
            }
            return stringBuilder.ToString().TrimEnd();
        }
    }

    public abstract bool IsReadyToRendering { get; }

    public double Duration
    {
        get
        {
            return DurationMs / 1000.0;
        }
        set
        {
            // Converts seconds to milliseconds, truncated toward zero: 2.5 becomes 2500.
            DurationMs = (long)(value * 1000.0);
        }
    }

    public abstract long PreviewTimeMs { get; }

    public abstract long DurationMs { get; set; }

    public virtual PreviewContext PreviewTime 
    { 
        // Default for clips without a preview time: a context built from -1, and assignments are
        // ignored.
        get => new PreviewContext(-1);
        set { }
    }


    public virtual bool AudioOn
    {
        get => false;
        set { }
    }

    public abstract bool IsClearColorRequired { get; }

    public virtual long GetUploadCRC()
    {
        return 0L;
    }

    public abstract string DisplayName { get; }

    public abstract bool Load(XmlLoadFile pr, System.Xml.XmlNode pt);

    public abstract void Save(XmlSaveFile pr, System.Xml.XmlElement pt);

    public virtual void Dispose()
    {
    }

    public virtual void OnAfterLoad()
    {
    }

    public virtual void OnBeforeRender()
    {
    }

    /// <summary>
    /// Returns a new empty list on each call, so callers may add to it.
    /// </summary>
    public virtual List<string> GetDependencyNames()
    {
        return new List<string>();
    }

    public abstract PixelSize OriginalSize { get; }

    public abstract bool PrepareToPlay();

    public abstract void Play();

    public abstract void Pause();

    public abstract void SetSpeed(int speed);

    public abstract void ForcePause(long t);

    public abstract void PrepareForRender(ref List<RuleBase> psp, CanvasState tlp, byte vd, bool stop);

    public abstract void RenderPreview(SKCanvas g, PreviewContext t, ColorAdjustments s, SKRect areaF, byte vd);

    public abstract void Stop();

    public abstract void Clear();

    public abstract VideoClip Clone();

    public abstract void Copy(VideoClip src);
}
