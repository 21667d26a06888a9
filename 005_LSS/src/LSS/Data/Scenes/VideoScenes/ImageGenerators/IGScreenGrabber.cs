/*
 * Shows a live rectangle of the screen as a video clip, with its position and size kept as a pixel
 * point and size and stored as XML. The capture object is created on first use by PrepareForRender
 * or RenderPreview, as WindowsScreenCapture on Windows or ScreenCapture on macOS. On other
 * platforms it stays null and both methods return early. Before each use, the capture object is
 * re-aimed when it has no bitmap or its bounds differ from the clip's rectangle. Rendering hands
 * the capture object to a BitmapLayerRenderer, while the preview draws its bitmap directly.
 */
using Avalonia;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class IGScreenGrabber : VideoClip
{
    public IGScreenGrabber() { }

    /// <summary>
    /// Defaults used both for the initial field values and by Clear.
    /// </summary>
    private static PixelPoint defaultLocation = new PixelPoint(100, 100);
    private static PixelSize defaultSize = new PixelSize(200, 200);

    private PixelPoint location = defaultLocation;
    private PixelSize size = defaultSize;

    private SKBitmap? currentImage = null;
    /// <summary>
    /// Locked while it is in use; Clear sets it to null, and Copy does not carry it over, so a
    /// clone builds its own on first render.
    /// </summary>
    private IScreenRegion? captureDevice;


    public override string TypeName => "IGScreenGrabber";
    public override string DisplayName => "Screen grabber";

    /// <summary>
    /// Equal values return before any notification; X, Y and Rect are raised too because they are
    /// computed from location.
    /// </summary>
    public PixelPoint Location
    {
        get => location;
        set
        {
            if (location == value)
                return;
            location = value;
            this.RaisePropertyChanged(nameof(Location));
            this.RaisePropertyChanged(nameof(X));
            this.RaisePropertyChanged(nameof(Y));
            this.RaisePropertyChanged(nameof(Rect));
        }
    }

    /// <summary>
    /// Width, Height and Rect are derived from size, so they are notified along with Size.
    /// </summary>
    public PixelSize Size
    {
        get => size;
        set
        {
            if (size == value)
                return;
            size = value;
            this.RaisePropertyChanged(nameof(Size));
            this.RaisePropertyChanged(nameof(Width));
            this.RaisePropertyChanged(nameof(Height));
            this.RaisePropertyChanged(nameof(Rect));
        }
    }

    public int X => location.X;

    public int Y => location.Y;

    public int Width => size.Width;

    public int Height => size.Height;

    /// <summary>
    /// Built on each read; the defaults give a 200 by 200 rectangle whose top-left corner is at
    /// 100,100.
    /// </summary>
    public PixelRect Rect => new PixelRect(X, Y, Width, Height);


    public override bool IsReadyToRendering => true;

    /// <summary>
    /// Fixed at 1000 ms, and assignments are ignored.
    /// </summary>
    public override long DurationMs
    {
        get => 1000;
        set { }
    }

    public override long PreviewTimeMs => 0;

    public override PixelSize OriginalSize => size;

    public override bool IsClearColorRequired => false;


    public override bool PrepareToPlay()
    {
        return true;
    }

    /// <summary>
    /// The clip keeps no playback state, so these playback calls have no effect.
    /// </summary>
    public override void Play()
    {

    }

    public override void SetSpeed(int speed)
    {

    }

    public override void Pause()
    {

    }

    public override void ForcePause(long timeMs)
    {

    }

    public void ReleaseResources()
    {

    }

    public override void Stop()
    {

    }

    /// <summary>
    /// Nothing is added when either dimension is zero, or when the context has no selection or
    /// palette.
    /// </summary>
    public override void PrepareForRender(ref List<RuleBase> infos, CanvasState context, byte deltaOpacity, bool isMovement)
    {
        if (size.Width == 0 || size.Height == 0)
            return;
        float vgWidth = context.GetViewport().Rect.Right;
        float vgHeight = context.GetViewport().Rect.Left;
        float wgWidth = context.GetViewport().Rect.Bottom;
        float wgHeight = context.GetViewport().Rect.Top;

        if (context.GetSelection() is null || context.GetPalette() is null)
            return;
        // The capture object is created only once; a later null check stops rendering on platforms
        // other than Windows and macOS.
        if (captureDevice == null)

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                captureDevice = new WindowsScreenCapture();

            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                captureDevice = new ScreenCapture();

        if (captureDevice == null)
            return;

        lock (captureDevice)
        {
            // Re-aim when the bounds no longer match. For example, after Location becomes 150,100,
            // the bound X of 100 differs, so Contains receives Rectangle(150,100,200,200).
            if (captureDevice.GetBitmap() == null
                || captureDevice.GetBounds().Width != size.Width
                || captureDevice.GetBounds().Height != size.Height
                || captureDevice.GetBounds().X != location.X
                || captureDevice.GetBounds().Y != location.Y)
            {
                if (captureDevice != null)
                    captureDevice.IsVisible();

                captureDevice.Contains(new Rectangle(location.X, location.Y, size.Width, size.Height));
            }

            var bgRend = context.GetPalette().Clone();

            // The renderer gets this clip, the capture object and a clone of the palette, so
            // drawing happens later, outside this lock.
            var i = new BitmapLayerRenderer(this, context.GetSelection(), bgRend,
                             captureDevice, deltaOpacity, context.GetBounds(), context.GetIsDirty(),
                             context.GetIsLocked());

            infos.Add(i);
        }

    }

    public override void RenderPreview(SKCanvas canvas, PreviewContext target, ColorAdjustments clearColor,
        SKRect destination, byte opacity)
    {
        if (captureDevice == null)

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                captureDevice = new WindowsScreenCapture();

            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                captureDevice = new ScreenCapture();

        // NormalizeRect reports whether the destination is mirrored on each axis and may rewrite
        // destination; the flags drive the transform below.
        NormalizeRect(out bool hFlip, out bool vFlip, ref destination);

        if (captureDevice == null)
            return;

        lock (captureDevice)
        {
            if (captureDevice.GetBitmap() == null

                || captureDevice.GetBounds().Width != size.Width
                || captureDevice.GetBounds().Height != size.Height
                || captureDevice.GetBounds().X != location.X
                || captureDevice.GetBounds().Y != location.Y)
            {
                if (captureDevice != null)
                    captureDevice.IsVisible();

                captureDevice.Contains(new Rectangle(location.X, location.Y, size.Width, size.Height));
            }

            captureDevice.IsEnabled();

            // Drawing is skipped when there is no bitmap or when the destination has zero width or
            // height.
            if (null != captureDevice.GetBitmap() && destination.Width != 0 && destination.Height != 0)
            {
                SKBitmap image = captureDevice.GetBitmap();

                using (var p = new SKPaint())
                {
                    // The white paint's alpha carries the clip opacity onto the bitmap.
                    p.Color = new SKColor(255, 255, 255, opacity);
                    p.Style = SKPaintStyle.Fill;

                    // Mirroring is built by moving to the corner, scaling by -1 and shifting back.
                    // With hFlip and a width of 200, local x 0 lands at Left+200 and x 200 lands
                    // at Left.
                    canvas.Translate(destination.Left, destination.Top);
                    canvas.Scale(hFlip ? -1 : 1, vFlip ? -1 : 1);
                    canvas.Translate(hFlip ? -destination.Width : 0, vFlip ? -destination.Height : 0);
                    canvas.DrawBitmap(image, new SKRect(0, 0, destination.Width, destination.Height), p);
                    // This sets the identity matrix; it does not restore whatever matrix the
                    // canvas had before.
                    canvas.ResetMatrix();
                }
            }




        }
    }

    public override void Save(XmlSaveFile f, XmlElement node)
    {
        f.XmlDoc.SavePoint(node, "Location", location);
        f.XmlDoc.SaveSize(node, "Size", size);

    }

    /// <summary>
    /// Values are written straight into the fields, bypassing the setters, so no change
    /// notifications are raised.
    /// </summary>
    public override bool Load(XmlLoadFile f, XmlNode node)
    {
        int numLoaded = 0;

        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name == "Location" &&
                XmlUtils.TryToLoadPixelPoint(child, "Location", ref location))
                numLoaded++;


            if (child.Name == "Size" &&
                XmlUtils.TryToLoadPixelSize(child, "Size", ref size))
                numLoaded++;


        }

        // Succeeds only when at least two child loads worked, normally one Location and one Size.
        return 2 <= numLoaded;
    }

    /// <summary>
    /// The clip depends on no other named resources.
    /// </summary>
    public override List<string> GetDependencyNames() => new();

    /// <summary>
    /// Resets the fields without notifications and drops the capture object, so the next render
    /// creates a new one.
    /// </summary>
    public override void Clear()
    {
        location = defaultLocation;
        size = defaultSize;


        if (captureDevice is not null)
        {
            lock (captureDevice)
            {
                captureDevice.IsVisible();
                captureDevice = null;
            }
        }
    }
    public override VideoClip Clone()
    {
        IGScreenGrabber p = new IGScreenGrabber();
        p.Copy(this);
        return p;
    }
    /// <summary>
    /// Any other clip type is ignored; only location and size are copied.
    /// </summary>
    public override void Copy(VideoClip gen)
    {
        if (gen is not IGScreenGrabber p)
            return;

        location = p.location;
        size = p.size;

        return;
    }
    public override string ToString()
    {
        return $"{TypeName} - {Rect}";
    }
}
