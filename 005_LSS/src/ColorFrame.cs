/*
 * Holds one frame of pixel colors as a list of ColorSequence chunks, one per run of a StripPath,
 * built by factory methods that walk the path's runs in order. The instance methods change those
 * chunks' color arrays in place: alpha or RGBW scaling, recoloring, premultiplying, blacking out
 * pixels at intervals and a channel-wise maximum. The sampling methods resample one chunk to a
 * requested length by nearest index. TryCopyFrom alpha-blends a frame of identical shape over this
 * one through the static blend helpers, and the forwarding members at the end expose the same
 * operations under other names.
 */
global using ColorCell = ColorFrame;
using System;
using System.Collections.Generic;
using FenbeRa;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

public sealed class ColorFrame
{
    /// <summary>
    /// Selected strip index, -1 until SetSelectedIndex is called; Duplicate carries it over.
    /// </summary>
    private int indexOnUsedStrips_ = -1; 
    /// <summary>
    /// Each sequence matches one path run in GetRuns order; GetStrips returns this same list rather
    /// than a copy.
    /// </summary>
    private List<ColorSequence> chunks_ = new List<ColorSequence>();

    protected static void PremultiplyInPlace(ref ColorRGBW color)
    {
        // Integer math truncates: A=128, R=200 gives 128*200/255 = 100; alpha then becomes 255, so
        // a second call changes nothing.
        int alpha = color.A;
        color.R = (byte)((alpha * color.R) / 255);
        color.G = (byte)((alpha * color.G) / 255);
        color.B = (byte)((alpha * color.B) / 255);
        color.W = (byte)((alpha * color.W) / 255);
        color.A = 255;
    }

    protected static void ScaleRgbInPlace(ref ColorRGBW color, float brightness)
    {
        // Alpha is left as is, and each cast truncates, so brightness 0.5 turns 201 into 100.
        color.R = (byte)(color.R * brightness);
        color.G = (byte)(color.G * brightness);
        color.B = (byte)(color.B * brightness);
        color.W = (byte)(color.W * brightness);
    }


    /// <summary>
    /// Blends the colors using the alpha channel
    /// </summary>
    /// <param name="incolor"></param>
    /// <param name="color"></param>
    protected static void BlendColorOver(ColorRGBW incolor, ref ColorRGBW color)
    {
        // Each sum is a premultiplied channel: the source weighted by its alpha plus the
        // destination weighted by its alpha and by what the source leaves uncovered; 65025 is
        // 255*255, for the two alpha divisions.
        float new_r = (incolor.A * incolor.R) / 255f + ((color.R * color.A) * (255 - incolor.A) / 65025f);
        float new_g = (incolor.A * incolor.G) / 255f + ((color.G * color.A) * (255 - incolor.A) / 65025f);
        float new_b = (incolor.A * incolor.B) / 255f + ((color.B * color.A) * (255 - incolor.A) / 65025f);
        float new_w = (incolor.A * incolor.W) / 255f + ((color.W * color.A) * (255 - incolor.A) / 65025f);
        // 128 over 128 gives 128 + 127*128/255 = 191.75, stored as 191.
        float new_a = color.A + (255 - color.A) * incolor.A / 255f;

        // Two fully transparent inputs give new_a 0, so transparent black is returned here instead
        // of dividing by zero below.
        if (new_a < 0.0001f)
        {
            color.R = color.G = color.B = color.W = color.A = 0;
        }
        else
        {
            // Dividing by new_a turns premultiplied sums back into straight color: source R=255,
            // A=128 over opaque black gives new_r 128 and new_a 255, so R becomes 128 and A 255.
            color.R = (byte)(255.0f * new_r / new_a);
            color.G = (byte)(255.0f * new_g / new_a);
            color.B = (byte)(255.0f * new_b / new_a);
            color.W = (byte)(255.0f * new_w / new_a);
            color.A = (byte)new_a;
        }
    }

