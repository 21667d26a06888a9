/*
 * Scene element that takes frames from a shared texture server named by a key and either draws
 * them into a preview canvas or queues a presenter for the LED render pipeline. A non-blank key is
 * retained with the application's texture server manager while the element holds it. It is
 * released before the key is replaced in the ServerKey setter, Load, Copy, Clear and Dispose.
 * PrepareForRender resizes the per-LED sample and color buffers and a square pixel buffer, then
 * hands those arrays to a TextureSharePresenter. RenderPreview copies one RGBA frame, mirrors it
 * when the target rect is reversed, and falls back to a placeholder when no usable frame exists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;
using Avalonia;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using ReactiveUI;
using SkiaSharp;
using Spectra.Capture.TextureShare;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators
{
    public sealed class IGTextureShare : TimedSceneElement, IDisposable
    {
        /// <summary>
        /// Placeholder image, decoded on the first placeholder draw and kept for later calls; it
        /// stays null if loading throws, so the next placeholder draw tries again.
        /// </summary>
        private SKBitmap mLogoBitmap;

        private PixelPoint mLocation;
        private PixelSize mSize;

        /// <summary>
        /// A blank or whitespace key means no source: rendering, preview, retain and release all
        /// skip it.
        /// </summary>
        private string mServerKey;
        /// <summary>
        /// Zero or a positive finite value when set through the property; passed unchanged to the
        /// presenter.
        /// </summary>
        private double mPhaseLockSourceFpsOverride;

        private static PixelPoint msDefaultLocation = new PixelPoint(100, 100);
        private static PixelSize msDefaultSize = new PixelSize(200, 200);

        /// <summary>
        /// Kept odd and at least 1 by the setter and by Load; Clear sets it to 1.
        /// </summary>
        private int mSamplingWindowSize;

        /// <summary>
        /// Both arrays hold one entry per LED point of the last snapshot and are reallocated
        /// together, so their lengths always match.
        /// </summary>
        private SamplePoint[] mSamplePointBuffer;
        private PixelColor[] mPixelColorBuffer;

        /// <summary>
        /// Square RGBA buffer of preview size squared times 4 bytes, or null when that size is
        /// unusable.
        /// </summary>
        private byte[]? mPixelBuffer;

        public override string TypeName
        {
            get { return "IGTextureShare"; }
        }

        public override string DisplayName
        {
            get { return "Texture Share"; }
        }

        public PixelPoint Location
        {
            get { return mLocation; }
            // X, Y and Rect are computed from mLocation, so their change notifications are raised
            // here too.
            set
            {
                if (mLocation == value)
                    return;

                mLocation = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(X));
                this.RaisePropertyChanged(nameof(Y));
                this.RaisePropertyChanged(nameof(Rect));
            }
        }

        public PixelSize Size
        {
            get { return mSize; }
            set
            {
                if (mSize == value)
                    return;

                mSize = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(Width));
                this.RaisePropertyChanged(nameof(Height));
                this.RaisePropertyChanged(nameof(Rect));
            }
        }

        public int X
        {
            get { return mLocation.X; }
        }

        public int Y
        {
            get { return mLocation.Y; }
        }

        public int Width
        {
            get { return mSize.Width; }
        }

        public int Height
        {
            get { return mSize.Height; }
        }

        public PixelRect Rect
        {
            get { return new PixelRect(X, Y, Width, Height); }
        }

        public override bool IsReadyToRendering
        {
            get { return true; }
        }

        public override long DurationMs
        {
            get { return 1000; }
            // Assigned durations are ignored, so the duration always reads as 1000 ms.
            set { /*nothing to do*/ }
        }

        public override long PreviewTimeMs
        {
            get { return 0; }
        }

        public override PixelSize OriginalSize
        {
            get { return mSize; }
        }

        public override bool IsClearColorRequired
        {
            get { return false; }
        }

        public string ServerKey
        {
            get { return mServerKey; }
            // Releases the old key before the swap and retains the new one afterwards; both
            // helpers skip blank keys, so switching to or from an empty key touches the manager
            // only once.
            set
            {
                if (mServerKey == value)
                    return;

                TsUnregisterFromServerManager();
                mServerKey = value;
                TsRegisterToServerManager();
                this.RaisePropertyChanged();
            }
        }

		public TextureShareProcessingMode ProcessingMode
        {
            // Fixed value; RenderPreview also writes it to the global TextureShare.Mode before
            // opening a server.
            get { return TextureShareProcessingMode.PassthroughOnly; }
		}

		public PlatformKind ReadMode
		{
			get
			{
				// Windows uses Auto; every other platform uses PassthroughOnlyWithoutLock.
				return OperatingSystem.IsWindows() 
					? PlatformKind.Auto
					: PlatformKind.PassthroughOnlyWithoutLock;
			}
		}

        public double PhaseLockSourceFpsOverride
        {
            get { return mPhaseLockSourceFpsOverride; }
            set
            {
                if (mPhaseLockSourceFpsOverride.Equals(value))
                    return;
                // NaN, both infinities and negatives are rejected; zero is accepted.
                if (double.IsNaN(value) || double.IsInfinity(value) || value < 0.0)
                    throw new ArgumentOutOfRangeException(nameof(value), "Phase-lock source FPS override must be zero or a positive finite value.");

                mPhaseLockSourceFpsOverride = value;
                this.RaisePropertyChanged();
            }
        }

        public int SamplingWindowSize
        {
            get { return mSamplingWindowSize; }
            set
            {
                if (mSamplingWindowSize == value)
                    return;

                // The raw value is compared, then normalized: 0 or -3 becomes 1, 4 becomes 5, 7
                // stays 7. Setting 4 while 5 is stored still runs and raises notifications.
                mSamplingWindowSize = value;

                if (mSamplingWindowSize < 1)
                    mSamplingWindowSize = 1;
                if (mSamplingWindowSize % 2 == 0)
                    mSamplingWindowSize++;

                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(SamplingWindowComboIndex));
            }
        }

        public int SamplingWindowComboIndex
        {
            // Maps the odd sizes 1, 3, 5, 7 to indices 0, 1, 2, 3.
            get { return (mSamplingWindowSize - 1) / 2; }
        }

        public override bool PrepareToPlay()
        {
            return true;
        }

        public override void Play()
        {
        }

        public override void SetSpeed(int aSpeed)
        {
        }

        public override void Pause()
        {
        }

        public override void ForcePause(long aTimeMs)
        {
        }

        public void ResetState()
        {
        }

        public override void Stop()
        {
        }

        /// <summary>
        /// Queues nothing when the size is zero, the key is blank, or the snapshot or layer mask is
        /// missing.
        /// </summary>
        public override void PrepareForRender(ref List<ExtensionBase> a2DEffectRenderDataList,
            CanvasState aRenderArgs, byte aOpacity, bool aSizeChanged)
        {
            if (this.Size.Width == 0 || this.Size.Height == 0)
                return;

            if (string.IsNullOrWhiteSpace(mServerKey))
                return;

            // A layout rect whose right edge lies left of its left edge (or bottom above top)
            // marks a mirrored axis for the presenter.
            bool aIsReverseX = aRenderArgs.GetRenderTarget().RenderLayoutRect.Right < aRenderArgs.GetRenderTarget().RenderLayoutRect.Left;
            bool aIsReverseY = aRenderArgs.GetRenderTarget().RenderLayoutRect.Bottom < aRenderArgs.GetRenderTarget().RenderLayoutRect.Top;

            if (aRenderArgs.GetLedSnapshot() == null || aRenderArgs.GetRenderLayerMask() is null)
                return;

            // Buffers are refreshed on every call; the presenter receives this element's arrays
            // themselves, not copies, and mPixelBuffer may be null.
            TsUpdatePointBuffer(aRenderArgs.GetLedSnapshot());
            TsAllocatePixelBuffer(ApplicationController.GetInstance().Context.VideoPreviewSize);

            TextureSharePresenter r = new TextureSharePresenter(this, aRenderArgs.GetLedSnapshot(), aRenderArgs.GetRenderLayerMask(), mServerKey,
                ProcessingMode, ReadMode, PhaseLockSourceFpsOverride, mSamplingWindowSize,
                aOpacity, aRenderArgs.GetRenderModeInfo(), aIsReverseX, aIsReverseY,
                mSamplePointBuffer, mPixelColorBuffer, mPixelBuffer);

            a2DEffectRenderDataList.Add(r);
        }

        /// <summary>
        /// Any exception inside the try is swallowed, so the preview simply draws nothing for that
        /// call.
        /// </summary>
        public override void RenderPreview(SKCanvas aCanvas, PositionValue aPositionValue, ColorAdjustment aColorAdjustment, SKRect aRect, byte aOpacity)
        {
            if (string.IsNullOrWhiteSpace(mServerKey))
                return;

            try
            {
                TextureShare.Mode = ProcessingMode;

                var server = ApplicationController.GetInstance().TextureServerManager.OpenServer(mServerKey);
                if (server is null)
                {
                    TsPlaceholderRenderPreview(aCanvas, aRect, aOpacity);
                    return;
                }

                // When no frame can be copied, the server is asked for a square surface of the
                // preview size (if that size is positive), and the placeholder is shown.
                if (!server.TryCopyImage(out byte[]? _sourcePixels, out int _width, out int _height))
                {
                    var renderSize = ApplicationController.GetInstance().Context.VideoPreviewSize;
                    if (renderSize > 0)
                    {
                        server.EnsureSize(renderSize, renderSize);
                    }
                    TsPlaceholderRenderPreview(aCanvas, aRect, aOpacity);
                    return;
                }

                // Four bytes per pixel: a 640x480 frame needs 1,228,800 bytes, and a shorter or
                // null buffer falls back to the placeholder.
                int expectedLength = _width * _height * 4;
                if (!(_sourcePixels != null && _width > 0 && _height > 0 && _sourcePixels.Length >= expectedLength))
                {
                    TsPlaceholderRenderPreview(aCanvas, aRect, aOpacity);
                    return;
                }

                // The copied bytes are read as premultiplied RGBA.
                using var sourceBitmap = new SKBitmap(_width, _height, SKColorType.Rgba8888, SKAlphaType.Premul);
                var pixels = sourceBitmap.PeekPixels();
                if (pixels is null)
                    return;

                var destination = pixels.GetPixelSpan<byte>();
                if (destination.Length < expectedLength)
                    return;

                _sourcePixels.AsSpan(0, expectedLength).CopyTo(destination);

                if (sourceBitmap.Width == 0 || sourceBitmap.Height == 0)
                    return;

                using var transformedBitmap = new SKBitmap(_width, _height, isOpaque: false);
                
                // A reversed target rect is handled by mirroring the image itself.
                bool isReverseX = aRect.Right < aRect.Left;
                bool isReverseY = aRect.Bottom < aRect.Top;

                using (var canvas = new SKCanvas(transformedBitmap))
                {
                    canvas.Clear(SKColors.Transparent);
                    using var paint = new SKPaint
                    {
                        Color = SKColors.White,
                        Style = SKPaintStyle.Fill
                    };

                    // Translating by the width and then scaling by -1 maps x to width minus x:
                    // with width 100, x = 10 lands at 90.
                    canvas.Translate(isReverseX ? transformedBitmap.Width : 0, isReverseY ? transformedBitmap.Height : 0);
                    canvas.Scale(isReverseX ? -1 : 1, isReverseY ? -1 : 1);
                    canvas.DrawBitmap(sourceBitmap, new SKRect(0, 0, _width, _height), paint);
                }

                // White paint with alpha aOpacity scales the bitmap's alpha; opacity 128 draws it
                // about half transparent.
                using var tintPaint = new SKPaint
                {
                    Color = new SKColor(255, 255, 255, aOpacity),
                    Style = SKPaintStyle.Fill
                };

                // Save and Restore in a finally keep the caller's canvas transform unchanged even
                // if drawing throws.
                aCanvas.Save();
                try
                {
                    aCanvas.Translate(aRect.Left, aRect.Top);
                    aCanvas.DrawBitmap(transformedBitmap, new SKRect(0, 0, aRect.Width, aRect.Height), tintPaint);
                }
                finally
                {
                    aCanvas.Restore();
                }
            }
            catch (Exception)
            {
            }
        }


		/// <summary>
		/// Draws the logo scaled to cover aRect at the given opacity; if the logo cannot be loaded,
		/// it fills aRect with dark grey instead.
		/// </summary>
		private void TsPlaceholderRenderPreview(SKCanvas aCanvas, SKRect aRect, byte aOpacity)
		{
			if (mLogoBitmap == null)
			{
				try
				{
					var assets = Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/Ribbon/texture-sharing.png"));
					mLogoBitmap = SKBitmap.Decode(assets);
				}
				catch
				{
					// Fallback simple handling
					using var paint = new SKPaint
					{
						Color = new SKColor(50, 50, 50, aOpacity),
						Style = SKPaintStyle.Fill
					};
					aCanvas.Save();
					try
					{
						aCanvas.Translate(aRect.Left, aRect.Top);
						aCanvas.DrawRect(new SKRect(0, 0, aRect.Width, aRect.Height), paint);
					}
					finally
					{
						aCanvas.Restore();
					}
					return;
				}
			}

			// Keep aspect ratio and fill target rect
			float logoW = mLogoBitmap.Width;
			float logoH = mLogoBitmap.Height;
			float rectW = aRect.Width;
			float rectH = aRect.Height;
			// Cover scaling, for example: a 200x100 rect and a 50x50 logo give scale max(4, 2) =
			// 4, so the logo is drawn at 200x200 and centred, with 50 units overflowing above and
			// below.
			float scale = Math.Max(rectW / logoW, rectH / logoH); // Scale-to-cover (expand to shortest side)
			float targetW = logoW * scale;
			float targetH = logoH * scale;
			float left = aRect.Left + (rectW - targetW) / 2f;
			float top = aRect.Top + (rectH - targetH) / 2f;

			using var imgPaint = new SKPaint
			{
				Color = new SKColor(255, 255, 255, aOpacity),
				Style = SKPaintStyle.Fill
			};
			aCanvas.Save();
			try
			{
				aCanvas.DrawBitmap(mLogoBitmap, new SKRect(0, 0, logoW, logoH), new SKRect(left, top, left + targetW, top + targetH), imgPaint);
			}
			finally
			{
				aCanvas.Restore();
			}
		}

        /// <summary>
        /// Writes five child elements, Location, Size, ServerKey, SamplingWindowSize and
        /// PhaseLockSourceFpsOverride, which Load reads back by name.
        /// </summary>
        public override void Save(XmlSaveFile aSaveFile, XmlElement aParentElement)
        {
            XmlUtils.SavePoint(aSaveFile.XmlDoc, aParentElement, "Location", mLocation);
            XmlUtils.SaveSize(aSaveFile.XmlDoc, aParentElement, "Size", mSize);

            XmlElement aServerKeyElement = aSaveFile.XmlDoc.CreateElement("ServerKey");
            aServerKeyElement.InnerText = mServerKey;
            aParentElement.AppendChild(aServerKeyElement);

            XmlElement aSamplingWindowSizeElement = aSaveFile.XmlDoc.CreateElement("SamplingWindowSize");
            aSamplingWindowSizeElement.InnerText = mSamplingWindowSize.ToString();
            aParentElement.AppendChild(aSamplingWindowSizeElement);

			XmlElement aPhaseLockSourceFpsOverrideElement = aSaveFile.XmlDoc.CreateElement("PhaseLockSourceFpsOverride");
			aPhaseLockSourceFpsOverrideElement.InnerText = mPhaseLockSourceFpsOverride.ToString();
			aParentElement.AppendChild(aPhaseLockSourceFpsOverrideElement);
        }

        /// <summary>
        /// Fields are set directly, so no change notifications are raised. The old key is released
        /// first and the loaded key retained at the end. Success needs at least 4 of the 5 elements
        /// to parse, so one missing or unparsable element is tolerated.
        /// </summary>
        public override bool Load(XmlLoadFile aLoadFile, XmlNode aImageGeneratorNode)
        {
            TsUnregisterFromServerManager();

            int nbValidData = 0;
            XmlNode currentNode;
            foreach (XmlNode aNode in aImageGeneratorNode.ChildNodes)
            {
                currentNode = aNode;
                if (currentNode.Name == "Location")
                {
                    if (XmlUtils.TryToLoadPixelPoint(currentNode, "Location", ref mLocation))
                        nbValidData++;
                }
                if (currentNode.Name == "Size" && XmlUtils.TryToLoadPixelSize(currentNode, "Size", ref mSize))
                    nbValidData++;
                if (currentNode.Name == "ServerKey")
                {
                    mServerKey = currentNode.InnerText;
                    nbValidData++;
                }
                if (currentNode.Name == "SamplingWindowSize")
                {
                    if (int.TryParse(currentNode.InnerText, out int aTmp))
                    {
                        // Same normalization as the setter: 6 becomes 7, and 0 becomes 1.
                        mSamplingWindowSize = aTmp;

                        if (mSamplingWindowSize < 1)
                            mSamplingWindowSize = 1;
                        if (mSamplingWindowSize % 2 == 0)
                            mSamplingWindowSize++;

                        nbValidData++;
                    }
                }
			    if (currentNode.Name == "PhaseLockSourceFpsOverride")
			    {
				    if (double.TryParse(currentNode.InnerText, out double fpsOverride))
				    {
					    mPhaseLockSourceFpsOverride = fpsOverride;
					    nbValidData++;
				    }
			    }
            }

            TsRegisterToServerManager();

            return 4 <= nbValidData;
        }

        public void Dispose()
        {
            TsUnregisterFromServerManager();
        }


        /// <summary>
        /// Nothing is loaded from files, so no dependencies are reported.
        /// </summary>
        public override List<string> GetDependencyNames()
        {
            return new List<string>(); // empty (isn't use any image)
        }

        public override void Clear()
        {
            // Released before mServerKey is blanked, because the release needs the old key.
            TsUnregisterFromServerManager();

            mLocation = msDefaultLocation;
            mSize = msDefaultSize;

            mServerKey = "";
            mSamplingWindowSize = 1;
        }

        /// <summary>
        /// Built through Copy, so the clone retains its own reference to the shared key.
        /// </summary>
        public override TimedSceneElement Clone()
        {
            var aClone = new IGTextureShare();
            aClone.Copy(this);
            return aClone;
        }

        /// <summary>
        /// aImageGenerator must be an IGTextureShare. This element's key is released, and the
        /// copied key is retained as its own.
        /// </summary>
        public override void Copy(TimedSceneElement aImageGenerator)
        {
            var aIGTextureShare = aImageGenerator as IGTextureShare;

            TsUnregisterFromServerManager();

            mLocation = aIGTextureShare.mLocation;
            mSize = aIGTextureShare.mSize;

            mServerKey = aIGTextureShare.mServerKey;
            TsRegisterToServerManager();

            mSamplingWindowSize = aIGTextureShare.mSamplingWindowSize;
            mPhaseLockSourceFpsOverride = aIGTextureShare.mPhaseLockSourceFpsOverride;
        }

        public override string ToString()
        {
            var aStr = TypeName + " - " + this.Rect;
            return aStr;
        }

        /// <summary>
        /// Sums point counts over every group of every strip: strips with 30 and 20 points give
        /// arrays of 50 entries.
        /// </summary>
        private void TsUpdatePointBuffer(LedSnapshot aLedSnapshot)
        {
            int aPointCount = 0;
            foreach (KeyValuePair<int, StripLayout> aStrip in aLedSnapshot.GetStrips())
            {
                foreach (PixelGroup2 aGroup in aStrip.Value.Entries())
                {
                    aPointCount += aGroup.GetPointCount();
                }
            }
            
            if (mSamplePointBuffer == null || mSamplePointBuffer.Length != aPointCount)
            {
                mSamplePointBuffer = new SamplePoint[aPointCount];
                mPixelColorBuffer = new PixelColor[aPointCount];
            }
        }
        
        private void TsAllocatePixelBuffer(int aSize)
        {
            // Computed in long to avoid int overflow: 512 gives 1,048,576 bytes, while a size of
            // 23171 or more exceeds int.MaxValue and leaves the buffer null.
            long bytes = (long) aSize * (long) aSize * 4;
            if (aSize <= 0 || bytes <= 0 || bytes > int.MaxValue)
            {
                mPixelBuffer = null;
                return;
            }

            if (mPixelBuffer == null || mPixelBuffer.Length != bytes)
            {
                mPixelBuffer = new byte[bytes];
            }
        }

        /// <summary>
        /// Blank keys are never retained, which matches the blank-key skip in the release.
        /// </summary>
        private void TsRegisterToServerManager()
        {
            if (string.IsNullOrWhiteSpace(mServerKey))
                return;

            ApplicationController.GetInstance().TextureServerManager.Retain(mServerKey);
        }

        private void TsUnregisterFromServerManager()
        {
            if (string.IsNullOrWhiteSpace(mServerKey))
                return;

            ApplicationController.GetInstance().TextureServerManager.Release(mServerKey);
        }
    }
}
