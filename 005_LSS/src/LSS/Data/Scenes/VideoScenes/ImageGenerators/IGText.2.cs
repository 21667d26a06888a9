/*
 * Shows a text string as a scene element, either fitted and centred or scrolling from right to
 * left across a square texture, tinted with an RGBW colour. Placeholders such as %TIME% are
 * expanded on every render pass. The expanded string is drawn once, in white at a fixed 200-point
 * size, into renderedTextBitmap, which is rebuilt only when the expanded text changes or a setter
 * clears usedTextToRender. PrepareForRender passes that bitmap, the relative time and the colour
 * with scaled alpha to a TextRenderTask, while RenderPreview draws into the texture itself and
 * copies it into the preview bounds. Playback calls do nothing, so the output depends only on the
 * time passed in, and Save and Load keep the settings as XML child elements.
 */
using Avalonia;
using Avalonia.Media;
using Color = Avalonia.Media.Color;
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
    /// <summary>
    /// usedTextToRender and renderedTextBitmap act as a cache keyed on the expanded text. texture
    /// and textureGr are a drawing surface created lazily by whichever render method runs first,
    /// and that first creation fixes its size.
    /// </summary>
    public class IGText : TimedSceneElement
    {
        #region Constants

        /// <summary>
        /// Edge length in pixels of the texture when RenderPreviewTexture is the first to create
        /// it.
        /// </summary>
        private const int RenderSize = 600;
        /// <summary>
        /// Edge length of the texture when PrepareForRender or RenderPreview creates it first, and
        /// the render width and height passed to each TextRenderTask.
        /// </summary>
        private const int PreviewSize = 400;

        #endregion


        /// <summary>
        /// Static fits the whole text inside the texture, and Scrolling moves it across over the
        /// duration. Unknown matches neither drawing branch, so RenderPreview then shows whatever
        /// the texture already holds.
        /// </summary>
        public enum TextAnimationType
        {
            Static,
            Scrolling,

            Unknown
        }

        #region Public properties

        #region TextToRender, TextToRenderReadOnly

        private string textToRender = "Text";

        public string TextToRender
        {
            get => textToRender;
            set
            {
                // A null assignment is ignored, so textToRender never becomes null through this
                // setter, which matters because ReformatText reads its Length.
                if (value == null)
                {
                    return;
                }
                // No cache reset is needed here, because RenderTextIfRequired compares the newly
                // expanded text against usedTextToRender and redraws when they differ.
                textToRender = value;
                this.RaisePropertyChanged(nameof(TextToRender));

                this.RaisePropertyChanged(nameof(TextToRenderReadOnly));
            }
        }
        public string TextToRenderReadOnly => textToRender;

        #endregion


        #region Font

        /// <summary>
        /// Rendering and saving use only the family name and the bold, italic, strikeout and
        /// underline flags of this object.
        /// </summary>
        private FontSettings font = new FontSettings { Family = new IGTextFontFamily("Consolas") };
        public FontSettings Font
        {
            get => font;
            set
            {
                if (font == value)
                {
                    return;
                }
                font = value;
                // The font is not part of the cache key, so clearing usedTextToRender is what
                // makes the next RenderTextIfRequired rebuild the bitmap.
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(Font));
            }
        }

        #endregion

        #region TextType, UsedDuration

        private TextAnimationType textType = TextAnimationType.Scrolling;
        public TextAnimationType TextType
        {
            get => textType;
            set
            {
                if (textType == value)
                {
                    return;
                }
                textType = value;
                this.RaisePropertyChanged(nameof(TextType));

                this.RaisePropertyChanged(nameof(UsedDuration));
                this.RaisePropertyChanged(nameof(Font));
            }
        }
        /// <summary>
        /// True only for Scrolling, because static text looks the same at every time, while
        /// scrolling text covers its full path over DurationMs.
        /// </summary>
        public bool UsedDuration => textType == TextAnimationType.Scrolling;

        #endregion

        #region DrawSize, DrawSizePercent

        /// <summary>
        /// Fraction of the fitted size the text occupies; both setters bring it back into 0..1 with
        /// PutToRange.
        /// </summary>
        private float drawSize = 1.0f;
        public float DrawSize
        {
            get => drawSize;
            set
            {
                if (drawSize == value)
                {
                    return;
                }
                drawSize = value;
                // The equality test runs before PutToRange. Writing 1.5 when drawSize is 1 passes
                // that test, stores 1.5, brings it back to 1 and still raises both notifications.
                MathUtils.PutToRange(ref drawSize, 0, 1);
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(DrawSize));

                this.RaisePropertyChanged(nameof(DrawSizePercent));

            }
        }

        /// <summary>
        /// Whole-percent view of drawSize: the getter rounds, so 0.123 reads as 12, and the setter
        /// divides by 100, so 50 stores 0.5.
        /// </summary>
        public int DrawSizePercent
        {
            get => (int)MathF.Round(drawSize * 100);
            set
            {
                float v = (float)value / 100.0f;
                if (drawSize == v)
                {
                    return;
                }
                drawSize = v;
                MathUtils.PutToRange(ref drawSize, 0, 1);
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(DrawSize));

                this.RaisePropertyChanged(nameof(DrawSizePercent));
            }
        }

        #endregion
        #region TextColor, TextAvaloniaColor, TextRGBWColor

        /// <summary>
        /// RGB form of textColor, used as the tint in every draw method; each read builds a new
        /// value.
        /// </summary>
        public SKColor TextColor
        {
            get
            {
                // ConvertToRGBPreview changes the value it is called on, so it works on a fresh
                // ColorRGBW built from textColor's channels.
                ColorRGBW rgbw = new ColorRGBW(textColor.R, textColor.G, textColor.B, textColor.W, textColor.A);
                rgbw.ConvertToRGBPreview();
                return new SKColor(rgbw.R, rgbw.G, rgbw.B, rgbw.A);

            }
        }

        public Color TextAvaloniaColor
        {
            get
            {
                // Always opaque and built from R, G and B only, so neither W nor the stored alpha
                // shows in this colour.
                return new Color(255, textColor.R, textColor.G, textColor.B);
            }
        }

        /// <summary>
        /// Defaults to white with W at 0.
        /// </summary>
        private ColorRGBW textColor = new ColorRGBW(255, 255, 255, 0);
        public ColorRGBW TextColorRGBW
        {
            get => textColor;
            set
            {
                if (textColor == value)
                {
                    return;
                }
                textColor = value;
                // Colour is applied at draw time rather than baked into the white bitmap, yet the
                // cache key is still cleared here.
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(TextColor));

                this.RaisePropertyChanged(nameof(TextAvaloniaColor));
                this.RaisePropertyChanged(nameof(TextColorRGBW));
            }
        }

        #endregion
        #endregion


        public override bool IsReadyToRendering => true;

        #region DurationMs

        /// <summary>
        /// Ten seconds by default; Load passes bounds of 0 and 36,000,000 ms, that is up to ten
        /// hours.
        /// </summary>
        private long durationMs = 10000;
        public override long DurationMs
        {
            get => durationMs;
            set
            {
                if (durationMs == value)
                {
                    return;
                }
                durationMs = value;
                this.RaisePropertyChanged(nameof(DurationMs));

                this.RaisePropertyChanged(nameof(DurationStr));

                this.RaisePropertyChanged(nameof(Duration));
            }
        }

        #endregion


        /// <summary>
        /// At relative time 0.5 the scroll formula gives x = (texture width − text width) / 2, so a
        /// scrolling preview shows the text centred.
        /// </summary>
        public override long PreviewTimeMs => durationMs / 2;

        public override string TypeName => "IGText";

        public override string DisplayName => "Text";

        public override PixelSize OriginalSize => new PixelSize(1, 1);

        private bool antialiasing = true;
        public bool Antialiasing
        {
            get => antialiasing;
            set
            {
                if (antialiasing == value)
                {
                    return;
                }
                antialiasing = value;
                // Antialiasing is applied when the glyphs are drawn into the cached bitmap, so
                // that bitmap must be rebuilt.
                usedTextToRender = "";
                this.RaisePropertyChanged(nameof(Antialiasing));
            }
        }

        public override bool IsClearColorRequired => textType == TextAnimationType.Scrolling;

        /// <summary>
        /// Expanded text that renderedTextBitmap was drawn from. The setters and Load store the
        /// empty string to force a rebuild, and the field is null until the first render.
        /// </summary>
        private string usedTextToRender;

        /// <summary>
        /// White text on a transparent background, or null when the runs measure zero in width or
        /// height.
        /// </summary>
        private SKBitmap renderedTextBitmap;

        public IGText() : base()
        {
        }

        /// <summary>
        /// The element keeps no playback state, so the play, pause and stop calls below have
        /// nothing to do and preparing always succeeds.
        /// </summary>
        public override bool PrepareToPlay()
        {
            return true;
        }

        public override void Play()
        {
        }

        public override void SetSpeed(int speedPerc)
        {
        }

        public override void Pause()
        {
        }

        public override void ForcePause(long time)
        {
        }

        public override void Stop()
        {
        }

        public override void Clear()
        {
        }


        /// <summary>
        /// Builds a new instance and hands it to Copy, so the clone starts with no cached bitmap or
        /// texture.
        /// </summary>
        public override TimedSceneElement Clone()
        {
            IGText copy = new IGText();
            copy.Copy(this);
            return copy;
        }

        /// <summary>
        /// Copies the settings field by field without raising notifications. The font is copied
        /// through its Clone method rather than shared.
        /// </summary>
        public override void Copy(TimedSceneElement imageGenerator)
        {
            var from = imageGenerator as IGText;

            textToRender = from.textToRender;
            durationMs = from.durationMs;
            font = from.font.Clone();
            textColor = from.textColor;

            textType = from.textType;
            drawSize = from.drawSize;
            antialiasing = from.antialiasing;

            // The cache key is copied but renderedTextBitmap is not, so in the copy
            // RenderTextIfRequired finds a null bitmap and redraws anyway.
            usedTextToRender = from.usedTextToRender;
        }

        private SKBitmap texture;
        private SKCanvas textureGr;

        /// <summary>
        /// Adds one TextRenderTask for the current frame. The texture created here is not given to
        /// the task, which receives the cached text bitmap, timing and colour instead.
        /// </summary>
        public override void PrepareForRender(ref List<ExtensionBase> refRenderTasks, CanvasState rvc, byte alpha, bool renderPreview)
        {
            if (texture == null)
            {
                texture = new SKBitmap(PreviewSize, PreviewSize, false);
                textureGr = new SKCanvas(texture);
            }

            // This must run before the task is built, because the task takes renderedTextBitmap as
            // it is now. A later rebuild assigns a new bitmap to the field rather than drawing
            // into this one.
            RenderTextIfRequired();

            int renderWidth = PreviewSize, renderHeight = PreviewSize;
            // Used when no state is given or the duration is zero; 0.5 centres scrolling text.
            float relTime = 0.5f;
            if (rvc != null)
            {
                if (durationMs != 0)
                {
                    relTime = (float)rvc.GetRelativeTime();
                }
            }

            // Without render data or a data space, no task is added and this element contributes
            // nothing to the frame.
            if (rvc.GetRenderData() == null || rvc.GetDataSpace() == null)
            {
                return;
            }
            // The data space is passed as a clone. The colour's alpha is scaled by the element
            // alpha with integer division: alpha 128 with A 200 gives 128 × 200 / 255 = 100.
            TextRenderTask task = new TextRenderTask(
                this,
                rvc.GetRenderData(),
                rvc.GetDataSpace().Clone(),
                renderedTextBitmap,
                relTime,
                textType,
                renderWidth,
                renderHeight,
                drawSize,
                new ColorRGBW(textColor.R, textColor.G, textColor.B, textColor.W, (byte)(alpha * textColor.A / 255)),
                rvc.GetWidth(),
                rvc.GetHeight(),
                rvc.GetFontSettings(),
                rvc.GetSettings().WavePredrawQualityLevelValue);
            refRenderTasks.Add(task);
        }

        /// <summary>
        /// Draws the current frame into the texture and stretches the whole texture over
        /// boundsOfPreview, using alpha as the overall opacity.
        /// </summary>
        public override void RenderPreview(SKCanvas canvas, PositionValue previewTime, ColorAdjustment vcs, SKRect boundsOfPreview, byte alpha)
        {
            if (texture == null)
            {
                texture = new SKBitmap(PreviewSize, PreviewSize, false);
                textureGr = new SKCanvas(texture);
            }

            // This stays in 0..1 while previewTime lies within the duration. Values outside are
            // not clamped, and they push scrolling text fully off the texture on one side.
            float relTime = (float)previewTime.GetTotalMilliseconds() / (float)this.DurationMs;
            RenderTextIfRequired();
            if (textType == TextAnimationType.Static)
            {
                DrawStaticText();
            }
            else if (textType == TextAnimationType.Scrolling)
            {
                DrawScrollingText(relTime);
            }

            // NormalizeRect can rewrite boundsOfPreview and returns two flags; below, each true
            // flag mirrors the drawing on one axis.
            NormalizeRect(out bool mi, out bool mv, ref boundsOfPreview);

            SKPaint paint = new SKPaint();
            try
            {
                paint.Color = new SKColor(255, 255, 255, alpha);
            
                canvas.Translate((float)boundsOfPreview.Left, (float)boundsOfPreview.Top);
                // A scale of −1 flips about the current origin, so the following translate by
                // −Width or −Height moves the flipped texture back inside the bounds.
                canvas.Scale(mi ? -1 : 1, mv ? -1 : 1);
                canvas.Translate(mi ? -boundsOfPreview.Width : 0, mv ? -boundsOfPreview.Height : 0);
                canvas.DrawBitmap(
                    texture,
                    new SKRect(0, 0, boundsOfPreview.Width, boundsOfPreview.Height),
                    paint);
                // Resets the whole matrix rather than restoring a saved one, so any transform the
                // canvas had before this call is dropped as well.
                canvas.ResetMatrix();
            }
            finally
            {
                paint.Dispose();
            }
            // Makes the next RenderTextIfRequired rebuild the text bitmap even if the expanded
            // text has not changed.
            usedTextToRender = "";
        }

        /// <summary>
        /// Does the same drawing as RenderPreview without the copy to a canvas, creating a
        /// 600-pixel texture if none exists yet.
        /// </summary>
        private void RenderPreviewTexture(float relTime)
        {
            if (texture == null)
            {
                texture = new SKBitmap(RenderSize, RenderSize, false);
                textureGr = new SKCanvas(texture);
            }
            this.RenderTextIfRequired();
            if (textType == TextAnimationType.Static)
            {
                DrawStaticText();
            }
            else if (textType == TextAnimationType.Scrolling)
            {
                DrawScrollingText(relTime);
            }
        }

        /// <summary>
        /// Draws the expanded text into a new bitmap in two passes over the font runs. The first
        /// pass measures the runs; the second draws them left to right, with strikeout and
        /// underline.
        /// </summary>
        private void RenderTextIfRequired()
        {
            // Expansion happens before the comparison. A %TIME% that moves to the next minute
            // changes newText and causes a rebuild even though textToRender is unchanged.
            string newText = ReformatText(textToRender);

            // The work is skipped only when the key matches and a bitmap exists. A matching key
            // with a null bitmap, as after Copy or after a zero-size measure, still redraws.
            if (usedTextToRender == newText)
            {
                if (renderedTextBitmap != null)
                {
                    return;
                }
            }
            usedTextToRender = newText;
            // Splits the text into runs that each get a font family. Each run's text is read from
            // item.FontName below.
            List<TextFontSelection> text = FontFallback.SplitIntoFontRuns(usedTextToRender, font.Family.Name, ApplicationController.GetInstance().Context.FontFamilies);
            SKColor textColor = SKColors.White;
            SKFontMetrics fontMetrics = new SKFontMetrics();
            float textSize = 200;
            // Text is filled, so the stroke width only affects the strikeout and underline lines
            // drawn with the same paint: 200 / 8 = 25 pixels when bold, and 200 / 12 ≈ 16.7
            // otherwise.
            float strokeWidth = this.font.IsBold ? textSize / 8 : textSize / 12;
            float textWidth = 0;
            float textHeight = 0;
            // The first pass only measures: run widths add up, and the height is the tallest run's
            // Bottom − Top.
            foreach (TextFontSelection t in text)
            {
                TextFontSelection item = t;
                IGTextFontFamily lssfont = item.FontFamily.Value;
                // Uses the run's family with the element's bold and italic flags; the width style
                // is always normal.
                SKTypeface typeface = SKTypeface.FromFamilyName(lssfont.Name, font.IsBold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, font.IsItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
                using SKPaint paint = new SKPaint
                {
                    Color = textColor,
                    TextSize = textSize,
                    TextAlign = SKTextAlign.Left,
                    IsAntialias = Antialiasing,
                    Typeface = typeface,
                    StrokeWidth = strokeWidth,
                };
                fontMetrics = paint.FontMetrics;
                textWidth += MathF.Abs(paint.MeasureText(item.FontName));
                float th = MathF.Abs(fontMetrics.Bottom - fontMetrics.Top);
                if (textHeight < th)
                {
                    textHeight = th;
                }
            }
            // With zero width or height no bitmap is made, and both draw methods treat the null
            // bitmap as nothing to show.
            if (textWidth == 0 || textHeight == 0)
            {
                renderedTextBitmap = null;
                return;
            }
            // Sizes are rounded up, so runs measuring 310.4 and 95.2 give a width of ceil(405.6) =
            // 406.
            renderedTextBitmap = new SKBitmap((int)Math.Ceiling(textWidth), (int)Math.Ceiling(textHeight));
            using SKCanvas canvas = new SKCanvas(renderedTextBitmap);
            // The transparent background matters because the SrcIn tint keeps only the pixels the
            // glyphs cover.
            canvas.Clear(SKColors.Transparent);
            float x = 0;
            foreach (TextFontSelection t in text)
            {
                TextFontSelection item = t;
                IGTextFontFamily lssfont = item.FontFamily.Value;
                var typeface = SKTypeface.FromFamilyName(lssfont.Name, font.IsBold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, font.IsItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
                using SKPaint paint = new SKPaint
                {
                    Color = textColor,
                    TextSize = textSize,
                    TextAlign = SKTextAlign.Left,
                    IsAntialias = Antialiasing,
                    Typeface = typeface,
                    StrokeWidth = strokeWidth,
                };
                float w = MathF.Abs(paint.MeasureText(item.FontName));
                // A y of −Top puts the baseline where the ascent just fits at the top. fontMetrics
                // still holds the last run measured in the first pass, so every run shares that
                // baseline.
                canvas.DrawText(item.FontName, new SKPoint(x, -fontMetrics.Top), paint);
                if (this.font.IsStrikeout)
                {
                    // Strikeout runs half an x-height above the baseline and spans exactly this
                    // run's width.
                    canvas.DrawLine(
                        new SKPoint(x, -fontMetrics.Top - fontMetrics.XHeight / 2),
                        new SKPoint(x + w, -fontMetrics.Top - fontMetrics.XHeight / 2),
                        paint);
                }
                if (this.font.IsUnderline)
                {
                    // Underline runs one stroke width below the baseline.
                    canvas.DrawLine(
                        new SKPoint(x, -fontMetrics.Top + strokeWidth),
                        new SKPoint(x + w, -fontMetrics.Top + strokeWidth),
                        paint);
                }

                // Runs are placed side by side from left to right in list order.
                x += w;
            }
        }


        /// <summary>
        /// Fits the text bitmap into the square texture while keeping its aspect ratio, then
        /// shrinks the target rectangle toward the texture centre by drawSize.
        /// </summary>
        private void DrawStaticText()
        {
            if (renderedTextBitmap == null)
            {
                return;
            }

            int imageX, imageY, width, height;
            if (renderedTextBitmap.Height < renderedTextBitmap.Width)
            {
                // Wide text fills the texture width and is centred vertically. With a 400 texture
                // and a 1000×250 bitmap: h = 250 × 400 / 1000 = 100, imageY = 150.
                int h = renderedTextBitmap.Height * texture.Width / renderedTextBitmap.Width;
                imageX = 0;
                imageY = (texture.Height - h) / 2;
                // Here width and height hold the right and bottom edges of the target rectangle,
                // not its size.
                width = imageX + texture.Width;
                height = imageY + h;
                int centerX = texture.Width / 2;
                int centerY = texture.Height / 2;
                // Each edge moves toward the centre by drawSize. With drawSize 0.5, the rectangle
                // (0, 150, 400, 250) becomes (100, 175, 300, 225).
                imageX = (int)((imageX - centerX) * drawSize) + centerX;
                imageY = (int)((imageY - centerY) * drawSize) + centerY;
                width = (int)((width - centerX) * drawSize) + centerX;
                height = (int)((height - centerY) * drawSize) + centerY;
                textureGr.Clear(SKColors.Transparent);
                using SKPaint paint = new SKPaint();
                paint.IsAntialias = true;
                // SrcIn with TextColor as the source replaces each pixel's colour with TextColor
                // and keeps the bitmap's alpha. The white text takes the chosen colour, and
                // antialiased edges keep their partial coverage.
                paint.ColorFilter = SKColorFilter.CreateBlendMode(TextColor, SKBlendMode.SrcIn);
                textureGr.DrawBitmap(renderedTextBitmap, new SKRect(imageX, imageY, width, height), paint);
            }
            else
            {
                // Tall or square text takes the same steps with the axes swapped: full texture
                // height, centred horizontally.
                int w = renderedTextBitmap.Width * texture.Height / renderedTextBitmap.Height;
                imageX = (texture.Width - w) / 2;
                imageY = 0;
                width = imageX + w;
                height = imageY + texture.Height;
                int centerX = texture.Width / 2;
                int centerY = texture.Height / 2;
                imageX = (int)((imageX - centerX) * drawSize) + centerX;
                imageY = (int)((imageY - centerY) * drawSize) + centerY;
                width = (int)((width - centerX) * drawSize) + centerX;
                height = (int)((height - centerY) * drawSize) + centerY;
                textureGr.Clear(SKColors.Transparent);
                using SKPaint paint = new SKPaint();
                paint.IsAntialias = true;
                paint.ColorFilter = SKColorFilter.CreateBlendMode(TextColor, SKBlendMode.SrcIn);
                textureGr.DrawBitmap(renderedTextBitmap, new SKRect(imageX, imageY, width, height), paint);
            }
        }


        /// <summary>
        /// Draws the text at texture height × drawSize, with its width following the bitmap's
        /// aspect ratio, moving leftward as time goes from 0 to 1.
        /// </summary>
        private void DrawScrollingText(float time)
        {
            if (renderedTextBitmap == null)
            {
                // Clears even when there is nothing to draw, so the previous frame does not stay
                // in the texture.
                textureGr.Clear(SKColors.Transparent);
                return;
            }
            // Width uses texture.Width and height uses texture.Height; every creation path makes
            // the texture square, so proportions hold. For example, drawSize 1, a 400 texture and
            // a 1000×250 bitmap give 1600×400.
            int width = (int)(drawSize * texture.Width * renderedTextBitmap.Width / renderedTextBitmap.Height);
            int height = (int)(drawSize * texture.Height);
            // At time 0, x equals the texture width, just off the right edge; at time 1, x is
            // −width, just off the left edge. With the numbers above at 0.5, x = −1600 + 2000 ×
            // 0.5 = −600.
            int x = (int)(-width + (width + texture.Width) * (1 - time));
            int y = (texture.Height - height) / 2;
            textureGr.Clear(SKColors.Transparent);
            using SKPaint paint = new SKPaint();
            paint.IsAntialias = true;
            paint.ColorFilter = SKColorFilter.CreateBlendMode(TextColor, SKBlendMode.SrcIn);
            textureGr.DrawBitmap(renderedTextBitmap, new SKRect(x, y, x + width, y + height), paint);
        }

        /// <summary>
        /// Colours the vertices of rvc's point data by sampling the text bitmap at each vertex.
        /// Vertex positions and the text rectangle are both in 0..1 coordinates.
        /// </summary>
        private void RenderTextFrame2019(CanvasState rvc)
        {
            if (renderedTextBitmap == null)
            {
                return;
            }

            int w = renderedTextBitmap.Width;
            int h = renderedTextBitmap.Height;
            SKColor[] c = renderedTextBitmap.Pixels;

            double l = 0;
            double t = 0;
            double width = 0;
            double height = 0;

            if (textType == TextAnimationType.Static)
            {
                // Static: fit the unit square while keeping the aspect ratio, scale by drawSize
                // and centre. A 1000×250 bitmap with drawSize 1 gives width 1, height 0.25, l 0
                // and t 0.375.
                if (w > h)
                {
                    width = drawSize;
                    height = (double)h / (double)w * drawSize;
                    l = (1 - width) / 2;
                    t = (1 - height) / 2;
                }
                else
                {
                    width = (double)w / (double)h * drawSize;
                    height = drawSize;
                    l = (1 - width) / 2;
                    t = (1 - height) / 2;
                }
            }
            if (textType == TextAnimationType.Scrolling)
            {
                // Scrolling follows the same motion as DrawScrollingText in unit coordinates: l
                // runs from 1 at time 0 to −width at time 1.
                width = (double)renderedTextBitmap.Width / (double)renderedTextBitmap.Height * drawSize;
                height = drawSize;

                l = -width + (1 + width) * (1 - rvc.GetRelativeTime());
                t = (1 - height) / 2;
            }

            foreach (var keyValue in rvc.GetRenderData().GetPointsData())
            {
                foreach (PixelGroup2 group in keyValue.Value.Entries())
                {
                    List<Vertex> cl = group.GetVertices();
                    for (int i = 0; i < group.GetVertexCount(); i++)
                    {
                        Vertex rp = cl[i];
                        float x = rp.X;
                        float y = rp.Y;

                        // Maps the vertex into bitmap pixels: the left edge of the text rectangle
                        // maps to 0 and its right edge to w.
                        double posX = (x - l) / width * w;
                        double posY = (y - t) / height * h;

                        int ix = (int)posX;
                        int iy = (int)posY;

                        // Keeps ix and iy one pixel inside the border, so ix − 1 and ix + 1 stay
                        // in range, and ignores vertices outside the unit square. Vertices failing
                        // the test keep their colour.
                        if (ix >= 1 && ix < w - 1 &&
                            iy >= 1 && iy < h - 1 &&
                            x >= 0 &&
                            x <= 1 &&
                            y >= 0 &&
                            y <= 1)
                        {
                            // Pixels is row-major, so iy × w + ix addresses the sample; v2 and v3
                            // are its left and right neighbours.
                            SKColor v1 = c[iy * w + ix];
                            SKColor v2 = c[iy * w + ix - 1];
                            SKColor v3 = c[iy * w + ix + 1];

                            // posX is at least 1 here, so the int cast is a floor, and k is the
                            // fractional part in [0, 1).
                            float k = (float)(posX - ix);
                            rp.Red = PixelInterpolator.Get1DValue(k, v2.Red, v1.Red, v3.Red);
                            rp.Green = PixelInterpolator.Get1DValue(k, v2.Green, v1.Green, v3.Green);
                            rp.Blue = PixelInterpolator.Get1DValue(k, v2.Blue, v1.Blue, v3.Blue);
                            // Mode receives the interpolated alpha.
                            rp.Mode = PixelInterpolator.Get1DValue(k, v2.Alpha, v1.Alpha, v3.Alpha);

                            // Writing rp back keeps the changes even when Vertex is a value type
                            // and rp is only a copy.
                            cl[i] = rp;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Replaces %NAME% placeholders with the current local date or time and copies the other
        /// characters unchanged.
        /// </summary>
        private static string ReformatText(string text)
        {
            StringBuilder result = new StringBuilder();
            int pos = 0;
            while (pos < text.Length)
            {
                // Every '%' starts a placeholder scan and is never copied, so the result contains
                // no '%'. For example, "100%" becomes "100" and "%ABC%" becomes "ABC".
                if (text[pos] == '%')
                {
                    bool cont = false;
                    int startPos = pos + 1;
                    StringBuilder stb = new StringBuilder();
                    // Collects characters until the next '%' or until the collected text equals a
                    // known name. The first match wins, so "%DAYS%" yields the day number followed
                    // by "S".
                    while (startPos < text.Length)
                    {
                        if (text[startPos] == '%')
                        {
                            break;
                        }
                        stb.Append(text[startPos]);
                        startPos++;
                        string st = stb.ToString();
                        if (st == "TIME")
                        {
                            var date = DateTime.Now;
                            // "t" is the current culture's short time pattern.
                            result.Append(date.ToString("t"));
                            // pos moves to just past the name. A closing '%' is then read as a new
                            // opener and dropped, together with any scan it starts.
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "LONGTIME")
                        {
                            var date = DateTime.Now;
                            result.Append(date.ToString("T"));
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "DATE")
                        {
                            var date = DateTime.Now;
                            // Short date pattern; this value is also written to the console.
                            string r = date.ToString("d");
                            result.Append(r);
                            Console.WriteLine(r);
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "LONGDATE")
                        {
                            var date = DateTime.Now;
                            result.Append(date.ToString("D"));
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "YEAR")
                        {
                            var date = DateTime.Now;
                            result.Append(date.Year);
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "DAY")
                        {
                            var date = DateTime.Now;
                            // Numbers are appended without padding, so the 5th of a month gives
                            // "5".
                            result.Append(date.Day);
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "MONTH")
                        {
                            var date = DateTime.Now;
                            result.Append(date.Month);
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "HOUR")
                        {
                            var date = DateTime.Now;
                            result.Append(date.Hour);
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "MINUTE")
                        {
                            var date = DateTime.Now;
                            result.Append(date.Minute);
                            pos = startPos;
                            cont = true;
                            break;
                        }

                        if (st == "SECOND")
                        {
                            var date = DateTime.Now;
                            result.Append(date.Second);
                            pos = startPos;
                            cont = true;
                            break;
                        }
                    }

                    // No name matched, so only the '%' is skipped; the scanned characters are
                    // copied as ordinary text on the following passes.
                    if (!cont)
                    {
                        pos++;
                    }
                }
                else
                {
                    result.Append(text[pos]);
                    pos++;
                }
            }

            return result.ToString();
        }


        /// <summary>
        /// Writes one child element per setting; Type is stored as the enum's integer value.
        /// </summary>
        public override void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Text", textToRender);
            XmlUtils.SaveFont(saveFile.XmlDoc, parent, font.Family.Name, font.IsBold, font.IsItalic, font.IsStrikeout, font.IsUnderline, "Font");
            XmlUtils.SaveColor(saveFile.XmlDoc, parent, "Color", textColor);
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Duration", durationMs.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Type", ((int)textType).ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "DrawSize", drawSize.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Antialiasing", antialiasing.ToString());
        }
      

        /// <summary>
        /// Reads the child elements in any order and sets fields directly, without change
        /// notifications. It reports success only when a Text element was found.
        /// </summary>
        public override bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            XmlNode element;
            int found = 0;
            foreach (XmlNode node in parent.ChildNodes)
            {
                element = node;
                if (XmlUtils.TryToLoadString(element, "Text", ref textToRender))
                {
                    // Only Text counts toward found, and the continue skips the other checks for
                    // this node.
                    found++;
                    continue;
                }

                string f = "";
                bool ib = false;
                bool ii = false;
                bool isos = false;
                bool iu = false;
               
                // The loaded family name goes into a new IGTextFontFamily, and the flags change
                // the existing font object in place.
                if (XmlUtils.TryToLoadFont(out f, out ib, out ii, out isos, out iu, element, "Font"))
                {
                    ApplicationController.GetInstance().Context.GetFontFamily(f);
                    font.Family = new IGTextFontFamily(f);
                    font.IsBold = ib;
                    font.IsItalic = ii;
                    font.IsStrikeout = isos;
                    font.IsUnderline = iu;
                }
                else if (XmlUtils.TryToLoadRGBWColor(element, "Color", ref textColor))
                {
                }
                else if (XmlUtils.TryToLoadInt64(element, "Duration", 0, 36000000, ref durationMs))
                {
                }
                else
                {
                    int t;
                    if (XmlUtils.TryToLoadEnumAsInt(element, "Type", typeof(TextAnimationType), out t))
                    {
                        textType = (TextAnimationType)t;
                    }
                    else if (XmlUtils.TryToLoadFloat(element, "DrawSize", 0, 1, 1, ref drawSize))
                    {
                    }
                    else if (XmlUtils.TryToLoadBool(element, "Antialiasing", ref antialiasing))
                    {
                    }
                }
            }

            // Fields were set directly, so clearing the key makes the next render rebuild the
            // bitmap with the loaded settings.
            usedTextToRender = "";

            return found >= 1;
        }

    }
}