    protected static void BlendColorOverClamped(ColorRGBW src, ref ColorRGBW dst)
    {
        if (src.A == 0)
            return;

        if (src.A == 255)
        {
            dst = src;
            return;
        }

        // Over a transparent destination the source alpha is kept, but color is stored
        // premultiplied and rounded by the +127: R=200, A=128 gives (25600+127)/255 = 100.
        if (dst.A == 0)
        {
            byte srcA = src.A;
            dst.A = srcA;
            dst.R = (byte)((src.R * srcA + 127) / 255);
            dst.G = (byte)((src.G * srcA + 127) / 255);
            dst.B = (byte)((src.B * srcA + 127) / 255);
            dst.W = (byte)((src.W * srcA + 127) / 255);

            return;
        }


        // Unlike BlendColorOver, the general case does not divide by the result alpha, so R, G, B
        // and W come out premultiplied, clamped to 0..255.
        float new_alpha = src.A / 255.0f;
        float old_alpha = dst.A / 255.0f;

        float src_r = src.R * new_alpha;
        float src_g = src.G * new_alpha;
        float src_b = src.B * new_alpha;
        float src_w = src.W * new_alpha;
        float dst_r = dst.R * old_alpha;
        float dst_g = dst.G * old_alpha;
        float dst_b = dst.B * old_alpha;
        float dst_w = dst.W * old_alpha;

        float old_part = 1 - new_alpha;

        float rr = src_r + dst_r * old_part;
        float rg = src_g + dst_g * old_part;
        float rb = src_b + dst_b * old_part;
        float rw = src_w + dst_w * old_part;
        // Source R=200, A=128 over destination R=100, A=255: rr = 100.4 + 100*0.498 ≈ 150.2,
        // giving R 150, and ra comes out at about 1.
        float ra = new_alpha + old_alpha * old_part;

        dst.A = (byte)Math.Clamp((int)(ra * 255.0f), 0, 255);
        dst.R = (byte)Math.Clamp((int)(rr), 0, 255);
        dst.G = (byte)Math.Clamp((int)(rg), 0, 255);
        dst.B = (byte)Math.Clamp((int)(rb), 0, 255);
        dst.W = (byte)Math.Clamp((int)(rw), 0, 255);
    }


    public int GetSelectedIndex() => indexOnUsedStrips_;
    public void SetSelectedIndex(int index) => indexOnUsedStrips_ = index;

    public List<ColorSequence> GetStrips() => chunks_;

    /// <summary>
    /// Returns the total number of pixels in this frame
    /// </summary>
    /// <returns></returns>
    public int CountPixels()
    {
        int total = 0;
        foreach (var chunk in GetStrips())
        {
            total += chunk.GetColors().Length;
        }
        return total;
    }

    public static ColorFrame CreateFromColors(StripPath path, ColorRGBW[] colorArray)
    {
        ColorFrame frame = new();

        // One position into colorArray runs across all runs: runs of 3 and 2 points take entries
        // 0–2 and 3–4, so colorArray needs at least as many entries as the path has points; extra
        // entries are ignored.
        int colorIndex = 0;

        foreach(var run in path.GetRuns())
        {
            var colors = new ColorRGBW[run.GetPoints().Count];

            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = colorArray[colorIndex++];
            }

            var sequence = new ColorSequence(colors, run.GetInterpolation());
            sequence.SetReversed(run.IsClosed());
            frame.chunks_.Add(sequence);
        }

