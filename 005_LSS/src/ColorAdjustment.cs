/*
 * Holds one set of color-adjustment settings (contrast, hue, saturation, brightness, an RGBW tint,
 * per-channel gains and a color-balance preset index) and applies them to pixel data. The pixel
 * data is either the RGBW arrays of a list of PixelGroup objects or a two-dimensional ColorRGBW
 * array. Each setting is a public backing field wrapped by a ReactiveUI property whose setter
 * raises change notifications for itself and a read-only mirror, so bound views stay current.
 * ApplyAdjustments runs the enabled steps in a fixed order, each step editing the pixels the
 * previous one left. The same state is saved and loaded as XML, fingerprinted by
 * ComputeSettingsHash, and duplicated or combined through CopyFrom, Clone and MergeFrom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ColorAdjustment : ReactiveObject
{
    /// <summary>
    /// Backing fields are public; writing them directly, as Clone and MergeFrom do, changes state
    /// without raising any property-change notification, so bound views refresh only when the
    /// matching property setter is used.
    /// </summary>
    public bool ApplyContrastFlag;
    public bool ApplyHueFlag;
    public bool ApplyRgbFlag;
    public bool ApplySaturationFlag;
    public bool ApplyBrightnessFlag;
    public bool ApplyColorChannelFlag;
    public bool ApplyColorBalanceFlag;
    /// <summary>
    /// The double settings are fractions: 0.5 is neutral for contrast, hue and saturation, because
    /// the appliers multiply by 255 and then compare with 127.5 or subtract 0.5, while brightness
    /// and the channel gains are neutral at 1.
    /// </summary>
    public double ContrastValue;
    public double HueValue;
    public double SaturationValue;
    public double BrightnessValue;
    public double RChannelValue;
    public double GChannelValue;
    public double BChannelValue;
    /// <summary>
    /// Index into the video color-balance collection; it is held one higher than the number written
    /// to XML (see SaveToXml and LoadFromXml).
    /// </summary>
    public int ColorBalanceIndexValue;
    /// <summary>
    /// Starts as white; the constructor's ResetToDefaults then assigns the same value through the
    /// RGB property.
    /// </summary>
    public ColorRGBW RgbValue = ColorRGBWs.White;

    public ColorAdjustment()
    {
        // Turns every flag off and sets every value to its neutral default through the property
        // setters.
        ResetToDefaults();
    }

    /// <summary>
    /// Read-only mirrors of the settings; each setter below raises the mirror's name as well, so
    /// views bound to either name refresh together.
    /// </summary>
    public bool ApplyContrastReadonly => ApplyContrastFlag;
    public bool ApplyHueReadonly => ApplyHueFlag;
    public bool ApplyRGBReadonly => ApplyRgbFlag;
    public bool ApplySaturationReadonly => ApplySaturationFlag;
    public bool ApplyBrightnessReadonly => ApplyBrightnessFlag;
    public bool ApplyColorChannelReadonly => ApplyColorChannelFlag;
    public bool ApplyColorBalanceReadonly => ApplyColorBalanceFlag;

    public double ContrastReadonly => ContrastValue;
    public double HueReadonly => HueValue;
    public double SaturationReadonly => SaturationValue;
    public double BrightnessReadonly => BrightnessValue;
    public ColorRGBW RGBReadonly => RgbValue;
    /// <summary>
    /// Builds an Avalonia color from the tint's A, R, G and B bytes; W has no counterpart in that
    /// type and is dropped.
    /// </summary>
    public Avalonia.Media.Color RGBAvaloniaColorReadonly => new(RGBReadonly.A, RGBReadonly.R, RGBReadonly.G, RGBReadonly.B);
    public ColorRGBW ColorRGBW => RgbValue;
    public double RChannelReadonly => RChannelValue;
    public double GChannelReadonly => GChannelValue;
    public double BChannelReadonly => BChannelValue;
    public int ColorBalanceIndexReadonly => ColorBalanceIndexValue;

    public ColorBalancePreset ColorBalance
    {
        get
        {
            // Looked up in the application context on every read and indexed directly with
            // ColorBalanceIndexValue; the ColorBalanceIndex setter raises this property's name so
            // bindings re-read it.
            var balances = ApplicationController.GetInstance().Context.VideoColorBalances;
            return balances.Items[ColorBalanceIndexValue];
        }
    }

    /// <summary>
    /// Every setter below follows one pattern: return early when the value is unchanged, otherwise
    /// store it and raise notifications for the property and its read-only mirror. The early return
    /// keeps repeated assignments, as in ResetToDefaults or CopyFrom, from raising redundant
    /// notifications.
    /// </summary>
    public bool ApplyContrast
    {
        get => ApplyContrastFlag;
        set
        {
            if (ApplyContrastFlag == value)
                return;
            ApplyContrastFlag = value;

            this.RaisePropertyChanged(nameof(ApplyContrast));
            this.RaisePropertyChanged(nameof(ApplyContrastReadonly));
        }
    }

    public bool ApplyHue
    {
        get => ApplyHueFlag;
        set
        {
            if (ApplyHueFlag == value)
                return;
            ApplyHueFlag = value;

            this.RaisePropertyChanged(nameof(ApplyHue));
            this.RaisePropertyChanged(nameof(ApplyHueReadonly));
        }
    }

    public bool ApplyRGB
    {
        get => ApplyRgbFlag;
        set
        {
            if (ApplyRgbFlag == value)
                return;
            ApplyRgbFlag = value;

            this.RaisePropertyChanged(nameof(ApplyRGB));
            this.RaisePropertyChanged(nameof(ApplyRGBReadonly));
        }
    }

    public bool ApplySaturation
    {
        get => ApplySaturationFlag;
        set
        {
            if (ApplySaturationFlag == value)
                return;
            ApplySaturationFlag = value;

            this.RaisePropertyChanged(nameof(ApplySaturation));
            this.RaisePropertyChanged(nameof(ApplySaturationReadonly));
        }
    }

    public bool ApplyBrightness
    {
        get => ApplyBrightnessFlag;
        set
        {
            if (ApplyBrightnessFlag == value)
                return;
            ApplyBrightnessFlag = value;

            this.RaisePropertyChanged(nameof(ApplyBrightness));
            this.RaisePropertyChanged(nameof(ApplyBrightnessReadonly));
        }
    }

    public bool ApplyColorChannel
    {
        get => ApplyColorChannelFlag;
        set
        {
            if (ApplyColorChannelFlag == value)
                return;
            ApplyColorChannelFlag = value;

            this.RaisePropertyChanged(nameof(ApplyColorChannel));
            this.RaisePropertyChanged(nameof(ApplyColorChannelReadonly));
        }
    }

    public bool ApplyColorBalance
    {
        get => ApplyColorBalanceFlag;
        set
        {
            if (ApplyColorBalanceFlag == value)
                return;
            ApplyColorBalanceFlag = value;

            this.RaisePropertyChanged(nameof(ApplyColorBalance));
            this.RaisePropertyChanged(nameof(ApplyColorBalanceReadonly));
        }
    }

    public double Contrast
    {
        get => ContrastValue;
        set
        {
            // Exact floating-point equality decides whether to notify, so values that differ only
            // by rounding still count as a change.
            if (ContrastValue == value)
                return;
            ContrastValue = value;

            this.RaisePropertyChanged(nameof(Contrast));
            this.RaisePropertyChanged(nameof(ContrastReadonly));
        }
    }

    public double Hue
    {
        get => HueValue;
        set
        {
            if (HueValue == value)
                return;
            HueValue = value;

            this.RaisePropertyChanged(nameof(Hue));
            this.RaisePropertyChanged(nameof(HueReadonly));
        }
    }

    public double Saturation
    {
        get => SaturationValue;
        set
        {
            if (SaturationValue == value)
                return;
            SaturationValue = value;

            this.RaisePropertyChanged(nameof(Saturation));
            this.RaisePropertyChanged(nameof(SaturationReadonly));
        }
    }

    public double Brightness
    {
        get => BrightnessValue;
        set
        {
            if (BrightnessValue == value)
                return;
            BrightnessValue = value;

            this.RaisePropertyChanged(nameof(Brightness));
            this.RaisePropertyChanged(nameof(BrightnessReadonly));
        }
    }

    public ColorRGBW RGB
    {
        get => RgbValue;
        set
        {
            if (RgbValue == value)
                return;
            RgbValue = value;

            // A tint change is announced under four names, because RGBReadonly,
            // RGBAvaloniaColorReadonly and ColorRGBW all read RgbValue.
            this.RaisePropertyChanged(nameof(RGB));
            this.RaisePropertyChanged(nameof(RGBReadonly));
            this.RaisePropertyChanged(nameof(RGBAvaloniaColorReadonly));
            this.RaisePropertyChanged(nameof(ColorRGBW));
        }
    }

    public double RChannel
    {
        get => RChannelValue;
        set
        {
            if (RChannelValue == value)
                return;
            RChannelValue = value;

            this.RaisePropertyChanged(nameof(RChannel));
            this.RaisePropertyChanged(nameof(RChannelReadonly));
        }
    }

    public double GChannel
    {
        get => GChannelValue;
        set
        {
            if (GChannelValue == value)
                return;
            GChannelValue = value;

            this.RaisePropertyChanged(nameof(GChannel));
            this.RaisePropertyChanged(nameof(GChannelReadonly));
        }
    }

    public double BChannel
    {
        get => BChannelValue;
        set
        {
            if (BChannelValue == value)
                return;
            BChannelValue = value;

            this.RaisePropertyChanged(nameof(BChannel));
            this.RaisePropertyChanged(nameof(BChannelReadonly));
        }
    }

    public int ColorBalanceIndex
    {
        get => ColorBalanceIndexValue;
        set
        {
            if (ColorBalanceIndexValue == value)
                return;
            ColorBalanceIndexValue = value;

            this.RaisePropertyChanged(nameof(ColorBalanceIndex));
            this.RaisePropertyChanged(nameof(ColorBalanceIndexReadonly));
            // Also raised because the ColorBalance getter resolves its preset from this index.
            this.RaisePropertyChanged(nameof(ColorBalance));
        }
    }

    public bool CanBeIgnored
    {
        get
        {
            // Only these six flags are consulted; ApplyColorBalance is not part of the test, so
            // the result is true whenever all six are off.
            if (ApplyContrast || ApplyHue || ApplyRGB || ApplySaturation || ApplyBrightness || ApplyColorChannel)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Applies enabled steps in this order: contrast, hue, saturation, brightness, RGB tint, the
    /// three channel gains, then color balance. Each step reads what the previous one wrote, so
    /// reordering changes results. Contrast, hue and saturation are scaled by 255 because their
    /// helpers work on a 0..255 scale where 127.5 is neutral; a stored 0.5 becomes 127.5.
    /// </summary>
    public void ApplyAdjustments(List<PixelGroup> aLpList)
    {
        if (ApplyContrast)
            ApplyContrastOn(Contrast * 255, aLpList);
        if (ApplyHue)
            ApplyHueOn(Hue * 255, aLpList);
        if (ApplySaturation)
            ApplySaturationOn(Saturation * 255, aLpList);
        if (ApplyBrightness)
            AdjustBrightness(Brightness, aLpList);
        if (ApplyRGB)
            TintByColorBrightness(RGB, aLpList);
        if (ApplyColorChannel)
        {
            // Gains are applied one channel at a time, red, green, blue, each pass walking every
            // pixel of every group.
            ApplyRChannelOn(RChannel, ref aLpList);
            ApplyGChannelOn(GChannel, ref aLpList);
            ApplyBChannelOn(BChannel, ref aLpList);
        }
        if (ApplyColorBalance)
            ApplyColorBalanceOn(aLpList);
    }

    private void ApplyColorBalanceOn(List<PixelGroup> aLpList)
    {
        ColorBalancePreset cb;
        // The preset is resolved from the WESingletons registry under the key "VideoColorBalance"
        // and cast to ColorBalanceCollection.
        var registry = ApplicationController.GetInstance().Context.WESingletons;
        var balances = (ColorBalanceCollection)registry.Get("VideoColorBalance");
        cb = null;
        // An index outside the collection's item count leaves cb null, and the method returns
        // without touching any pixel.
        if (Arrays.IsInArrayRange(ColorBalanceIndex, balances.Items.Count))
            cb = balances.Items[ColorBalanceIndex];
        if (cb == null)
            return;

        foreach (var lp in aLpList)
        {
            var rgbList = lp.GetRGBWList();
            for (int j = 0; j < rgbList.Length; j++)
                cb.ApplyColorBalance(ref rgbList[j]);
        }
    }

    /// <summary>
    /// Scales each blue byte by the gain: normalise to 0..1, multiply, clamp to 0..1, truncate back
    /// to a byte. Example: B 200 with gain 1.5 gives 0.784 * 1.5 = 1.18, clamped to 1 and stored as
    /// 255; with gain 0.5 it lands at roughly 100 after truncation. A gain of 1 leaves the byte as
    /// it was.
    /// </summary>
    private void ApplyBChannelOn(double aBChannel, ref List<PixelGroup> aLpList)
    {
        double v;

        foreach (var lp in aLpList)
        {
            var rgbList = lp.GetRGBWList();

            for (int j = 0; j < rgbList.Length; j++)
            {
                v = rgbList[j].B / 255.0;
                v *= aBChannel;

                if (v < 0)
                    v = 0;
                else if (v > 1)
                    v = 1;

                rgbList[j].B = (byte)(v * 255);
            }
        }
    }

    /// <summary>
    /// Same scale, clamp and truncate sequence as the blue gain, applied to the green byte of every
    /// element.
    /// </summary>
    private void ApplyGChannelOn(double aGChannel, ref List<PixelGroup> aLpList)
    {
        double v;

        foreach (var lp in aLpList)
        {
            var rgbList = lp.GetRGBWList();

            for (int j = 0; j < rgbList.Length; j++)
            {
                v = rgbList[j].G / 255.0;
                v *= aGChannel;

                if (v < 0)
                    v = 0;
                else if (v > 1)
                    v = 1;

                rgbList[j].G = (byte)(v * 255);
            }
        }
    }

    /// <summary>
    /// Same scale, clamp and truncate sequence, applied to the red byte of every element.
    /// </summary>
    private void ApplyRChannelOn(double aRChannel, ref List<PixelGroup> aLpList)
    {
        double v;

        foreach (var lp in aLpList)
        {
            var rgbList = lp.GetRGBWList();

            for (int j = 0; j < rgbList.Length; j++)
            {
                v = rgbList[j].R / 255.0;
                v *= aRChannel;

                if (v < 0)
                    v = 0;
                else if (v > 1)
                    v = 1;

                rgbList[j].R = (byte)(v * 255);
            }
        }

        Console.WriteLine(aRChannel);
    }

    /// <summary>
    /// Turns the 0..255 input into a multiplier around mid-gray: factor = 0.25 + (aContrast /
    /// 127.5)^2 * 0.75. An input of 127.5 (stored 0.5) gives 1 and leaves channels about unchanged;
    /// 0 gives 0.25, pulling every channel toward 127.5; 255 gives 3.25.
    /// </summary>
    private void ApplyContrastOn(double aContrast, List<PixelGroup> aLpList)
    {
        double factor = 0.25 + Math.Pow(aContrast / 127.5, 2) * 0.75;
        double re, ga, be, wh;

        foreach (var lp in aLpList)
        {
            var list = lp.GetRGBWList();

            for (int i = 0; i < list.Length; i++)
            {
                re = list[i].R;
                // Each channel is centred on 0.5, scaled, shifted back, multiplied by 255 and
                // truncated to int before clamping. Example with factor 3.25: 200 gives ((0.784 -
                // 0.5) * 3.25 + 0.5) * 255 = 363, clamped to 255, and 100 gives 38.
                re = (int)(((re / 255.0 - 0.5) * factor + 0.5) * 255.0);
                if (re < 0)
                    re = 0;
                else if (re > 255)
                    re = 255;
                list[i].R = (byte)re;

                ga = list[i].G;
                ga = (int)(((ga / 255.0 - 0.5) * factor + 0.5) * 255.0);
                if (ga < 0)
                    ga = 0;
                else if (ga > 255)
                    ga = 255;
                list[i].G = (byte)ga;

                be = list[i].B;
                be = (int)(((be / 255.0 - 0.5) * factor + 0.5) * 255.0);
                if (be < 0)
                    be = 0;
                else if (be > 255)
                    be = 255;
                list[i].B = (byte)be;

                // W gets the same contrast curve as the color channels; alpha is left alone.
                wh = list[i].W;
                wh = (int)(((wh / 255.0 - 0.5) * factor + 0.5) * 255.0);
                if (wh < 0)
                    wh = 0;
                else if (wh > 255)
                    wh = 255;
                list[i].W = (byte)wh;
            }
        }
    }

    /// <summary>
    /// Rotates each pixel's hue and rebuilds R, G and B with the HSL-to-RGB formula. shift = aHue /
    /// 255 - 0.5, so a stored Hue of 0.5 means no rotation and 0 or 1 rotate by half a turn in
    /// either direction. W and alpha are not changed.
    /// </summary>
    private void ApplyHueOn(double aHue, List<PixelGroup> aLpList)
    {
        float shift = (float)(aHue / 255.0 - 0.5);
        float hue = 0f, saturation = 0f, lightness = 0f;
        var shifted = new float[3];
        var channels = new float[3];

        foreach (var lp in aLpList)
        {
            var list = lp.GetRGBWList();

            for (int j = 0; j < list.Length; j++)
            {
                list[j].ToHSB(out hue, out saturation, out lightness);
                // The hue is divided by 360 to express it in turns (0..1), which the shift and the
                // third-of-a-turn offsets below assume.
                hue /= 360f;

                // q and p are the upper and lower channel levels of the conversion; for lightness
                // 0.5 and saturation 1, q is 1 and p is 0, giving a fully saturated color.
                float q = lightness <= 0.5f ? lightness * (1f + saturation) : lightness + saturation - lightness * saturation;
                float p = 2f * lightness - q;
                float h = hue + shift;

                // Red, green and blue sample the hue at +1/3, 0 and -1/3 turn. With hue in 0..1
                // and shift in -0.5..0.5, every sample lies between about -0.83 and 1.83, so the
                // single add or subtract below always brings it into 0..1.
                shifted[0] = h + 0.33333334f;
                shifted[1] = h;
                shifted[2] = h - 0.33333334f;

                for (int c = 0; c < 3; c++)
                {
                    if (shifted[c] < 0f)
                        shifted[c]++;
                    if (shifted[c] > 1f)
                        shifted[c]--;

                    // Piecewise ramp: rising from p to q over the first sixth of a turn, q up to
                    // one half, falling back to p until two thirds, then p. Example: a sample of
                    // 0.25 yields q and a sample of 0.75 yields p.
                    if (6f * shifted[c] < 1f)
                        channels[c] = p + (q - p) * shifted[c] * 6f;
                    else if (2f * shifted[c] < 1f)
                        channels[c] = q;
                    else if (3f * shifted[c] < 2f)
                        channels[c] = p + (q - p) * (0.6666667f - shifted[c]) * 6f;
                    else
                        channels[c] = p;
                }

                // The channel levels stay within 0..1 when p and q do, and the byte cast
                // truncates, so 0.999 becomes 254.
                list[j].R = (byte)(channels[0] * 255f);
                list[j].G = (byte)(channels[1] * 255f);
                list[j].B = (byte)(channels[2] * 255f);
            }
        }
    }

    private void ApplySaturationOn(double aSaturation, List<PixelGroup> aLpList)
    {
        // keep weights the original channel and blend weights the gray average. A stored 0.5 gives
        // keep 1 (unchanged), 0 gives keep 0 (pure gray), and 1 gives keep 4 and blend -3, pushing
        // channels away from gray before clamping.
        float keep = (float)Math.Pow(aSaturation / 127.5, 2);
        float blend = 1f - keep;
        float r, g, b, w, gray;

        foreach (var lp in aLpList)
        {
            var list = lp.GetRGBWList();

            for (int i = 0; i < list.Length; i++)
            {
                r = list[i].R / 255f;
                g = list[i].G / 255f;
                b = list[i].B / 255f;
                w = list[i].W / 255f;
                // Gray averages only R, G and B, yet W is blended toward the same gray below.
                // Example with keep 4: R 0.8, G 0.2, B 0.2 give gray 0.4, so R becomes 3.2 - 1.2 =
                // 2 (clamped to 1) and G becomes 0.8 - 1.2 = -0.4 (clamped to 0).
                gray = (r + g + b) / 3f;

                r = r * keep + gray * blend;
                if (r < 0)
                    r = 0f;
                else if (r > 1)
                    r = 1f;
                list[i].R = (byte)(r * 255f);

                g = g * keep + gray * blend;
                if (g < 0)
                    g = 0f;
                else if (g > 1)
                    g = 1f;
                list[i].G = (byte)(g * 255.0);

                b = b * keep + gray * blend;
                if (b < 0)
                    b = 0f;
                else if (b > 1)
                    b = 1f;
                list[i].B = (byte)(b * 255.0);

                w = w * keep + gray * blend;
                if (w < 0)
                    w = 0f;
                else if (w > 1)
                    w = 1f;
                list[i].W = (byte)(w * 255.0);
            }
        }
    }

    public static void AdjustBrightness(double aBrightness, List<PixelGroup> aLpList)
    {
        // The factor is passed to PutToRange with bounds 0 and 1 before use, so each product stays
        // within the original byte; each result is truncated, so 200 at 0.5 gives 100. Alpha is
        // not changed.
        MathUtils.PutToRange(ref aBrightness, 0.0, 1.0);

        foreach (var lp in aLpList)
        {
            var list = lp.GetRGBWList();

            for (int i = 0; i < list.Length; i++)
            {
                list[i].R = (byte)(list[i].R * aBrightness);
                list[i].G = (byte)(list[i].G * aBrightness);
                list[i].B = (byte)(list[i].B * aBrightness);
                list[i].W = (byte)(list[i].W * aBrightness);
            }
        }
    }

    /// <summary>
    /// Replaces each pixel with the tint scaled by the pixel's strongest byte among R, G, B and W;
    /// pixels with alpha 0 are skipped. Example: pixel (100, 50, 0, 0) with tint (255, 0, 128, 0)
    /// becomes (100, 0, 50, 0), since 128 / 255 * 100 = 50.2 truncates.
    /// </summary>
    public static void TintByColor(ColorRGBW aColor, List<PixelGroup> aLpList)
    {
        double r = aColor.R / 255.0;
        double g = aColor.G / 255.0;
        double b = aColor.B / 255.0;
        double w = aColor.W / 255.0;

        foreach (var lp in aLpList)
        {
            var rgbList = lp.GetRGBWList();

            for (int j = 0; j < rgbList.Length; j++)
            {
                var pixel = rgbList[j];
                if (pixel.A == 0)
                    continue;

                byte maxColor = new[] { pixel.R, pixel.G, pixel.B, pixel.W }.Max();
                rgbList[j].Set((byte)(maxColor * r), (byte)(maxColor * g), (byte)(maxColor * b), (byte)(maxColor * w));
            }
        }
    }

    /// <summary>
    /// Gives the same mapping as TintByColor, but takes the maximum on normalised values and
    /// multiplies back by 255, truncating once on the final product.
    /// </summary>
    public static void TintByColorMax(ColorRGBW aColor, List<PixelGroup> aLpList)
    {
        double r = aColor.R / 255.0;
        double g = aColor.G / 255.0;
        double b = aColor.B / 255.0;
        double w = aColor.W / 255.0;

        foreach (var lp in aLpList)
        {
            var rgbList = lp.GetRGBWList();

            for (int j = 0; j < rgbList.Length; j++)
            {
                var pixel = rgbList[j];
                if (pixel.A == 0)
                    continue;

                double max = Math.Max(Math.Max(pixel.R / 255.0, pixel.G / 255.0), Math.Max(pixel.B / 255.0, pixel.W / 255.0));
                double k = max * r;
                double kg = max * g;
                double kb = max * b;
                double kk = max * w;

                rgbList[j].Set((byte)(k * 255), (byte)(kg * 255), (byte)(kb * 255), (byte)(kk * 255));
            }
        }
    }

    /// <summary>
    /// The tint used by the pixel-group ApplyAdjustments. It works like TintByColorMax and also
    /// computes a fifth value from pixel alpha times tint alpha, both as fractions, so a tint alpha
    /// of 255 keeps the pixel's alpha.
    /// </summary>
    public static void TintByColorBrightness(ColorRGBW aColor, List<PixelGroup> aLpList)
    {
        double r = aColor.R / 255.0;
        double g = aColor.G / 255.0;
        double b = aColor.B / 255.0;
        double w = aColor.W / 255.0;
        double a = aColor.A / 255.0;

        foreach (var lp in aLpList)
        {
            var rgbList = lp.GetRGBWList();

            for (int j = 0; j < rgbList.Length; j++)
            {
                var pixel = rgbList[j];
                if (pixel.A == 0)
                    continue;

                double max = Math.Max(Math.Max(pixel.R / 255.0, pixel.G / 255.0), Math.Max(pixel.B / 255.0, pixel.W / 255.0));
                double k = max * r;
                double kg = max * g;
                double kb = max * b;
                double kk = max * w;
                double ka = pixel.A / 255.0 * a;

                // Each product is truncated to int and clamped to 0..255 before the byte cast.
                rgbList[j].Set(
                    (byte)Math.Clamp((int)(k * 255), 0, 255),
                    (byte)Math.Clamp((int)(kg * 255), 0, 255),
                    (byte)Math.Clamp((int)(kb * 255), 0, 255),
                    (byte)Math.Clamp((int)(kk * 255), 0, 255),
                    (byte)Math.Clamp((int)(ka * 255), 0, 255));
            }
        }
    }

    /// <summary>
    /// Array counterpart of the list overload, running the same steps in the same order except that
    /// it has no color-balance step. Its RGB step uses the TintByColorMax array overload, which
    /// processes every element regardless of alpha and leaves alpha as it was.
    /// </summary>
    public void ApplyAdjustments(ref ColorRGBW[,] aPixels)
    {
        if (ApplyContrast)
            ApplyContrastOn(Contrast * 255, ref aPixels);
        if (ApplyHue)
            ApplyHueOn(Hue * 255, ref aPixels);
        if (ApplySaturation)
            ApplySaturationOn(Saturation * 255, ref aPixels);
        if (ApplyBrightness)
            AdjustBrightness(Brightness, ref aPixels);
        if (ApplyRGB)
            TintByColorMax(RGB, ref aPixels);
        if (ApplyColorChannel)
        {
            ApplyRChannelOn(RChannel, ref aPixels);
            ApplyGChannelOn(GChannel, ref aPixels);
            ApplyBChannelOn(BChannel, ref aPixels);
        }
    }

    private void ApplyBChannelOn(double aBChannel, ref ColorRGBW[,] aPixels)
    {
        double v;
        // Dimension 0 is walked as x and dimension 1 as y; every element is visited once.
        int width = aPixels.GetLength(0);
        int height = aPixels.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                v = aPixels[x, y].B / 255.0;
                v *= aBChannel;

                if (v < 0)
                    v = 0;
                else if (v > 1)
                    v = 1;

                aPixels[x, y].B = (byte)(v * 255);
            }
        }
    }

    /// <summary>
    /// Green gain on the array: normalise, multiply, clamp to 0..1, truncate back to a byte.
    /// </summary>
    private void ApplyGChannelOn(double aGChannel, ref ColorRGBW[,] aPixels)
    {
        double v;
        int width = aPixels.GetLength(0);
        int height = aPixels.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                v = aPixels[x, y].G / 255.0;
                v *= aGChannel;

                if (v < 0)
                    v = 0;
                else if (v > 1)
                    v = 1;

                aPixels[x, y].G = (byte)(v * 255);
            }
        }
    }

    /// <summary>
    /// Red gain on the array, following the same sequence as the green and blue versions.
    /// </summary>
    private void ApplyRChannelOn(double aRChannel, ref ColorRGBW[,] aPixels)
    {
        double v;
        int width = aPixels.GetLength(0);
        int height = aPixels.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                v = aPixels[x, y].R / 255.0;
                v *= aRChannel;

                if (v < 0)
                    v = 0;
                else if (v > 1)
                    v = 1;

                aPixels[x, y].R = (byte)(v * 255);
            }
        }
    }

    private void ApplyContrastOn(double aContrast, ref ColorRGBW[,] aPixels)
    {
        double re, ga, be, wh;
        // Same contrast factor as the list version: a stored 0.5 arrives as 127.5 and yields 1.
        double factor = 0.25 + Math.Pow(aContrast / 127.5, 2) * 0.75;
        int width = aPixels.GetLength(0);
        int height = aPixels.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                re = aPixels[x, y].R;
                re = (int)(((re / 255.0 - 0.5) * factor + 0.5) * 255.0);
                if (re < 0)
                    re = 0;
                else if (re > 255)
                    re = 255;
                aPixels[x, y].R = (byte)re;

                ga = aPixels[x, y].G;
                ga = (int)(((ga / 255.0 - 0.5) * factor + 0.5) * 255.0);
                if (ga < 0)
                    ga = 0;
                else if (ga > 255)
                    ga = 255;
                aPixels[x, y].G = (byte)ga;

                be = aPixels[x, y].B;
                be = (int)(((be / 255.0 - 0.5) * factor + 0.5) * 255.0);
                if (be < 0)
                    be = 0;
                else if (be > 255)
                    be = 255;
                aPixels[x, y].B = (byte)be;

                wh = aPixels[x, y].W;
                wh = (int)(((wh / 255.0 - 0.5) * factor + 0.5) * 255.0);
                if (wh < 0)
                    wh = 0;
                else if (wh > 255)
                    wh = 255;
                aPixels[x, y].W = (byte)wh;
            }
        }
    }

    /// <summary>
    /// Takes hue, saturation and lightness from System.Drawing.Color, where GetHue is in degrees
    /// and GetSaturation and GetBrightness are the HSL saturation and lightness. It then applies
    /// the same rotation and rebuild as the list version.
    /// </summary>
    private void ApplyHueOn(double aHue, ref ColorRGBW[,] aPixels)
    {
        double shift = aHue / 255.0 - 0.5;
        int width = aPixels.GetLength(0);
        int height = aPixels.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                var drawingColor = aPixels[x, y].ToDrawingColor();
                double saturation = drawingColor.GetSaturation();
                double lightness = drawingColor.GetBrightness();
                double hue = drawingColor.GetHue() / 360.0;

                double q = lightness <= 0.5 ? lightness * (1.0 + saturation) : lightness + saturation - lightness * saturation;
                double p = 2.0 * lightness - q;
                double h = hue + shift;

                // Here the sample and channel arrays are allocated for each pixel; the single wrap
                // below is enough for the same range reason as in the list version.
                var shifted = new double[] { h + 1.0 / 3.0, h, h - 1.0 / 3.0 };
                var channels = new double[3];

                for (int c = 0; c < 3; c++)
                {
                    if (shifted[c] < 0)
                        shifted[c]++;
                    if (shifted[c] > 1)
                        shifted[c]--;

                    if (6.0 * shifted[c] < 1.0)
                        channels[c] = p + (q - p) * shifted[c] * 6.0;
                    else if (2.0 * shifted[c] < 1.0)
                        channels[c] = q;
                    else if (3.0 * shifted[c] < 2.0)
                        channels[c] = p + (q - p) * (2.0 / 3.0 - shifted[c]) * 6.0;
                    else
                        channels[c] = p;
                }

                aPixels[x, y].R = (byte)(channels[0] * 255);
                aPixels[x, y].G = (byte)(channels[1] * 255);
                aPixels[x, y].B = (byte)(channels[2] * 255);
            }
        }
    }

    /// <summary>
    /// Unlike the list version, W is neither read nor changed; only R, G and B move toward or away
    /// from their gray average.
    /// </summary>
    private void ApplySaturationOn(double aSaturation, ref ColorRGBW[,] aPixels)
    {
        double r, g, b, gray;
        double keep = Math.Pow(aSaturation / 127.5, 2);
        double blend = 1.0 - keep;
        int width = aPixels.GetLength(0);
        int height = aPixels.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                r = aPixels[x, y].R / 255.0;
                g = aPixels[x, y].G / 255.0;
                b = aPixels[x, y].B / 255.0;
                gray = (r + g + b) / 3.0;

                r = r * keep + gray * blend;
                if (r < 0)
                    r = 0;
                else if (r > 1)
                    r = 1;
                aPixels[x, y].R = (byte)(r * 255);

                g = g * keep + gray * blend;
                if (g < 0)
                    g = 0;
                else if (g > 1)
                    g = 1;
                aPixels[x, y].G = (byte)(g * 255);

                b = b * keep + gray * blend;
                if (b < 0)
                    b = 0;
                else if (b > 1)
                    b = 1;
                aPixels[x, y].B = (byte)(b * 255);
            }
        }
    }

    /// <summary>
    /// The factor itself is not bounded; each channel result is clamped to 0..1 instead. A factor
    /// of 2 therefore turns 100 into about 200 and 200 into 255.
    /// </summary>
    private void AdjustBrightness(double aBrightness, ref ColorRGBW[,] aPixels)
    {
        double r, g, b, w;
        int width = aPixels.GetLength(0);
        int height = aPixels.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                r = aPixels[x, y].R / 255.0;
                g = aPixels[x, y].G / 255.0;
                b = aPixels[x, y].B / 255.0;
                w = aPixels[x, y].W / 255.0;

                r *= aBrightness;
                if (r < 0)
                    r = 0;
                else if (r > 1)
                    r = 1;
                aPixels[x, y].R = (byte)(r * 255);

                g *= aBrightness;
                if (g < 0)
                    g = 0;
                else if (g > 1)
                    g = 1;
                aPixels[x, y].G = (byte)(g * 255);

                b *= aBrightness;
                if (b < 0)
                    b = 0;
                else if (b > 1)
                    b = 1;
                aPixels[x, y].B = (byte)(b * 255);

                w *= aBrightness;
                if (w < 0)
                    w = 0;
                else if (w > 1)
                    w = 1;
                aPixels[x, y].W = (byte)(w * 255);
            }
        }
    }

    /// <summary>
    /// Tints by the strongest of R, G, B and W for every element. The tint bytes act as fractions
    /// of 255, so a white tint sets all four channels of each pixel to that pixel's maximum.
    /// </summary>
    private void TintByColorMax(ColorRGBW aColor, ref ColorRGBW[,] aPixels)
    {
        double r = aColor.R / 255.0;
        double g = aColor.G / 255.0;
        double b = aColor.B / 255.0;
        double w = aColor.W / 255.0;
        int width = aPixels.GetLength(0);
        int height = aPixels.GetLength(1);

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                double max = Math.Max(
                    Math.Max(aPixels[x, y].R / 255.0, aPixels[x, y].G / 255.0),
                    Math.Max(aPixels[x, y].B / 255.0, aPixels[x, y].W / 255.0));

                aPixels[x, y].R = (byte)(max * r * 255);
                aPixels[x, y].G = (byte)(max * g * 255);
                aPixels[x, y].B = (byte)(max * b * 255);
                aPixels[x, y].W = (byte)(max * w * 255);
            }
        }
    }

    /// <summary>
    /// Folds every flag and value into one number in this fixed order, as hash * 31 + field hash
    /// starting from 19; reordering lines or adding fields changes every hash. Values count even
    /// when their flag is off, so moving a disabled slider still changes the result. Under C#'s
    /// default unchecked arithmetic the multiplications wrap on overflow.
    /// </summary>
    public long ComputeSettingsHash()
    {
        long hash = 19L;
        hash = hash * 31L + CrcHelper.GetHash(ApplyContrast);
        hash = hash * 31L + CrcHelper.GetHash(ApplyHue);
        hash = hash * 31L + CrcHelper.GetHash(ApplyRGB);
        hash = hash * 31L + CrcHelper.GetHash(ApplySaturation);
        hash = hash * 31L + CrcHelper.GetHash(ApplyBrightness);
        hash = hash * 31L + CrcHelper.GetHash(ApplyColorChannel);
        hash = hash * 31L + CrcHelper.GetHash(ApplyColorBalance);
        hash = hash * 31L + CrcHelper.GetHash(Contrast);
        hash = hash * 31L + CrcHelper.GetHash(Hue);
        hash = hash * 31L + CrcHelper.GetHash(Saturation);
        hash = hash * 31L + CrcHelper.GetHash(Brightness);
        hash = hash * 31L + CrcHelper.GetHash(RGB);
        hash = hash * 31L + CrcHelper.GetHash(RChannel);
        hash = hash * 31L + CrcHelper.GetHash(GChannel);
        hash = hash * 31L + CrcHelper.GetHash(BChannel);
        hash = hash * 31L + CrcHelper.GetHash(ColorBalanceIndex);
        return hash;
    }

    /// <summary>
    /// Brightness is written under the element names ApplyLightness and Lightness, matching the
    /// names LoadFromXml reads. The tint goes through SaveRGBWColor, and every other value is
    /// written as its ToString() text.
    /// </summary>
    public void SaveToXml(XmlSaveFile aXmlFile, XmlElement aElement)
    {
        var doc = aXmlFile.XmlDoc;

        XmlUtils.AppendElement(doc, aElement, "ApplyContrast", ApplyContrast.ToString());
        XmlUtils.AppendElement(doc, aElement, "Contrast", Contrast.ToString());
        XmlUtils.AppendElement(doc, aElement, "ApplyHue", ApplyHue.ToString());
        XmlUtils.AppendElement(doc, aElement, "Hue", Hue.ToString());
        XmlUtils.AppendElement(doc, aElement, "ApplySaturation", ApplySaturation.ToString());
        XmlUtils.AppendElement(doc, aElement, "Saturation", Saturation.ToString());
        XmlUtils.AppendElement(doc, aElement, "ApplyLightness", ApplyBrightness.ToString());
        XmlUtils.AppendElement(doc, aElement, "Lightness", Brightness.ToString());
        XmlUtils.AppendElement(doc, aElement, "ApplyRGB", ApplyRGB.ToString());
        XmlUtils.SaveRGBWColor(doc, aElement, "RGB", RGB);
        XmlUtils.AppendElement(doc, aElement, "ApplyColorChannel", ApplyColorChannel.ToString());
        XmlUtils.AppendElement(doc, aElement, "RChannel", RChannel.ToString());
        XmlUtils.AppendElement(doc, aElement, "GChannel", GChannel.ToString());
        XmlUtils.AppendElement(doc, aElement, "BChannel", BChannel.ToString());

        // The index is written only when color balance is enabled, and as ColorBalanceIndex - 1;
        // LoadFromXml adds one back and re-enables the flag. For example, index 3 is saved as 2
        // and read back as 3.
        if (ApplyColorBalance)
            XmlUtils.AppendElement(doc, aElement, "ColorBalanceIndex", (ColorBalanceIndex - 1).ToString());
    }

    /// <summary>
    /// Resets to defaults first, so any element missing from the node keeps its neutral value. Each
    /// child is matched by name and stored through the property setter, which raises notifications.
    /// Doubles are read with bounds 0 and 1, and the method returns true at its end.
    /// </summary>
    public bool LoadFromXml(XmlLoadFile aXmlFile, XmlNode aNode)
    {
        ResetToDefaults();

        foreach (XmlNode node in aNode.ChildNodes)
        {
            if (node.Name == "ApplyContrast")
            {
                bool applyContrast = false;
                XmlUtils.TryToLoadBool(node, "ApplyContrast", ref applyContrast);
                ApplyContrast = applyContrast;
            }
            if (node.Name == "Contrast")
            {
                double contrast = 0;
                XmlUtils.TryToLoadDouble(node, "Contrast", 0, 1, ref contrast);
                Contrast = contrast;
            }
            if (node.Name == "ApplyHue")
            {
                bool applyHue = false;
                XmlUtils.TryToLoadBool(node, "ApplyHue", ref applyHue);
                ApplyHue = applyHue;
            }
            if (node.Name == "Hue")
            {
                double hue = 0;
                XmlUtils.TryToLoadDouble(node, "Hue", 0, 1, ref hue);
                Hue = hue;
            }
            if (node.Name == "ApplySaturation")
            {
                bool applySaturation = false;
                XmlUtils.TryToLoadBool(node, "ApplySaturation", ref applySaturation);
                ApplySaturation = applySaturation;
            }
            if (node.Name == "Saturation")
            {
                double saturation = 0;
                XmlUtils.TryToLoadDouble(node, "Saturation", 0, 1, ref saturation);
                Saturation = saturation;
            }
            if (node.Name == "ApplyLightness")
            {
                bool applyLightness = false;
                XmlUtils.TryToLoadBool(node, "ApplyLightness", ref applyLightness);
                ApplyBrightness = applyLightness;
            }
            if (node.Name == "Lightness")
            {
                double lightness = 0;
                XmlUtils.TryToLoadDouble(node, "Lightness", 0, 1, ref lightness);
                Brightness = lightness;
            }
            if (node.Name == "ApplyRGB")
            {
                bool applyRgb = false;
                XmlUtils.TryToLoadBool(node, "ApplyRGB", ref applyRgb);
                ApplyRGB = applyRgb;
            }
            if (node.Name == "RGB")
            {
                ColorRGBW rgb = ColorRGBWs.White;
                XmlUtils.TryToLoadRGBWColor(node, "RGB", ref rgb);
                RGB = rgb;
            }
            if (node.Name == "ApplyColorChannel")
            {
                bool applyColorChannel = false;
                XmlUtils.TryToLoadBool(node, "ApplyColorChannel", ref applyColorChannel);
                ApplyColorChannel = applyColorChannel;
            }
            if (node.Name == "RChannel")
            {
                double rChannel = 0;
                XmlUtils.TryToLoadDouble(node, "RChannel", 0, 1, ref rChannel);
                RChannel = rChannel;
            }
            if (node.Name == "GChannel")
            {
                double gChannel = 0;
                XmlUtils.TryToLoadDouble(node, "GChannel", 0, 1, ref gChannel);
                GChannel = gChannel;
            }
            if (node.Name == "BChannel")
            {
                double bChannel = 0;
                XmlUtils.TryToLoadDouble(node, "BChannel", 0, 1, ref bChannel);
                BChannel = bChannel;
            }

            // Runs for every child node, not only for one named ColorBalanceIndex. Whenever
            // TryToLoadInt reports success, color balance is switched on and the loaded value plus
            // one becomes the index.
            int balanceIndex = -1;
            if (XmlUtils.TryToLoadInt(node, "ColorBalanceIndex", -1, int.MaxValue, -1, ref balanceIndex))
            {
                ApplyColorBalance = true;
                ColorBalanceIndex = balanceIndex + 1;
            }
        }

        return true;
    }

    public void ResetToDefaults()
    {
        // The defaults are the neutral value for each step, and writing through the setters
        // notifies bindings of every value that changes.
        ApplyContrast = false;
        Contrast = 0.5;
        ApplyHue = false;
        Hue = 0.5;
        ApplySaturation = false;
        Saturation = 0.5;
        ApplyBrightness = false;
        Brightness = 1;
        ApplyRGB = false;
        RGB = ColorRGBWs.White;
        ApplyColorChannel = false;
        RChannel = 1;
        GChannel = 1;
        BChannel = 1;
        ApplyColorBalance = false;
        ColorBalanceIndex = 0;
    }

    public void CopyFrom(ColorAdjustment aOther)
    {
        // Copies through the property setters, so bindings see each change; the channel gains are
        // assigned before their enable flag.
        ApplyContrast = aOther.ApplyContrast;
        Contrast = aOther.Contrast;
        ApplyHue = aOther.ApplyHue;
        Hue = aOther.Hue;
        ApplySaturation = aOther.ApplySaturation;
        Saturation = aOther.Saturation;
        ApplyBrightness = aOther.ApplyBrightness;
        Brightness = aOther.Brightness;
        ApplyRGB = aOther.ApplyRGB;
        RGB = aOther.RGB;
        RChannel = aOther.RChannel;
        BChannel = aOther.BChannel;
        GChannel = aOther.GChannel;
        ApplyColorChannel = aOther.ApplyColorChannel;
        ApplyColorBalance = aOther.ApplyColorBalance;
        ColorBalanceIndex = aOther.ColorBalanceIndex;
    }

    public ColorAdjustment Clone()
    {
        // Starts from a default instance, then overwrites its backing fields directly, so no
        // notifications are raised for the copied values.
        var clone = new ColorAdjustment();
        clone.ApplyContrastFlag = ApplyContrastFlag;
        clone.ContrastValue = ContrastValue;
        clone.ApplyHueFlag = ApplyHueFlag;
        clone.HueValue = HueValue;
        clone.ApplySaturationFlag = ApplySaturationFlag;
        clone.SaturationValue = SaturationValue;
        clone.ApplyBrightnessFlag = ApplyBrightnessFlag;
        clone.BrightnessValue = BrightnessValue;
        clone.ApplyRgbFlag = ApplyRgbFlag;
        clone.RgbValue = RgbValue;
        clone.RChannelValue = RChannelValue;
        clone.BChannelValue = BChannelValue;
        clone.GChannelValue = GChannelValue;
        clone.ApplyColorChannelFlag = ApplyColorChannelFlag;
        clone.ApplyColorBalanceFlag = ApplyColorBalanceFlag;
        clone.ColorBalanceIndexValue = ColorBalanceIndexValue;
        return clone;
    }

    public void MergeFrom(ColorAdjustment aOther)
    {
        // Folds another adjustment into this one by writing backing fields, so no notifications
        // are raised. Contrast, brightness and the channel gains multiply when both sides are
        // enabled and are taken over when only the other side is. Example: contrast 0.5 merged
        // with 0.8 gives 0.4.
        if (aOther.ApplyContrastFlag && ApplyContrastFlag)
        {
            ContrastValue *= aOther.ContrastValue;
        }
        else if (aOther.ApplyContrastFlag)
        {
            ApplyContrastFlag = true;
            ContrastValue = aOther.ContrastValue;
        }

        // Hue, tint and color balance are replaced by the other's values whenever the other
        // enables them; a disabled setting on the other side leaves this side as it was.
        if (aOther.ApplyHueFlag)
        {
            ApplyHueFlag = true;
            HueValue = aOther.HueValue;
        }

        if (aOther.ApplyRgbFlag)
        {
            ApplyRgbFlag = true;
            RgbValue = aOther.RgbValue;
        }

        if (aOther.ApplyBrightnessFlag && ApplyBrightnessFlag)
        {
            BrightnessValue *= aOther.BrightnessValue;
        }
        else if (aOther.ApplyBrightnessFlag)
        {
            ApplyBrightnessFlag = true;
            BrightnessValue = aOther.BrightnessValue;
        }

        if (aOther.ApplyColorChannelFlag && ApplyColorChannelFlag)
        {
            RChannelValue *= aOther.RChannelValue;
            GChannelValue *= aOther.GChannelValue;
            BChannelValue *= aOther.BChannelValue;
        }
        else if (aOther.ApplyColorChannelFlag)
        {
            ApplyColorChannelFlag = true;
            RChannelValue = aOther.RChannelValue;
            GChannelValue = aOther.GChannelValue;
            BChannelValue = aOther.BChannelValue;
        }

        if (aOther.ApplyColorBalanceFlag)
        {
            ApplyColorBalanceFlag = true;
            ColorBalanceIndexValue = aOther.ColorBalanceIndexValue;
        }
    }
}
