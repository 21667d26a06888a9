/*
 * Renders one line of text as a video clip, with %KEYWORD% placeholders replaced by the current
 * date or time. The text is either fixed in the centre of a square texture or scrolled across it
 * from right to left. RenderTextIfRequired draws the text once, in white, into renderedTextBitmap
 * and reuses that bitmap until the expanded text changes or a setter clears usedTextToRender.
 * DrawStaticText and DrawScrollingText scale that bitmap into the texture and tint it, and
 * RenderPreview stretches the texture onto the caller's canvas. PrepareForRender instead queues a
 * TextAnimationRenderer task, and settings round-trip through Save and Load as XML child elements.
 */
using Avalonia;
using Avalonia.Media;
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;
using FenbeRa.Bitmaps.PixelInterpolation;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators
{
    [ByteMarker(1)]
    [ByteTag(0)]
    public class IGText : VideoClip
    {
        /// <summary>
        /// Save writes these values as integers and Load casts them back, so the numbers must stay
        /// stable; Unknown implicitly takes the next value, 2.
        /// </summary>
        public enum TextAnimationType
        {
            Static = 0,
            Scrolling = 1,

            Unknown
        }

        /// <summary>
        /// Side length of the square texture when RenderPreviewTexture is the first method to
        /// create it.
        /// </summary>
        private const int RenderSize = 600;
        /// <summary>
        /// Side length of the square texture when PrepareForRender or RenderPreview creates it
        /// first; every method creates the texture only while it is null, so whichever runs first
        /// fixes its size for the life of the object.
        /// </summary>
        private const int PreviewSize = 400;

        private string textToRender = "Text";
        private long durationMs = 10000;

        private TextFontStyle font = new TextFontStyle { Family = new IGTextFontFamily("Consolas") };
        private FenbeRa.Performance.ColorRGBW textColor = new FenbeRa.Performance.ColorRGBW(255, 255, 255, 0);

        private TextAnimationType textType = TextAnimationType.Scrolling;

        private float drawSize = 1.0f;

        private bool antialiasing = true;

        /// <summary>
        /// Expanded text that renderedTextBitmap was last drawn from, used as the cache key;
        /// setters write "" into it to force a rebuild on the next render.
        /// </summary>
        private string usedTextToRender;
        /// <summary>
        /// White text on a transparent background, sized to the measured text; null when there was
        /// nothing measurable to draw.
        /// </summary>
        private SKBitmap renderedTextBitmap;
        /// <summary>
        /// Square target for the current static or scrolling frame, reused between calls and
        /// cleared before each draw.
        /// </summary>
        private SKBitmap texture;
        /// <summary>
        /// Canvas over texture, always created together with it.
        /// </summary>
        private SKCanvas textureGr;

        public string TextToRender
        {
            get => textToRender;
            set
            {
                // Null is ignored rather than stored, so ReformatText never reads the length of a
                // null string. This setter does not clear the cache key; a changed text still
                // triggers a rebuild because RenderTextIfRequired compares against the expanded
                // text.
                if (value == null)
                    return;

                textToRender = value;
                this.RaisePropertyChanged(nameof(TextToRender));
                this.RaisePropertyChanged(nameof(TextToRenderReadOnly));
            }
        }

        public string TextToRenderReadOnly => textToRender;

        public TextFontStyle Font
        {
            get => font;
            set
            {
                if (font == value)
                    return;

                font = value;
                // The glyph shapes depend on the font, so the cached bitmap is invalidated.
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(Font));
            }
        }

        public TextAnimationType TextType
        {
            get => textType;
            set
            {
                if (textType == value)
                    return;

                textType = value;
                this.RaisePropertyChanged(nameof(TextType));
                this.RaisePropertyChanged(nameof(UsedDuration));
                this.RaisePropertyChanged(nameof(Font));
            }
        }

        /// <summary>
        /// Only scrolling text moves over time; static text looks the same at every moment, so its
        /// duration has no visible effect.
        /// </summary>
        public bool UsedDuration => textType == TextAnimationType.Scrolling;

        public float DrawSize
        {
            get => drawSize;
            set
            {
                if (drawSize == value)
                    return;

                drawSize = value;
                // The clamp runs after the equality check, so values outside 0 to 1 are stored as
                // 0 or 1; for example 1.5 ends up as 1.
                MathUtils.PutToRange(ref drawSize, 0, 1);
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(DrawSize));
                this.RaisePropertyChanged(nameof(DrawSizePercent));
            }
        }

        public int DrawSizePercent
        {
            // Rounds to the nearest whole percent; for example 0.754 reads as 75.
            get => (int)Math.Round(drawSize * 100.0f);
            set
            {
                // Example: 75 gives 0.75, while 150 gives 1.5, which the clamp below turns into 1,
                // so DrawSizePercent then reads 100.
                float newDrawSize = (float)value / 100.0f;

                if (drawSize == newDrawSize)
                    return;

                drawSize = newDrawSize;
                MathUtils.PutToRange(ref drawSize, 0, 1);
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(DrawSize));
                this.RaisePropertyChanged(nameof(DrawSizePercent));
            }
        }

        public SKColor TextColor
        {
            get
            {
                // The conversion runs on a separate, newly built color, so the stored textColor
                // keeps the value it was set to. The result, including its alpha, is the color the
                // SrcIn filters paint the white text with.
                ColorRGBW colorRgbw = new ColorRGBW(textColor.R, textColor.G, textColor.B, textColor.W, textColor.A);
                colorRgbw.ConvertToRGBPreview();

                return new SKColor(colorRgbw.R, colorRgbw.G, colorRgbw.B, colorRgbw.A);
            }
        }

        /// <summary>
        /// Always opaque and built from R, G and B only; the W and A parts of the stored color have
        /// no effect here.
        /// </summary>
        public Color TextAvaloniaColor => new Color(255, textColor.R, textColor.G, textColor.B);

        public FenbeRa.Performance.ColorRGBW TextColorRGBW
        {
            get => textColor;
            set
            {
                if (textColor == value)
                    return;

                textColor = value;
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(TextColor));
                this.RaisePropertyChanged(nameof(TextAvaloniaColor));
                this.RaisePropertyChanged(nameof(TextColorRGBW));
            }
        }

        public override bool IsReadyToRendering => true;

        public override long DurationMs
        {
            get => durationMs;
            set
            {
                if (durationMs == value)
                    return;

                durationMs = value;
                this.RaisePropertyChanged(nameof(DurationMs));
                this.RaisePropertyChanged(nameof(DurationStr));
                this.RaisePropertyChanged(nameof(Duration));
            }
        }

        /// <summary>
        /// Half the duration, for example 5000 ms for the default 10000. At relative time 0.5 the
        /// scrolling formula places the middle of the text on the middle of the texture: -w + (w +
        /// T) / 2 + w / 2 = T / 2.
        /// </summary>
        public override long PreviewTimeMs => durationMs / 2;

        public override string TypeName => "IGText";
        public override string DisplayName => "Text";

        public override PixelSize OriginalSize => new PixelSize(1, 1);

        public bool Antialiasing
        {
            get => antialiasing;

            set
            {
                if (antialiasing == value)
                    return;

                antialiasing = value;
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(Antialiasing));
            }
        }

        public override bool IsClearColorRequired => textType == TextAnimationType.Scrolling;

        /// <summary>
        /// The clip keeps no playback state: preparation always succeeds and the control methods
        /// below do nothing, because each frame depends only on the time passed to the render
        /// methods.
        /// </summary>
        public override bool PrepareToPlay()
        {
            return true;
        }

        public override void Play()
        { }

        public override void SetSpeed(int speedPerc)
        { }

        public override void Pause()
        { }

        public override void ForcePause(long time)
        { }

        public override void Stop()
        { }

        public override void Clear()
        { }

        public override VideoClip Clone()
        {
            // Copy transfers the settings. The clone gets no texture or bitmaps of its own until
            // its first render creates them.
            IGText igText = new IGText();

            igText.Copy(this);

            return igText;
        }

        public override void Copy(VideoClip imageGenerator)
        {
            // The argument must be an IGText; any other clip makes this cast yield null, and the
            // first field read then throws.
            IGText igText = imageGenerator as IGText;

            textToRender = igText.textToRender;
            durationMs = igText.durationMs;

            // The font is cloned because Load changes the font object in place; a shared object
            // would let one clip's load change the other clip.
            font = igText.font.Clone();
            textColor = igText.textColor;

            textType = igText.textType;
            drawSize = igText.drawSize;

            antialiasing = igText.antialiasing;
            // Copying the cache key does not skip rendering: the clone's renderedTextBitmap is
            // still null, and that alone makes RenderTextIfRequired draw it. No change
            // notifications are raised by this method.
            usedTextToRender = igText.usedTextToRender;
        }

        public override void PrepareForRender(ref List<RuleBase> refRenderTasks, CanvasState rvc, byte alpha, bool renderPreview)
        {
            // The texture is created at PreviewSize here if no other method has created it yet.
            if (texture == null)
            {
                texture = new SKBitmap(PreviewSize, PreviewSize);
                textureGr = new SKCanvas(texture);
            }

            // The text bitmap is refreshed before the early return below, so the cache is current
            // even when no task is queued.
            RenderTextIfRequired();

            // Defaults to the middle of the animation; a canvas state replaces it with its zoom
            // level, unless the duration is zero.
            float relTime = 0.5f;
            int textureWidth = PreviewSize;
            int textureHeight = PreviewSize;

            if (rvc != null)
            {
                if (durationMs != 0)
                    relTime = (float)rvc.GetZoomLevel();
            }

            // Without a canvas state, a selection or a palette there is nothing to build a task
            // for, so nothing is queued.
            if (rvc == null || rvc.GetSelection() == null || rvc.GetPalette() == null)
                return;

            // The palette is cloned so the task owns its own copy. The bitmap goes in uncoloured,
            // and the colour is passed separately with its alpha scaled by the clip alpha. For
            // example, alpha 128 with colour alpha 255 gives 128 * 255 / 255 = 128, and 255 with
            // 255 keeps 255; the product fits in an int and the division brings it back into byte
            // range.
            TextAnimationRenderer renderTask = new TextAnimationRenderer(this, rvc.GetSelection(), rvc.GetPalette().Clone(),
                                                           renderedTextBitmap, relTime, textType, textureWidth, textureHeight,
                                                           drawSize, new ColorRGBW(textColor.R, textColor.G, textColor.B, textColor.W, (byte)((alpha * textColor.A) / 255)),
                                                           rvc.GetBounds(),
                                                           rvc.GetIsDirty(),
                                                           rvc.GetIsLocked(),
                                                           rvc.GetViewport().SpeedPercent);
            // The task is only queued here; no pixels are drawn by this method.
            refRenderTasks.Add(renderTask);
        }

        public override void RenderPreview(SKCanvas canvas, PreviewContext previewTime, ColorAdjustments vcs, SKRect boundsOfPreview, byte alpha)
        {
            if (texture == null)
            {
                texture = new SKBitmap(PreviewSize, PreviewSize);
                textureGr = new SKCanvas(texture);
            }

            // Elapsed time as a fraction of the duration, for example 2500 ms of 10000 gives 0.25.
            float relTime = (float)previewTime.GetTimeMs() / DurationMs;

            RenderTextIfRequired();

            // Unknown matches neither branch, so the texture keeps whatever was last drawn into
            // it.
            if (textType == TextAnimationType.Static)
            {
                DrawStaticText();
            }
            else
            {
                if (textType == TextAnimationType.Scrolling)
                    DrawScrollingText(relTime);
            }

            bool flipH;
            bool flipV;
            // NormalizeRect reports through flipH and flipV whether the rectangle is mirrored on
            // each axis, and the transforms below mirror the drawn texture the same way.
            NormalizeRect(out flipH, out flipV, ref boundsOfPreview);

            SKPaint imagePaint = new SKPaint();
            try
            {
                // When drawing a colour bitmap only this paint's alpha matters: it scales the
                // opacity of the whole texture.
                imagePaint.Color = new SKColor(255, 255, 255, alpha);

                // The origin moves to the rectangle's corner, the flagged axes are mirrored, and
                // the image is shifted back by the width or height so it still covers the same
                // rectangle. For example, with flipH and width 300, texture x 0..300 lands on
                // rectangle x 300..0.
                canvas.Translate(boundsOfPreview.Left, boundsOfPreview.Top);
                canvas.Scale(flipH ? -1 : 1, flipV ? -1 : 1);
                canvas.Translate(flipH ? -boundsOfPreview.Width : 0, flipV ? -boundsOfPreview.Height : 0);
                canvas.DrawBitmap(texture, new SKRect(0, 0, boundsOfPreview.Width, boundsOfPreview.Height), imagePaint);
                // This resets the canvas to the identity matrix, not to whatever matrix it had on
                // entry.
                canvas.ResetMatrix();
            }
            finally
            {
                imagePaint.Dispose();
            }

            // Clearing the cache key makes the next render of any kind redraw the text bitmap from
            // scratch.
            usedTextToRender = "";
        }

        public override void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            // Each setting becomes a child element of parent, and Load matches on these same
            // element names, so the two methods must change together.
            FenbeRa.Xml.XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Text", textToRender);

            FenbeRa.Xml.XmlUtils.SaveFont(saveFile.XmlDoc, parent, font.Family.Name, font.IsBold,
                                             font.IsItalic, font.IsStrikeout, font.IsUnderline, "Font");

            XmlUtils.SaveColor(saveFile.XmlDoc, parent, "Color", textColor);
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Duration", durationMs.ToString());
            // Stored as the enum's integer value; see TextAnimationType.
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Type", ((int)textType).ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "DrawSize", drawSize.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Antialiasing", antialiasing.ToString());
        }

        public override bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            // Only Text elements are counted, so the load reports success when at least one Text
            // element exists, even if every other setting is missing and keeps its current value.
            int count = 0;

            // Each child node is tried against the expected names in order, and continue moves on
            // after the first match; nodes matching no name are passed over.
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (FenbeRa.Xml.XmlUtils.TryToLoadString(node, "Text", ref textToRender))
                {
                    count++;
                    continue;
                }

                string fontFamilyName;
                bool isBold, isItalic, isStrikeout, isUnderline;
                if (FenbeRa.Xml.XmlUtils.TryToLoadFont(out fontFamilyName, out isBold, out isItalic, out isStrikeout, out isUnderline, node, "Font"))
                {
                    // ContextLoadedFonts receives the family name before the font is rebuilt from
                    // it.
                    ApplicationHost.GetInstance().Context.ContextLoadedFonts(fontFamilyName);

                    // The existing font object is changed in place without going through the Font
                    // setter, so no notification is raised; the cache is reset once after the
                    // loop.
                    font.Family = new IGTextFontFamily(fontFamilyName);
                    font.IsBold = isBold;
                    font.IsItalic = isItalic;
                    font.IsStrikeout = isStrikeout;
                    font.IsUnderline = isUnderline;
                    continue;
                }

                if (FenbeRa.Xml.XmlUtils.TryToLoadRGBWColor(node, "Color", ref textColor))
                    continue;
                // The loader is given bounds of 0 and 36000000 ms, which is ten hours.
                if (FenbeRa.Xml.XmlUtils.TryToLoadInt64(node, "Duration", 0, 36000000, ref durationMs))
                    continue;
                
                int animType = 0;
                // The loader is given the enum type, and the integer it returns is cast straight
                // back to TextAnimationType.
                if (FenbeRa.Xml.XmlUtils.TryToLoadEnumAsInt(node, "Type", typeof(TextAnimationType), out animType))
                {
                    textType = (TextAnimationType)animType;
                    continue;
                }

                // The bounds passed here, 0 and 1, match the range the DrawSize setter clamps to.
                if (FenbeRa.Xml.XmlUtils.TryToLoadFloat(node, "DrawSize", 0.0f, 1.0f, 1.0f, ref drawSize))
                    continue;
                
                if (FenbeRa.Xml.XmlUtils.TryToLoadBool(node, "Antialiasing", ref antialiasing))
                    continue;
            }

            // Whatever was loaded, the bitmap is rebuilt on the next render.
            usedTextToRender = "";
            return count >= 1;
        }

        /// <summary>
        /// Follows the same steps as RenderPreview without the canvas output. It creates the
        /// texture at RenderSize only when none exists; an existing texture of another size is used
        /// as it is.
        /// </summary>
        private void RenderPreviewTexture(float relTime)
        {
            if (texture == null)
            {
                texture = new SKBitmap(RenderSize, RenderSize);
                textureGr = new SKCanvas(texture);
            }

            RenderTextIfRequired();

            if (textType == TextAnimationType.Static)
                this.DrawStaticText();
            else
            {
                if (textType == TextAnimationType.Scrolling)
                    this.DrawScrollingText(relTime);
            }
        }

        private void RenderTextIfRequired()
        {
            // Placeholders are expanded before the comparison, so the cache key is the text as it
            // will be shown. A clock placeholder therefore rebuilds the bitmap whenever the
            // expanded time or date changes.
            string newRenderedText = ReformatText(textToRender);

            // Returns early only when the text matches and a bitmap exists; an earlier empty
            // result, which left the bitmap null, is recomputed on every call.
            if (usedTextToRender == newRenderedText)
            {
                if (renderedTextBitmap != null)
                    return;
            }

            usedTextToRender = newRenderedText;

            // The text comes back as a list of runs, each with its own text and font family. They
            // are laid out left to right in list order.
            List<TextStyle> fontSelectors = FontMatcher.GenerateFonts(usedTextToRender, font.Family.Name,
                                                                      ApplicationHost.GetInstance().Context.FontFamilies);

            SKColor color = SKColors.White;

            SKFontMetrics metrics = default;

            float maxY = 0;
            float lastX = 0;
            // All text is drawn at this fixed size; its size on screen comes from scaling the
            // bitmap, not from this number.
            float textSize = 200;

            // Thickness of the strikeout and underline lines: 200 / 8 = 25 for bold and 200 / 12,
            // about 16.7, otherwise.
            float lineWidth = font.IsBold ? textSize / 8 : textSize / 12;

            // This first pass only measures. The width is the sum of all run widths and the height
            // is the largest Bottom minus Top of any run's font. metrics keeps the last run's
            // values, and the drawing pass uses them as the baseline for every run.
            foreach (TextStyle textStyle in fontSelectors)
            {
                IGTextFontFamily fontFamily = textStyle.FontFamily.Value;

                SKTypeface skTypeface = SKTypeface.FromFamilyName(fontFamily.Name, font.IsBold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
                                                 SKFontStyleWidth.Normal, font.IsItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

                SKPaint paint = null;
                try
                {
                    paint = new SKPaint();
                    paint.Color = color;
                    paint.TextSize = textSize;
                    paint.TextAlign = SKTextAlign.Left;
                    paint.IsAntialias = this.antialiasing;
                    
                    paint.Typeface = skTypeface;
                    paint.StrokeWidth = lineWidth;

                    metrics = paint.FontMetrics;

                    lastX += Math.Abs(paint.MeasureText(textStyle.Text));
                    
                    float height = Math.Abs(metrics.Bottom - metrics.Top);
                    
                    if (maxY < height)
                        maxY = height;
                }
                finally
                {
                    paint?.Dispose();
                }
            }

            // If there is nothing measurable, for example no runs, no bitmap is kept;
            // DrawScrollingText then clears the texture and DrawStaticText leaves it as it is.
            if (lastX == 0 || maxY == 0)
            {
                renderedTextBitmap = null;
                return;
            }

            // Sizes are rounded up so no glyph edge is cut off; for example 812.3 by 234.6 becomes
            // 813 by 235.
            renderedTextBitmap = new SKBitmap((int)Math.Ceiling(lastX), (int)Math.Ceiling(maxY));
            SKCanvas g = new SKCanvas(renderedTextBitmap);

            try
            {
                IGTextFontFamily fontFamily;

                // A transparent background lets the SrcIn colour filter colour only the glyph
                // pixels later.
                g.Clear(SKColors.Transparent);

                float textX = 0;

                foreach (TextStyle textStyle in fontSelectors)
                {
                    fontFamily = textStyle.FontFamily.Value;

                    SKTypeface skTypeface = SKTypeface.FromFamilyName(fontFamily.Name, font.IsBold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
                                                     SKFontStyleWidth.Normal, font.IsItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
                    SKPaint paint = null;
                    try
                    {
                        paint = new SKPaint();
                        paint.Color = color;
                        paint.TextSize = textSize;
                        paint.TextAlign = SKTextAlign.Left;
                        paint.IsAntialias = this.antialiasing;

                        paint.Typeface = skTypeface;
                        paint.StrokeWidth = lineWidth;

                        float textWidth = Math.Abs(paint.MeasureText(textStyle.Text));

                        // Skia gives Top as a negative offset above the baseline, so placing the
                        // baseline at -Top puts the tallest ascent at the top edge of the bitmap.
                        g.DrawText(textStyle.Text, new SKPoint(textX, -metrics.Top), paint);

                        // Strikeout sits half an x-height above the baseline and underline sits
                        // lineWidth below it. Both span the run's measured width and use the
                        // paint's stroke width.
                        if (font.IsStrikeout)
                            g.DrawLine(new SKPoint(textX, -metrics.Top - (metrics.XHeight / 2)), new SKPoint(textX + textWidth, -metrics.Top - (metrics.XHeight / 2)), paint);
                        if (font.IsUnderline)
                            g.DrawLine(new SKPoint(textX, -metrics.Top + lineWidth), new SKPoint(textX + textWidth, -metrics.Top + lineWidth), paint);

                        // Each run starts where the previous one ended, with no extra spacing.
                        textX += textWidth;
                    }
                    finally
                    {
                        paint?.Dispose();
                    }
                }
            }
            finally
            {
                g.Dispose();
            }
        }

        /// <summary>
        /// Fits the text bitmap to the texture along its longer side, keeps the aspect ratio and
        /// centres it on the other axis. It then shrinks the rectangle toward the texture centre by
        /// drawSize.
        /// </summary>
        private void DrawStaticText()
        {
            if (renderedTextBitmap == null)
                return;

            // A wider-than-tall bitmap takes the full texture width. For example, 800 by 200 in a
            // 400 texture gets height 200 * 400 / 800 = 100 and rectangle (0,150)-(400,250); with
            // drawSize 0.5 around centre (200,200) that becomes (100,175)-(300,225).
            if (renderedTextBitmap.Height < renderedTextBitmap.Width)
            {
                int height = renderedTextBitmap.Height * texture.Width / renderedTextBitmap.Width;

                int bmpx = 0;
                int bmpy = (texture.Height - height) / 2;
                int bmpx2 = bmpx + texture.Width;
                int bmpy2 = bmpy + height;

                int centerX = texture.Width / 2;
                int centerY = texture.Height / 2;

                bmpx = (int)((bmpx - centerX) * drawSize) + centerX;
                bmpy = (int)((bmpy - centerY) * drawSize) + centerY;
                bmpx2 = (int)((bmpx2 - centerX) * drawSize) + centerX;
                bmpy2 = (int)((bmpy2 - centerY) * drawSize) + centerY;

                // Cleared on every call so no earlier frame shows around the text.
                textureGr.Clear(SKColors.Transparent);

                SKPaint skPaint = new SKPaint();
                try
                {
                    skPaint.IsAntialias = true;
                    // SrcIn with TextColor as source keeps the bitmap's alpha and replaces its
                    // white with the text colour, so antialiased edges stay soft in the new
                    // colour.
                    skPaint.ColorFilter = SKColorFilter.CreateBlendMode(this.TextColor, SKBlendMode.SrcIn);

                    textureGr.DrawBitmap(this.renderedTextBitmap, new SKRect(bmpx, bmpy, bmpx2, bmpy2), skPaint);
                }
                finally
                {
                    skPaint.Dispose();
                }
            }
            else
            {
                // Tall and square bitmaps both land here: they take the full texture height and a
                // scaled width, centred horizontally.
                int width = renderedTextBitmap.Width * texture.Height / renderedTextBitmap.Height;

                int bmpx = (texture.Width - width) / 2;
                int bmpy = 0;
                int bmpx2 = bmpx + width;
                int bmpy2 = bmpy + texture.Height;

                int centerX = texture.Width / 2;
                int centerY = texture.Height / 2;

                bmpx = (int)((bmpx - centerX) * drawSize) + centerX;
                bmpy = (int)((bmpy - centerY) * drawSize) + centerY;
                bmpx2 = (int)((bmpx2 - centerX) * drawSize) + centerX;
                bmpy2 = (int)((bmpy2 - centerY) * drawSize) + centerY;

                textureGr.Clear(SKColors.Transparent);

                SKPaint skPaint = new SKPaint();
                try
                {
                    skPaint.IsAntialias = true;
                    skPaint.ColorFilter = SKColorFilter.CreateBlendMode(this.TextColor, SKBlendMode.SrcIn);

                    textureGr.DrawBitmap(renderedTextBitmap, new SKRect(bmpx, bmpy, bmpx2, bmpy2), skPaint);
                }
                finally
                {
                    skPaint.Dispose();
                }
            }
        }

        /// <summary>
        /// time runs from 0 to 1 over the duration. The text height is drawSize times the texture
        /// height, and the width follows the bitmap's aspect ratio.
        /// </summary>
        private void DrawScrollingText(float time)
        {
            // With no bitmap the texture is still cleared, so an old frame does not stay visible.
            if (renderedTextBitmap == null)
            {
                textureGr.Clear(SKColors.Transparent);
                return;
            }

            int bmpWidth = (int)(drawSize * texture.Width * renderedTextBitmap.Width / renderedTextBitmap.Height);
            int bmpHeight = (int)(drawSize * texture.Height);

            // At time 0 the text's left edge is on the texture's right edge, and at time 1 its
            // right edge is on the left edge, so the text moves right to left. For example,
            // texture 400, drawSize 1 and a 1000 by 250 bitmap give width 1600; at time 0.25, x =
            // -1600 + 2000 * 0.75 = -100.
            int bmpx = (int)(-bmpWidth + (bmpWidth + texture.Width) * (1 - time));
            int bmpy = (texture.Height - bmpHeight) / 2;

            textureGr.Clear(SKColors.Transparent);

            SKPaint skPaint = new SKPaint();
            try
            {
                skPaint.IsAntialias = true;
                skPaint.ColorFilter = SKColorFilter.CreateBlendMode(this.TextColor, SKBlendMode.SrcIn);

                textureGr.DrawBitmap(renderedTextBitmap, new SKRect(bmpx, bmpy, bmpx + bmpWidth, bmpy + bmpHeight), skPaint);
            }
            finally
            {
                skPaint.Dispose();
            }
        }

        /// <summary>
        /// Samples the text straight onto the points of the selection instead of a texture. Each
        /// point's X and Y, taken as 0 to 1, is mapped into bitmap pixels through a normalized
        /// rectangle laid out like the texture methods lay out theirs.
        /// </summary>
        private void RenderTextFrame2019(CanvasState rvc)
        {
            if (renderedTextBitmap == null)
                return;

            int bmpWidth = renderedTextBitmap.Width;
            int bmpHeight = renderedTextBitmap.Height;

            SKColor[] textColors = renderedTextBitmap.Pixels;

            double texX = 0;
            double texY = 0;

            double texWidth = 0;
            double texHeight = 0;

            // Uses the same fit as DrawStaticText in units of the whole area; for example, an 800
            // by 200 bitmap with drawSize 1 gives width 1, height 0.25 and offsets 0 and 0.375.
            if (textType == TextAnimationType.Static)
            {
                if (bmpWidth > bmpHeight)
                {
                    texWidth = drawSize;
                    texHeight = (double)bmpHeight / bmpWidth * drawSize;

                    texX = (double)(1.0f - texWidth) / 2;
                    texY = (double)(1.0f - texHeight) / 2;
                }
                else
                {
                    texWidth = (double)bmpWidth / bmpHeight * drawSize;
                    texHeight = drawSize;

                    texX = (double)(1.0f - texWidth) / 2;
                    texY = (double)(1.0f - texHeight) / 2;
                }
            }

            if (textType == TextAnimationType.Scrolling)
            {
                texWidth = (double)renderedTextBitmap.Width / renderedTextBitmap.Height * drawSize;
                texHeight = drawSize;

                // Uses the same motion as DrawScrollingText with the area width taken as 1 and the
                // zoom level as time; for example, width 4 starts at x 1 at time 0 and ends at x
                // -4 at time 1.
                texX = -texWidth + ((double)1 + texWidth) * (1 - rvc.GetZoomLevel());
                texY = ((double)1 - texHeight) / 2;
            }

            foreach (KeyValuePair<int, StripPath> pair in rvc.GetSelection().GetUniverses())
            {
                foreach (PointSeries series in pair.Value.GetRuns())
                {
                    List<PositionedColor> rgbPixels = series.GetPoints();
                    
                    for (int i = 0; i < series.GetPointCount(); i++)
                    {
                        PositionedColor item = rgbPixels[i];

                        float figX = item.X;
                        float figY = item.Y;

                        // Example: a point at X 0.5 with texX 0 and texWidth 1 on an 800-wide
                        // bitmap gives px 400.
                        double px = (figX - texX) / texWidth * bmpWidth;
                        double py = (figY - texY) / texHeight * bmpHeight;

                        int x = (int)px;
                        int y = (int)py;

                        // Edge rows and columns are excluded so x - 1 and x + 1 stay inside the
                        // row. Points outside 0 to 1 or off the text keep their existing colour.
                        if (x >= 1 && x < bmpWidth - 1 && y >= 1 && y < bmpHeight - 1 &&
                            figX >= 0 && figX <= 1 && figY >= 0 && figY <= 1)
                        {
                            // Pixels is row-major, so row y starts at index y * bmpWidth.
                            SKColor mainColor = textColors[y * bmpWidth + x];
                            SKColor previousColor = textColors[y * bmpWidth + x - 1];
                            SKColor nextColor = textColors[y * bmpWidth + x + 1];

                            // The fractional part of px tells Get1DValue where between the left,
                            // centre and right pixels to interpolate along x.
                            float invTextureX = (float)(px - x);

                            item.Red = PixelInterpolator.Get1DValue(invTextureX, previousColor.Red, mainColor.Red, nextColor.Red);
                            item.Green = PixelInterpolator.Get1DValue(invTextureX, previousColor.Green, mainColor.Green, nextColor.Green);
                            item.Blue = PixelInterpolator.Get1DValue(invTextureX, previousColor.Blue, mainColor.Blue, nextColor.Blue);
                            // The text is white and its coverage lives in alpha, so brightness is
                            // taken from the interpolated alpha.
                            item.Brightness = PixelInterpolator.Get1DValue(invTextureX, previousColor.Alpha, mainColor.Alpha, nextColor.Alpha);

                            // The updated item is written back into the series' point list.
                            rgbPixels[i] = item;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands %-delimited keywords into the current local date or time. TIME, LONGTIME, DATE
        /// and LONGDATE use the culture's "t", "T", "d" and "D" formats; YEAR, DAY, MONTH, HOUR,
        /// MINUTE and SECOND are appended as plain numbers without padding. The text must not be
        /// null.
        /// </summary>
        private static string ReformatText(string text)
        {
            int i = 0;

            StringBuilder sbResult = new StringBuilder();

            while (i < text.Length)
            {
                if (text[i] == '%')
                {
                    // The keyword is built one character at a time and checked after each
                    // character, so the first keyword it equals wins; %DAYS% yields the day number
                    // followed by S, and a missing closing % does not stop a match.
                    bool founded = false;
                    int ti = i + 1;

                    StringBuilder sbStr = new StringBuilder();

                    while (ti < text.Length)
                    {
                        if (text[ti] == '%')
                            break;

                        sbStr.Append(text[ti]);
                        ti++;

                        string str = sbStr.ToString();

                        if (str == "TIME")
                        {
                            DateTime now = DateTime.Now;
                            sbResult.Append(now.ToString("t"));

                            // i is left at the next unread character, usually the closing %. The
                            // outer loop then reads that % as the start of another placeholder, so
                            // it is consumed rather than copied.
                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "LONGTIME")
                        {
                            DateTime now = DateTime.Now;
                            sbResult.Append(now.ToString("T"));

                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "DATE")
                        {
                            DateTime now = DateTime.Now;
                            string text1 = now.ToString("d");
                            sbResult.Append(text1);
                            Console.WriteLine(text1);

                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "LONGDATE")
                        {
                            DateTime now = DateTime.Now;
                            sbResult.Append(now.ToString("D"));

                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "YEAR")
                        {
                            DateTime now = DateTime.Now;
                            sbResult.Append(now.Year);

                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "DAY")
                        {
                            DateTime now = DateTime.Now;
                            sbResult.Append(now.Day);

                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "MONTH")
                        {
                            DateTime now = DateTime.Now;

                            sbResult.Append(now.Month);

                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "HOUR")
                        {
                            DateTime now = DateTime.Now;

                            sbResult.Append(now.Hour);

                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "MINUTE")
                        {
                            DateTime now = DateTime.Now;

                            sbResult.Append(now.Minute);

                            i = ti;
                            founded = true;
                            break;
                        }
                        else if (str == "SECOND")
                        {
                            DateTime now = DateTime.Now;

                            sbResult.Append(now.Second);

                            i = ti;
                            founded = true;
                            break;
                        }
                    }

                    // A % followed by no keyword is dropped and scanning resumes at the next
                    // character, so "%abc%" becomes "abc".
                    if (!founded)
                        i++;
                }
                else
                {
                    // Characters outside placeholders are copied unchanged.
                    sbResult.Append(text[i]); i++;
                }
            }

            return sbResult.ToString();
        }
    }
}