        return frame;
    }

    public static ColorFrame CreateBlank(StripPath path, byte alpha)
    {
        ColorFrame frame = new();

        foreach (var run in path.GetRuns())
        {
            var colors = new ColorRGBW[run.GetPoints().Count];

            for (int i = 0; i < colors.Length; i++)
            {
                // Starts from the Black preset and overwrites only alpha, so every pixel gets the
                // requested alpha.
                colors[i] = ColorsRGBW.Black;
                colors[i].A = alpha;
            }

            var sequence = new ColorSequence(colors, run.GetInterpolation());
            sequence.SetReversed(run.IsClosed());
            frame.chunks_.Add(sequence);
        }

        return frame;
    }

    public ColorRGBW[] SampleStripToArray(int usedStripIndex, int amount)
    {
        ColorRGBW[] colors = new ColorRGBW[amount];

        // An out-of-range index returns default ColorRGBW values of the requested length instead
        // of failing.
        if (!Arrays.IsInArrayRange(usedStripIndex, chunks_))
        {
            return colors;
        }

        var chunk = chunks_[usedStripIndex];

        for (int j = 0; j < colors.Length; j++)
        {
            // Nearest-index resampling with integer division: a 10-pixel chunk sampled to 4 reads
            // indices 0, 2, 5 and 7; sampling to more pixels repeats entries.
            colors[j] = chunk.GetColors()[(j * chunk.GetColors().Length) / colors.Length];
        }

        return colors;
    }

    public void SampleStripInto(int usedStripIndex, int amount, IncreasingArray<ColorRGBW> colors)
    {
        // Cleared first, so for an out-of-range index the buffer ends up empty, unlike
        // SampleStripToArray, which returns default-filled entries.
        colors.Clear();
        colors.IncreaseMaxSizeTo(amount);

        if (!Arrays.IsInArrayRange(usedStripIndex, chunks_))
        {
            return;
        }

        var chunk = chunks_[usedStripIndex];

        for (int j = 0; j < amount; j++)
        {
            colors.Add(chunk.GetColors()[(j * chunk.GetColors().Length) / amount]);
        }
    }

    public void ScaleAlpha(byte brightness)
    {
        foreach (var chunk in chunks_)
        {
            var colors = chunk.GetColors();
            
            for (int i = 0; i < colors.Length; i++)
            {
                // Scales alpha only, truncating: brightness 128 on A=255 gives 128.
                colors[i].A = (byte)((brightness * colors[i].A) / 255);
            }
        }
    }

    public void ScaleBrightness(float brightness)
    {
        foreach (var chunk in chunks_)
        {
            var colors = chunk.GetColors();

            for (int i = 0; i < colors.Length; i++)
            {
                ScaleRgbInPlace(ref colors[i], brightness);
            }
        }
    }

    public void RecolorAll(ColorRGBW color)
    {
        foreach (var chunk in chunks_)
        {
            var colors = chunk.GetColors();
            
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = ColorUtils.Recolor(colors[i], color);
            }
        }
    }

    public void SetAllColors(ColorRGBW color)
    {
        foreach (var chunk in chunks_)
        {
            var colors = chunk.GetColors();
            
            for (int i = 0; i < colors.Length; i++)
            {
                // Writing fields through the array element changes the stored struct; all five
                // channels, alpha included, are overwritten.
                colors[i].R = color.R;
                colors[i].G = color.G;
                colors[i].B = color.B;
                colors[i].W = color.W;
                colors[i].A = color.A;
            }
        }
    }


    public void RecolorMatchingStrips(ColorRGBW color, List<BezierPointRef> interpolations)
    {
        foreach (var chunk in chunks_)
        {
            // List.Contains matches interpolations with Equals; sequences without a match keep
            // their colors.
            if (!interpolations.Contains(chunk.GetInterpolation()))
                continue;
            
            var colors = chunk.GetColors();
            
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i].R = color.R;
                colors[i].G = color.G;
                colors[i].B = color.B;
                colors[i].W = color.W;
                colors[i].A = color.A;
            }
        }
    }

    public void ExportStripsTo(ColorAdjustments adjustments)
    {
        // The adjustments receive this frame's own list, so whatever they change in it shows up in
        // this frame.
        adjustments.ApplyAdjustments(chunks_);
    }

    public void PremultiplyAll()
    {
        foreach (var chunk in chunks_)
        {
            var colors = chunk.GetColors();
            
            for (int i = 0; i < colors.Length; i++)
            {
                int alpha = colors[i].A;
                colors[i].R = (byte)((alpha * colors[i].R) / 255);
                colors[i].G = (byte)((alpha * colors[i].G) / 255);
                colors[i].B = (byte)((alpha * colors[i].B) / 255);
                colors[i].W = (byte)((alpha * colors[i].W) / 255);
                colors[i].A = 255;
            }
        }
    }

    public void ScaleAlphaUnlessOpaque(byte alpha)
    {
        // Scaling by 255 is an identity (255*A/255 = A), so the loops are skipped.
        if (alpha == 255) return;
        int mul = (int)(alpha);
        
        foreach (var chunk in chunks_)
        {
            var colors = chunk.GetColors();

            for (int i = 0; i < colors.Length; i++)
            {
                colors[i].A = (byte)(mul * colors[i].A / 255);
            }
        }
    }

    public bool TryCopyFrom(ColorFrame srcFrame)
    {
        // A mismatch in chunk count or length returns false before any pixel is touched.
        if (!Writable(srcFrame))
            return false;

        for (int i = 0; i < chunks_.Count; ++i)
        {
            // Not a plain copy: each source pixel is blended over the matching pixel here with
            // BlendColorOver, so a fully transparent source leaves this frame's colors as they
            // were, within rounding.
            BlendInto(chunks_[i], srcFrame.chunks_[i]);
        }

        return true;
    }
    
    public ColorFrame Duplicate()
    {
        ColorFrame newFrame = new ColorFrame();

        // The new frame gets its own list holding each sequence's Duplicate, so adding or removing
        // sequences on one frame leaves the other alone.
        newFrame.indexOnUsedStrips_ = indexOnUsedStrips_;

        foreach (var chunk in chunks_)
        {
            newFrame.GetStrips().Add(chunk.Duplicate());
        }

        return newFrame;
    }

    /// <summary>
    /// Reduces the brightness as in a picket fence effect based on the wire tolerance setting
    /// </summary>
    public void BlackOutEveryNth(int wire_tolerance)
    {
        // Tolerance 0 would black out nothing, and -1 would make the modulus below divide by zero.
        if (wire_tolerance <= 0)
            return;

        foreach (var chunk in chunks_)
        {
            int i = 0;
            while (i < chunk.GetColors().Length)
            {
                // Only every (tolerance+1)-th pixel keeps its color: tolerance 2 keeps indices 0,
                // 3, 6… and passes 1, 2, 4, 5… to Set(0, 0, 0).
                if ((i % (wire_tolerance + 1)) != 0)
                {
                    chunk.GetColors()[i].Set(0, 0, 0);
                }
                i++;
            }
        }
    }
       
    /// <summary>
    /// Raises every channel to at least the value of the color provided
    /// </summary>
    public void MaxWithColor(ColorRGBW color)
    {
        foreach (var chunk in chunks_)
        {
            var colors = chunk.GetColors();
            
            for (int i = 0; i < colors.Length; i++)
            {
                ColorRGBW col = chunk.GetColors()[i];

                // Channel-wise maximum including alpha: pixel (10, 200, 0, 0, 255) with color (50,
                // 50, 50, 0, 0) becomes (50, 200, 50, 0, 255).
                colors[i] = new ColorRGBW(
                    col.R > color.R ? col.R : color.R,
                    col.G > color.G ? col.G : color.G,
                    col.B > color.B ? col.B : color.B,
                    col.W > color.W ? col.W : color.W,
                    col.A > color.A ? col.A : color.A
                    );
            }
        }
    }

    private bool Writable(ColorFrame otherFrame)
    {
        // Same chunk count and, index by index, same color array length; interpolation is not
        // compared.
        if (chunks_.Count != otherFrame.chunks_.Count)
            return false;

        for (int i = 0; i < chunks_.Count; ++i)
        {
            if (chunks_[i].GetColors().Length !=
                otherFrame.chunks_[i].GetColors().Length)
                return false;
        }

        return true;
    }

    private void BlendInto(ColorSequence target, ColorSequence source)
    {
        for (int j = 0; j < target.GetColors().Length; ++j)
        {
            // Passing by ref writes the blend result straight into the target's array; Writable
            // has already ensured the source is as long.
            BlendColorOver(source.GetColors()[j], ref target.GetColors()[j]);
        }
    }

    // The names ColorCell's callers use for these members (ColorCell is this class under another
    // name, issue 6), matched by the same code in both name sets: ColorApplier.2 ~ ColorApplier
    // (SetColor), the render jobs ~ their RuleBase copies (the opacity), LedOutput ~ EthernetOutput2
    // and ColorSequenceRenderer ~ StripSequenceRenderer (the pixel groups).
    public void SetColor(ColorRGBW color) => MaxWithColor(color);
    public void SetAlternateColor(ColorRGBW color) => RecolorAll(color);
    public void ApplyOpacity(byte alpha) => ScaleAlphaUnlessOpaque(alpha);
    public void SetBitmapOpacity(byte alpha) => ScaleAlphaUnlessOpaque(alpha);
    public void SetAlpha(byte alpha) => ScaleAlphaUnlessOpaque(alpha);
    public System.Collections.Generic.List<ColorSequence> GetPixelGroups() => GetStrips();
    public System.Collections.Generic.List<ColorSequence> GetGroups() => GetStrips();
    // The same code in both name sets: the render jobs ~ their RuleBase copies (GetColors, iuj,
    // ApplyLevel), DmxMapping ~ LSS/DmxMapping (GetItems), DigitalAnim.2 ~ DigitalAnim (Create,
    // CreateStripFrame), StripSceneRenderer's two copies (FromStrip), UniverseBuilder (GetId), and
    // LedStripSet's cell calls ~ the exporters' and the RenderSettings worker's (the rest).
    public System.Collections.Generic.List<ColorSequence> GetColors() => GetStrips();
    public System.Collections.Generic.List<ColorSequence> iuj() => GetStrips();
    public System.Collections.Generic.List<ColorSequence> GetItems() => GetStrips();
    public void ApplyLevel(byte alpha) => ScaleAlphaUnlessOpaque(alpha);
    public static ColorFrame Create(StripPath path, ColorRGBW[] colorArray) => CreateFromColors(path, colorArray);
    public static ColorFrame CreateStripFrame(StripPath path, ColorRGBW[] colorArray) => CreateFromColors(path, colorArray);
    public static ColorFrame FromStrip(StripPath path, byte alpha) => CreateBlank(path, alpha);
    public ColorFrame Clone() => Duplicate();
    public int GetId() => GetSelectedIndex();
    public void SetId(int id) => SetSelectedIndex(id);
    /// <summary>
    /// TryCopyFrom's result is dropped, so a shape mismatch leaves this frame unchanged without any
    /// signal.
    /// </summary>
    public void CopyFrom(ColorFrame srcFrame) => TryCopyFrom(srcFrame);
    /// <summary>
    /// Scales alpha through ScaleAlpha, not the RGB channels.
    /// </summary>
    public void SetBrightness(byte brightness) => ScaleAlpha(brightness);
    public void Flush() => PremultiplyAll();
    public void SetDistance(int distance) => BlackOutEveryNth(distance);
    public void ApplyColor(ColorRGBW color, List<BezierPointRef> cells) => RecolorMatchingStrips(color, cells);
}
