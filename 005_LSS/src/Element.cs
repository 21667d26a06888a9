global using VideoClip = TimedSceneElement;
using Avalonia;
using Avalonia.Media;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;
using Avalonia.Utilities;
using LSS.Data.Scenes.VideoScenes;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using SkiaSharp;

/// <summary>
/// Reference to the owner of a colour balance index - a layer or an output
/// </summary>
public struct ColorBalanceRef
{
    public OutputStrip? Layer;

    public DmxOutput? Output;

    // The names the callers of the left-out copy src/ColorBalanceTarget.cs read the owners by, and
    // the colour balance view's name for the output.
    public OutputStrip? animation => Layer;

    public DmxOutput? source => Output;
    
    /// <summary>
    /// Both owners start null, which GetColorBalanceIndex reports as -1.
    /// </summary>
    public ColorBalanceRef()
    {
        Layer = null;
        Output = null;
    }

    /// <summary>
    /// Only one of Layer and Output is ever set by these constructors; the other stays null.
    /// </summary>
    public ColorBalanceRef(OutputStrip? layer)
    {
        Layer = null;
        Output = null;
        Layer = layer;
    }

    public ColorBalanceRef(DmxOutput? output)
    {
        Layer = null;
        Output = null;
        Output = output;
    }

    /// <summary>
    /// Empty reference
    /// </summary>
    public static ColorBalanceRef Empty()
    {
        return new ColorBalanceRef();
    }

    /// <summary>
    /// Colour balance index of the layer or the output, -1 if none
    /// </summary>
    public int GetColorBalanceIndex()
    {
        // Layer is checked first, so if both were set the layer's index would win.
        if (Layer != null)
            return Layer.ColorBalanceIndex;

        if (Output != null)
            return Output.ColorBalanceIndex;

        return -1;
    }

    /// <summary>
    /// Equality is by reference of both owners: two refs to distinct but equal-looking layers are
    /// not equal, and two empty refs are equal.
    /// </summary>
    public static bool operator ==(ColorBalanceRef a, ColorBalanceRef b)
    {
        if (!ReferenceEquals(a.Layer, b.Layer))
            return false;

        return ReferenceEquals(a.Output, b.Output);
    }

    public static bool operator !=(ColorBalanceRef a, ColorBalanceRef b)
    {
        return !(a == b);
    }
}

