/*
 * Shows a live rectangle of the desktop as an image source in a video scene. The capture is
 * supported on Windows and macOS. Location and Size define the capture rectangle, and their
 * setters also raise change notifications for the derived X, Y, Width, Height and Rect.
 * PrepareForRender and RenderPreview both create a platform-specific capture session on first use
 * and restart it under a lock when its area no longer matches the rectangle. PrepareForRender then
 * queues a ScreenGrabRenderNode, while RenderPreview captures a frame and draws it itself. Save,
 * Load, Copy and Clear deal only with the rectangle, and Clear also drops the session.
 */
using Avalonia;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Xml;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators
{
    public sealed class IGScreenGrabber : TimedSceneElement
    {
        #region Implementation

        SKBitmap screenBitmap = null;
        /// <summary>
        /// Capture session, created on first render. It stays null on platforms other than Windows
        /// and macOS, and again after Clear. It also serves as the lock object.
        /// </summary>
        CaptureSession grabber;
        /// <summary>
        /// New instances start from the shared defaults, which are 100,100 at a size of 200x200.
        /// </summary>
        PixelPoint location = lastLocation;
        PixelSize size = lastSize;

        public IGScreenGrabber()
        {
        }
        public override string TypeName => nameof(IGScreenGrabber);
        public override string DisplayName => "Screen grabber";

        /// <summary>
        /// Shared defaults for new instances, also restored by Clear.
        /// </summary>
        static PixelPoint lastLocation = new PixelPoint(100, 100);
        static PixelSize lastSize = new PixelSize(200, 200);

        public PixelPoint Location
        {
            get => location;
            set
            {
                // The equality check skips notifications when a binding writes back the same
                // value.
                if (location == value) return;
                location = value;
                // X, Y and Rect are computed from location, so bound views are told that they
                // changed too.
                this.RaisePropertyChanged(nameof(Location));
                this.RaisePropertyChanged(nameof(X));
                this.RaisePropertyChanged(nameof(Y));
                this.RaisePropertyChanged(nameof(Rect));
            }
        }

        public PixelSize Size
        {
            get => size;
            set
            {
                if (size == value) return;
                size = value;
                this.RaisePropertyChanged(nameof(Size));
                this.RaisePropertyChanged(nameof(Width));
                this.RaisePropertyChanged(nameof(Height));
                this.RaisePropertyChanged(nameof(Rect));
            }
        }


        public int X { get => location.X; }
        public int Y { get => location.Y; }

        public int Width { get => size.Width; }
        public int Height { get => size.Height; }

        /// <summary>
        /// For example, Location (100,100) and Size (200,200) give a rectangle from 100,100 that is
        /// 200 wide and 200 high.
        /// </summary>
        public PixelRect Rect { get => new PixelRect(X, Y, Width, Height); }
        #endregion  Interface

        #region  Overrides over Scene
        public override bool IsReadyToRendering => true;
        /// <summary>
        /// Fixed one-second duration; assignments are ignored.
        /// </summary>
        public override long DurationMs { get => 1000; set { } }
        public override long PreviewTimeMs => 0;
        /// <summary>
        /// The native size of the source is the size of the capture rectangle.
        /// </summary>
        public override PixelSize OriginalSize => size;

        public override bool IsClearColorRequired => false;

        public override bool PrepareToPlay() => true;
        /// <summary>
        /// A live capture has no timeline, so the playback calls do nothing.
        /// </summary>
        public override void Play() { }
        public override void SetSpeed(int speed) { }
        public override void Pause() { }
        public override void ForcePause(long timeRelativeToStart) { }
        public void OnReserved() { }
        public override void Stop() { }
        #endregion  Overrides over Scene



        #region Render image functions

        public override void PrepareForRender(ref List<ExtensionBase> renderItems, CanvasState renderInfo,
            byte opacity, bool disabledByUser)
        {
            // Nothing is queued for a zero-width or zero-height area.
            if (size.Width == 0 || size.Height == 0)
                return;

            if (renderInfo.SetInfo == null || renderInfo.SourceInfo == null)
            {
                return;
            }

            // Windows uses ScreenCapture2 and macOS uses ScreenCapture. On any other OS grabber
            // stays null and the next check returns.
            if (grabber == null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    grabber = new ScreenCapture2();
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    grabber = new ScreenCapture();
            }

            if (grabber == null)
                return;

            // Restarting the capture and queueing the node happen while holding the same lock that
            // Clear takes before releasing the session.
            lock (grabber)
            {
                // Any difference in the four coordinates restarts the capture. For example, moving
                // X from 100 to 150 releases the bitmap and starts a new capture at 150.
                if (grabber.GetBitmap() == null
                    || grabber.GetCaptureArea().Width != size.Width
                    || grabber.GetCaptureArea().Height != size.Height
                    || grabber.GetCaptureArea().X != location.X
                    || grabber.GetCaptureArea().Y != location.Y)
                {
                    grabber?.ReleaseBitmap();
                    grabber.StartCapture(new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height));
                }
                // The node receives the clone rather than the canvas state's own instance.
                ColorAdjustment ti = renderInfo.SourceInfo.Clone();

                ExtensionBase item = new ScreenGrabRenderNode(this, renderInfo.SetInfo, ti,
                    grabber, opacity, renderInfo.IsCompositionRenderMode,
                    renderInfo.IsPreviewAsEditorRenderMode, renderInfo.IsPreviewAsIsRenderMode);

                renderItems.Add(item);
            }
        }
        /// <summary>
        /// Unlike PrepareForRender, this captures a fresh frame at once and draws it onto the given
        /// canvas.
        /// </summary>
        public override void RenderPreview(SKCanvas canvas, PositionValue position,
            ColorAdjustment colorAdjustment, SKRect rect, byte opacity)
        {
            if (grabber == null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    grabber = new ScreenCapture2();
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    grabber = new ScreenCapture();
            }

            // NormalizeRect may adjust rect and reports through its out flags whether it is
            // mirrored. Those flags drive the transform below.
            NormalizeRect(out bool flipHor, out bool flipVert, ref rect);

            if (grabber == null)
                return;

            lock (grabber)
            {
                if (grabber.GetBitmap() == null
                    || grabber.GetCaptureArea().Width != size.Width
                    || grabber.GetCaptureArea().Height != size.Height
                    || grabber.GetCaptureArea().X != location.X
                    || grabber.GetCaptureArea().Y != location.Y)
                {
                    grabber?.ReleaseBitmap();
                    grabber.StartCapture(new System.Drawing.Rectangle(location.X, location.Y, size.Width, size.Height));
                }
                // Refreshes the bitmap before it is drawn.
                grabber.CaptureScreen();

                if (grabber.GetBitmap() != null && rect.Width != 0 && rect.Height != 0)
                {
                    var skBmp = grabber.GetBitmap();

                    using (SKPaint skpaint = new SKPaint())
                    {
                        skpaint.Color = new SKColor(255, 255, 255, opacity);
                        skpaint.Style = SKPaintStyle.Fill;

                        // this affects all next draw calls, so need to save and restore it
                        canvas.Translate(rect.Left, rect.Top);
                        // For a horizontal flip with width 200, the canvas is translated to
                        // rect.Left, scaled by -1, then shifted by -200. Local x 0..200 then lands
                        // from rect.Left+200 back to rect.Left, so the image is mirrored in place.
                        canvas.Scale(flipHor ? -1 : 1, flipVert ? -1 : 1);
                        canvas.Translate(flipHor ? -rect.Width : 0,
                            flipVert ? -rect.Height : 0);

                        canvas.DrawBitmap(skBmp, new SKRect(0, 0, rect.Width, rect.Height), skpaint);
                        // This sets the canvas matrix to identity, not to whatever matrix it held
                        // before the call.
                        canvas.ResetMatrix();
                    }
                }
            }
        }
        /// <summary>
        /// Only the capture rectangle is persisted.
        /// </summary>
        public override void Save(XmlSaveFile xmlFile, XmlElement parent)
        {
            XmlUtils.SavePoint(xmlFile.XmlDoc, parent, "Location", location);
            XmlUtils.SaveSize(xmlFile.XmlDoc, parent, "Size", size);
        }
        public override bool Load(XmlLoadFile xmlFile, XmlNode parent)
        {
            XmlNode node = null;
            int ok_count = 0;
            // Each Location or Size child that parses adds one to the count. Two Location nodes
            // would also reach two.
            foreach (XmlNode child in parent.ChildNodes)
            {
                node = child;

                if (node.Name == "Location")
                {
                    if (XmlUtils.TryToLoadPixelPoint(node, "Location", ref location))
                        ok_count++;
                }
                if (node.Name == "Size")
                {
                    if (XmlUtils.TryToLoadPixelSize(node, "Size", ref size))
                        ok_count++;
                }
            }
            // Loading reports success only when at least two values parsed.
            return (ok_count >= 2);
        }
        public override List<string> GetDependencyNames() => new List<string>();
        /// <summary>
        /// The rectangle returns to the defaults. The session is released under its lock and set to
        /// null, so the next render creates a new one.
        /// </summary>
        public override void Clear()
        {
            location = lastLocation;
            size = lastSize;

            if (grabber != null)
            {
                lock (grabber)
                {
                    grabber.ReleaseBitmap();
                    grabber = null;
                }
            }
        }
        /// <summary>
        /// The copy gets only the rectangle. It creates its own capture session when it is first
        /// rendered.
        /// </summary>
        public override TimedSceneElement Clone()
        {
            IGScreenGrabber ct = new IGScreenGrabber();
            ct.Copy(this);
            return ct;
        }
        public override void Copy(TimedSceneElement sceneIn)
        {
            var scene = sceneIn as IGScreenGrabber;
            location = scene.location;
            size = scene.size;
        }
        /// <summary>
        /// Rect supplies its own text form after the type name.
        /// </summary>
        public override string ToString() => TypeName + " - " + Rect;
        #endregion Render image functions
    }

}