/// <summary>
/// Base of all timed scene elements
/// </summary>
public abstract class TimedSceneElement : ReactiveObject,
                                          IPlugin,
                                          ITimelineItem,
                                          IDisposable
{

    #region Abstract Interface

        /// <summary>
        /// Specific type name string of the model.
        /// </summary>
        public abstract string TypeName { get; }        

        /// <summary>
        /// If true, the model is ready to render
        /// </summary>
        public abstract bool IsReadyToRendering { get; }

        /// <summary>
        /// Current time in the middle of the playback for visual editor preview
        /// </summary>
        public abstract long PreviewTimeMs { get; }

        /// <summary>
        /// Length of the element
        /// </summary>
        public abstract long DurationMs { get; set; }


        /// <summary>
        /// Is Clear required before render - some elements are not opaque
        /// </summary>
        public abstract bool IsClearColorRequired { get; }

        /// <summary>
        /// Name to be shown in the UI
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Original size of the content element - image, video, text, etc.
        /// </summary>
        public abstract PixelSize OriginalSize { get; }

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="loadfile"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public abstract bool Load(XmlLoadFile loadfile, XmlNode node);

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="savefile"></param>
        /// <param name="elem"></param>
        public abstract void Save(XmlSaveFile savefile, XmlElement elem);

        /// <summary>
        /// The members from here to Stop control playback of the element; their behaviour is
        /// defined by each element type.
        /// </summary>
        public abstract bool PrepareToPlay();

        public abstract void Play();

        public abstract void Pause();

        public abstract void SetSpeed(int speedPercent);

        public abstract void ForcePause(long previewTimeMs);

        /// <summary>
        /// Prepare
        /// </summary>
        public abstract void PrepareForRender(ref List<ExtensionBase> usedFiles,
                                              CanvasState lssImages,
                                              byte bUseGridAlpha,
                                              bool renderForStoredProcs);

        /// <summary>
        /// Render overlay for preview
        /// </summary>
        public abstract void RenderPreview(SKCanvas g,
                                           PositionValue ultimatePreviewTime,
                                           ColorAdjustment bank,
                                           SKRect r,
                                           byte bOmitOverlay);

        public abstract void Stop();
    /// <summary>
    /// Clear 
    /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>            
        public abstract TimedSceneElement Clone();

        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="pElem"></param>
        public abstract void Copy(TimedSceneElement pElem);

    #endregion

    #region Members, Properties, Commands

    #region Parent info

        /// <summary>
        /// Preview bitmap
        /// </summary>
        protected SKBitmap? PreviewBitmap;

        /// <summary>
        /// Element original parent video scene
        /// </summary>
        private VideoScene? _parentVS = null;

        /// <summary>
        /// Parent video scene
        /// </summary>
        public VideoScene? ParentSV
        {
            get { return _parentVS; }
            set
            {
                // The early return avoids raising change notifications when the same scene is
                // assigned again.
                if (_parentVS == value) return;
                _parentVS = value;
                this.RaisePropertyChanged("ParentSV");
                // Order and OrderTitle are derived from the parent scene, so bindings to them are
                // refreshed too.
                this.RaisePropertyChanged("Order");
                this.RaisePropertyChanged("OrderTitle");
        }
        }


        /// <summary>
        /// Parent element
        /// </summary>
        private SceneElement? _parentElem = null;

    /// <summary>
    /// Parent ELement
    /// </summary>
    public SceneElement? ParentElem
    {
        get { return _parentElem; }
        set 
        { 
            if (_parentElem == value) return;
            _parentElem = value;
            this.RaisePropertyChanged("ParentElem");
            // Order also depends on the parent element, so it is notified alongside it.
            this.RaisePropertyChanged("Order");
            this.RaisePropertyChanged("OrderTitle");
        }
    }

    /// <summary>
    /// Order based on parent video scene
    /// </summary>
    public int Order
        {
            get
            {
                if (ParentSV == null)
                    return -1;

                if (ParentElem == null)
                    return -1;

                // IndexOf returns -1 when the element is not in the scene's list, giving the same
                // value as a missing parent.
                int elemIndex = ParentSV.Elements.IndexOf(ParentElem);

                return elemIndex;
            }
        }

        /// <summary>
        /// Order shown in the UI, starting at 1
        /// </summary>
        public string OrderTitle => $"{Order+1}";


        /// <summary>
        /// Rect
        /// </summary>
        public Rect Rect
        {
            get
            {
                // An element without a parent reports an empty rectangle at the origin.
                if (ParentElem == null)
                    return new Rect();

                return ParentElem.Rect;
            }
        }


        /// <summary>
        /// Duration Str
        /// </summary>
        public string DurationStr
        {
            get
            {
                // Example: 3723500 ms gives "1h 2m 3s 500ms"; zero parts are skipped.
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(DurationMs);
                var formattedString = new StringBuilder();
            
                if (timeSpan.Days > 0)
                    formattedString.Append($"{timeSpan.Days}d ");
            
                if (timeSpan.Hours > 0)
                    formattedString.Append($"{timeSpan.Hours}h ");
            
                if (timeSpan.Minutes > 0)
                    formattedString.Append($"{timeSpan.Minutes}m ");
            
                if (timeSpan.Seconds > 0)
                    formattedString.Append($"{timeSpan.Seconds}s ");
            
                // The ms part is also written when nothing else was, so a zero duration shows
                // "0ms" rather than an empty string.
                if (timeSpan.Milliseconds > 0 || formattedString.Length == 0)
                    formattedString.Append($"{timeSpan.Milliseconds}ms");

                // Trims the trailing space left when the string ends with a unit other than ms.
                return formattedString.ToString().TrimEnd();
            }
        }

    #endregion

    #region Properties
        /// <summary>
        /// Upload CRC
        /// </summary>
        public virtual long GetUploadCRC()
        {
            return 0;
        }

        /// <summary>
        /// Element duration in seconds, based on DurationMs
        /// </summary>
        public double Duration
        {
            get => DurationMs / 1000.0;
            // The cast truncates toward zero: 1.2345 s becomes 1234 ms.
            set => DurationMs = (long)(value * 1000.0);
        }

        /// <summary>
        /// Preview time
        /// </summary>
        public virtual PositionValue PreviewTime
        {
            get => new PositionValue(-1);
            set
            {
            }
        }
        
        /// <summary>
        /// Audio is On
        /// </summary>
        public virtual bool AudioOn
        {
            get => false;
        
            set
            {
            }
        }

    #endregion
    #endregion

    #region Public Interface

        /// <summary>
        /// Called when the element is attached
        /// </summary>
        public virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called when the element is detached
        /// </summary>
        public virtual void OnDetached()
        {
        }

        /// <summary>
        /// Names of the dependencies of the element
        /// </summary>
        public virtual List<string> GetDependencyNames()
        {
            List<string> rv = new List<string>();
            return rv;
        }

        /// <summary>
        /// Dispose element content
        /// </summary>
        public virtual void Dispose()
        {
        }

        // The scene's names for the element's resource files (its dependencies), and for loading
        // them into memory ahead of playback and releasing them: the elements here read their
        // files as they play, so there is nothing to load ahead.
        public List<string> GetResources() => GetDependencyNames();

        public virtual void LoadToRam()
        {
        }

        public virtual void UnloadFromRam()
        {
        }

    #endregion

    #region Tools

    /// <summary>
    /// Check Direction Of Drawing Area
    /// </summary>
    /// <param name="bReverseX"></param>
    /// <param name="bFlipY"></param>
    /// <param name="r"></param>
    protected void NormalizeRect(out bool bReverseX,
                                 out bool bFlipY,
                                 ref SKRect r)
    {
        // After this, r has Left <= Right and Top <= Bottom; the flags tell the caller which axes
        // were swapped so drawing can mirror back.
        bReverseX = false;
        bFlipY = false;
        bReverseX = r.Right < r.Left;
        bFlipY = r.Bottom < r.Top;

        if (bReverseX)
        {
            r = new SKRect(r.Right, r.Top, r.Left, r.Bottom);
        }

        if (bFlipY)
        {
            r = new SKRect(r.Left, r.Bottom, r.Right, r.Top);
        }
    }

    /// <summary>
    /// Calculate Drawing Area
    /// </summary>
    /// <param name="iWidth"></param>
    /// <param name="iHeight"></param>
    /// <param name="r"></param>
    /// <param name="dWidthScale"></param>
    /// <param name="dHeightScale"></param>
    protected void ComputeBitmapSize(out int iWidth,
                                     out int iHeight,
                                     SKRect r,
                                     float dWidthScale,
                                     float dHeightScale)
    {
        var x1 = r.Left * dWidthScale;
        // Note that the Right and Bottom edges use the height scale while Left and Top use the
        // width scale, so the result matches the true scaled size only when both scales are equal.
        var x2 = r.Right * dHeightScale;

        var y1 = r.Top * dWidthScale;
        var y2 = r.Bottom * dHeightScale;

        // Width and height are at least 1 so the bitmap can always be created, even for an empty
        // or zero-size rectangle.
        iWidth = Math.Max(1, (int)(x1 < x2 ? x2 - x1 : x1 - x2));
        iHeight = Math.Max(1, (int)(y1 < y2 ? y2 - y1 : y1 - y2));
    }

    /// <summary>
    /// Prepare Drawing Bitmap
    /// </summary>
    /// <param name="w"></param>
    /// <param name="h"></param>
    protected void EnsureBitmap(int w, int h)
    {
        // The bitmap is only reallocated when the size changes, so repeated previews of the same
        // size reuse it.
        if (PreviewBitmap == null
            ||
            PreviewBitmap.Width != w
            ||
            PreviewBitmap.Height != h)
        {
            PreviewBitmap = new SKBitmap(w,
                h,
                SKColorType.Bgra8888,
                SKAlphaType.Opaque);
        }
    }
    #endregion
}
