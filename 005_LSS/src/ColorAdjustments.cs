/*
 * Holds one set of color-correction settings, each an enable flag paired with a value, and applies
 * the enabled ones in place to colors. It works either on the arrays that a list of ColorSequence
 * hands out or on a two-dimensional ColorRGBW grid. Settable properties raise change notifications
 * for themselves and their read-only mirrors. Clone and MergeFrom write the public backing fields
 * directly and raise none. The constructor and LoadFromXml both reset to neutral defaults first.
 * Settings also go to and from XML, fold into a long hash, and copy or merge between instances;
 * the global alias names the type ColorAdjustment.
 */
global using ColorAdjustment = ColorAdjustments;
#nullable enable

using Avalonia.Data;
using CommunityToolkit.Mvvm.Input;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Xml;

/// <summary>
/// LoadFromXml reads contrast, hue, saturation, brightness and the channel factors in 0..1. The
/// list and grid pipelines rescale contrast, hue and saturation to 0..255 before use. The defaults
/// are chosen so that each step's factor is 1.
/// </summary>
public sealed class ColorAdjustments : ReactiveObject
{
    /// <summary>
    /// The backing fields are public. Writing them directly, as Clone and MergeFrom do, changes
    /// state without raising PropertyChanged, so bound views refresh only when the properties are
    /// used.
    /// </summary>
    public bool ContrastEnabled;
    public bool HueEnabled;
    public bool RgbEnabled;
    public bool SaturationEnabled;
    public bool BrightnessEnabled;
    public bool ColorChannelEnabled;
    public bool ColorBalanceEnabled;
    /// <summary>
    /// Neutral values are 0.5 for contrast, hue and saturation, and 1.0 for brightness and the
    /// three channel factors; see ResetToDefaults.
    /// </summary>
    public double ContrastValue;
    public double HueValue;
    public double SaturationValue;
    public double BrightnessValue;
    public double RChannelValue;
    public double GChannelValue;
    public double BChannelValue;
    /// <summary>
    /// Index into the color balance preset list. ModifyColorBalance checks it against the list
    /// length before use and skips the step when it is out of range.
    /// </summary>
    public int ColorBalanceIndexValue;
    /// <summary>
    /// Set here and set again by ResetToDefaults, which the constructor calls.
    /// </summary>
    public ColorRGBW RgbValue = ColorRGBWs.White;

    public ColorAdjustments()
    {
        ResetToDefaults();
    }

    /// <summary>
    /// Each Readonly getter mirrors an editable property over the same field. The setters raise
    /// both names, so a binding to either side sees the change.
    /// </summary>
    public bool ApplyContrastReadonly
    {
        get
        {
            return ContrastEnabled;
        }
    }

    public bool ApplyHueReadonly
    {
        get
        {
            return HueEnabled;
        }
    }

    public bool ApplyRGBReadonly
    {
        get
        {
            return RgbEnabled;
        }
    }

    public bool ApplySaturationReadonly
    {
        get
        {
            return SaturationEnabled;
        }
    }

    public bool ApplyBrightnessReadonly
    {
        get
        {
            return BrightnessEnabled;
        }
    }

    public bool ApplyColorChannelReadonly
    {
        get
        {
            return ColorChannelEnabled;
        }
    }

    public bool ApplyColorBalanceReadonly
    {
        get
        {
            return ColorBalanceEnabled;
        }
    }

    public double ContrastReadonly
    {
        get
        {
            return ContrastValue;
        }
    }

    public double HueReadonly
    {
        get
        {
            return HueValue;
        }
    }

    public double SaturationReadonly
    {
        get
        {
            return SaturationValue;
        }
    }

    public double BrightnessReadonly
    {
        get
        {
            return BrightnessValue;
        }
    }

    public ColorRGBW RGBReadonly
    {
        get
        {
            return RgbValue;
        }
    }

    /// <summary>
    /// Builds a new Avalonia color on every read from the alpha, red, green and blue bytes. The W
    /// component has no slot in it and is dropped.
    /// </summary>
    public Avalonia.Media.Color RGBAvaloniaColorReadonly
    {
        get
        {
            return new Avalonia.Media.Color(RgbValue.A, RgbValue.R, RgbValue.G, RgbValue.B);
        }
    }

    public ColorRGBW ColorRGBW
    {
        get
        {
            return RgbValue;
        }
    }

    public double RChannelReadonly
    {
        get
        {
            return RChannelValue;
        }
    }

    public double GChannelReadonly
    {
        get
        {
            return GChannelValue;
        }
    }

    public double BChannelReadonly
    {
        get
        {
            return BChannelValue;
        }
    }

    public int ColorBalanceIndexReadonly
    {
        get
        {
            return ColorBalanceIndexValue;
        }
    }

    public ColorBalancePreset ColorBalance
    {
        get
        {
            // Reads the preset straight from the context's VideoColorBalances with the stored
            // index and no range test. ModifyColorBalance instead looks presets up through
            // WESingletons and checks the range first.
            var balances = ApplicationHost.GetInstance().Context.VideoColorBalances;
            return balances.Items[ColorBalanceIndexValue];
        }
    }

    public bool ApplyContrast
    {
        get
        {
            return ContrastEnabled;
        }
        set
        {
            // Assigning an equal value returns early, so no notification fires. This keeps
            // CopyFrom and ResetToDefaults from announcing values that did not change.
            if (this.ContrastEnabled == value)
                return;
            this.ContrastEnabled = value;
            this.RaisePropertyChanged(nameof(ApplyContrast));
            this.RaisePropertyChanged(nameof(ApplyContrastReadonly));
        }
    }

    public bool ApplyHue
    {
        get
        {
            return HueEnabled;
        }
        set
        {
            if (this.HueEnabled == value)
                return;
            this.HueEnabled = value;
            this.RaisePropertyChanged(nameof(ApplyHue));
            this.RaisePropertyChanged(nameof(ApplyHueReadonly));
        }
    }

    public bool ApplyRGB
    {
        get
        {
            return RgbEnabled;
        }
        set
        {
            if (this.RgbEnabled == value)
                return;
            this.RgbEnabled = value;
            this.RaisePropertyChanged(nameof(ApplyRGB));
            this.RaisePropertyChanged(nameof(ApplyRGBReadonly));
        }
    }

    public bool ApplySaturation
    {
        get
        {
            return SaturationEnabled;
        }
        set
        {
            if (this.SaturationEnabled == value)
                return;
            this.SaturationEnabled = value;
            this.RaisePropertyChanged(nameof(ApplySaturation));
            this.RaisePropertyChanged(nameof(ApplySaturationReadonly));
        }
    }

    public bool ApplyBrightness
    {
        get
        {
            return BrightnessEnabled;
        }
        set
        {
            if (this.BrightnessEnabled == value)
                return;
            this.BrightnessEnabled = value;
            this.RaisePropertyChanged(nameof(ApplyBrightness));
            this.RaisePropertyChanged(nameof(ApplyBrightnessReadonly));
        }
    }

    public bool ApplyColorChannel
    {
        get
        {
            return ColorChannelEnabled;
        }
        set
        {
            if (this.ColorChannelEnabled == value)
                return;
            this.ColorChannelEnabled = value;
            this.RaisePropertyChanged(nameof(ApplyColorChannel));
            this.RaisePropertyChanged(nameof(ApplyColorChannelReadonly));
        }
    }

    public bool ApplyColorBalance
    {
        get
        {
            return ColorBalanceEnabled;
        }
        set
        {
            if (this.ColorBalanceEnabled == value)
                return;
            this.ColorBalanceEnabled = value;
            this.RaisePropertyChanged(nameof(ApplyColorBalance));
            this.RaisePropertyChanged(nameof(ApplyColorBalanceReadonly));
        }
    }

    public double Contrast
    {
        get
        {
            return ContrastValue;
        }
        set
        {
            if (this.ContrastValue == value)
                return;
            this.ContrastValue = value;
            this.RaisePropertyChanged(nameof(Contrast));
            this.RaisePropertyChanged(nameof(ContrastReadonly));
        }
    }

    public double Hue
    {
        get
        {
            return HueValue;
        }
        set
        {
            if (this.HueValue == value)
                return;
            this.HueValue = value;
            this.RaisePropertyChanged(nameof(Hue));
            this.RaisePropertyChanged(nameof(HueReadonly));
        }
    }

    public double Saturation
    {
        get
        {
            return SaturationValue;
        }
        set
        {
            if (this.SaturationValue == value)
                return;
            this.SaturationValue = value;
            this.RaisePropertyChanged(nameof(Saturation));
            this.RaisePropertyChanged(nameof(SaturationReadonly));
        }
    }

    public double Brightness
    {
        get
        {
            return BrightnessValue;
        }
        set
        {
            if (this.BrightnessValue == value)
                return;
            this.BrightnessValue = value;
            this.RaisePropertyChanged(nameof(Brightness));
            this.RaisePropertyChanged(nameof(BrightnessReadonly));
        }
    }

    public ColorRGBW RGB
    {
        get
        {
            return RgbValue;
        }
        set
        {
            // Uses the ColorRGBW equality operator. Four names are raised because RGB,
            // RGBReadonly, RGBAvaloniaColorReadonly and ColorRGBW all read RgbValue.
            if (this.RgbValue == value)
                return;
            this.RgbValue = value;
            this.RaisePropertyChanged(nameof(RGB));
            this.RaisePropertyChanged(nameof(RGBReadonly));
            this.RaisePropertyChanged(nameof(RGBAvaloniaColorReadonly));
            this.RaisePropertyChanged(nameof(ColorRGBW));
        }
    }

    public double RChannel
    {
        get
        {
            return RChannelValue;
        }
        set
        {
            if (this.RChannelValue == value)
                return;
            this.RChannelValue = value;
            this.RaisePropertyChanged(nameof(RChannel));
            this.RaisePropertyChanged(nameof(RChannelReadonly));
        }
    }

    public double GChannel
    {
        get
        {
            return GChannelValue;
        }
        set
        {
            if (this.GChannelValue == value)
                return;
            this.GChannelValue = value;
            this.RaisePropertyChanged(nameof(GChannel));
            this.RaisePropertyChanged(nameof(GChannelReadonly));
        }
    }

    public double BChannel
    {
        get
        {
            return BChannelValue;
        }
        set
        {
            if (this.BChannelValue == value)
                return;
            this.BChannelValue = value;
            this.RaisePropertyChanged(nameof(BChannel));
            this.RaisePropertyChanged(nameof(BChannelReadonly));
        }
    }

    public int ColorBalanceIndex
    {
        get
        {
            return ColorBalanceIndexValue;
        }
        set
        {
            if (this.ColorBalanceIndexValue == value)
                return;
            // ColorBalance is raised as well, since its getter depends on this index.
            this.ColorBalanceIndexValue = value;
            this.RaisePropertyChanged(nameof(ColorBalanceIndex));
            this.RaisePropertyChanged(nameof(ColorBalanceIndexReadonly));
            this.RaisePropertyChanged(nameof(ColorBalance));
        }
    }

    /// <summary>
    /// True only when the contrast, hue, RGB tint, saturation, brightness and channel flags are all
    /// off. ApplyColorBalance takes no part in this test.
    /// </summary>
    public bool CanBeIgnored
    {
        get
        {
            return !ApplyContrast &&
                   !ApplyHue &&
                   !ApplyRGB &&
                   !ApplySaturation &&
                   !ApplyBrightness &&
                   !ApplyColorChannel;
        }
    }

    /// <summary>
    /// Runs the enabled steps in a fixed order: contrast, hue, saturation, brightness, RGB tint,
    /// the three channel factors, then color balance. Each step reads the previous step's output,
    /// so the order changes the result. For example, the tint takes the largest component after
    /// brightness has already scaled it.
    /// </summary>
    public void ApplyAdjustments(List<ColorSequence> maps)
    {
        // Contrast, hue and saturation are held in 0..1, but their modifiers expect 0..255, hence
        // the multiplication. The default 0.5 becomes 127.5, the neutral point of each modifier.
        if (ApplyContrast)
            ModifyContrast(Contrast * 255, maps);
        if (ApplyHue)
            ModifyHue(Hue * 255, maps);
        if (ApplySaturation)
            ModifySaturation(Saturation * 255, maps);
        // Brightness and the channel factors are passed unscaled and act as plain multipliers.
        if (ApplyBrightness)
            ApplyBrightnessScale(Brightness, maps);
        if (ApplyRGB)
            ApplyMaxComponentRgbwTint(RGB, maps);
        if (ApplyColorChannel)
        {
            ModifyRChannel(RChannel, ref maps);
            ModifyGChannel(GChannel, ref maps);
            ModifyBChannel(BChannel, ref maps);
        }
        // Color balance runs last, after every other adjustment.
        if (ApplyColorBalance)
            ModifyColorBalance(maps);
    }

    // color balance:
    void ModifyColorBalance(List<ColorSequence> maps)
    {
        int k;
        // The preset list is found by type name among the context's singletons and cast to
        // VideoColorBalanceEffect. The explicit cast throws if the object found has another type.
        var balanceList = (VideoColorBalanceEffect)ApplicationHost.GetInstance().Context.WESingletons.FindByTypeName("VideoColorBalance");
        ColorBalancePreset? colorBalance = null;

        if (Arrays.IsInArrayRange(ColorBalanceIndex, balanceList.Items.Count))
            // find the color balance according to the current index
            colorBalance = balanceList.Items[ColorBalanceIndex];

        // An out-of-range index leaves colorBalance null, as does a null entry in the list. Either
        // way the step is skipped and the colors stay as they are.
        if (colorBalance == null)
            return;

        ColorRGBW[] take;
        foreach (var map in maps)
        {
            take = map.GetColors();
            // Each color is passed by ref, so the preset rewrites the array element in place.
            for (k = 0; k < take.Length; k++)
                colorBalance.ApplyColorBalance(ref take[k]);
        }
    }

    // blue channel
    void ModifyBChannel(double Mod, ref List<ColorSequence> maps)
    {
        foreach (var map in maps)
        {
            ColorRGBW[] take = map.GetColors();

            for (int k = 0; k < take.Length; k++)
            {
                // Normalizes the channel to 0..1, scales it by Mod, clamps it and converts back
                // with truncation. Example: B = 200 with Mod = 0.5 gives 0.784 × 0.5 = 0.392,
                // stored as 100. Mod = 2 gives 1.57, clamped to 1 and stored as 255. Any negative
                // Mod gives 0.
                double ChVal = take[k].B / 255.0;

                ChVal *= Mod;

                if (ChVal < 0)
                    ChVal = 0;
                else if (ChVal > 1.0)
                    ChVal = 1.0;

                take[k].B = (byte)(ChVal * 255);
            }
        }
    }


    // green channel
    void ModifyGChannel(double Mod, ref List<ColorSequence> maps)
    {
        foreach (var map in maps)
        {
            ColorRGBW[] take = map.GetColors();

            for (int k = 0; k < take.Length; k++)
            {
                // Same per-channel scaling as ModifyBChannel, applied to green only.
                double ChVal = take[k].G / 255.0;

                ChVal *= Mod;

                if (ChVal < 0)
                    ChVal = 0;
                else if (ChVal > 1.0)
                    ChVal = 1.0;

                take[k].G = (byte)(ChVal * 255);
            }
        }
    }

    // red channel
    void ModifyRChannel(double Mod, ref List<ColorSequence> maps)
    {
        foreach (var map in maps)
        {
            ColorRGBW[] take = map.GetColors();

            for (int k = 0; k < take.Length; k++)
            {
                // Same scaling applied to red. G, B, W and alpha are not touched.
                double ChVal = take[k].R / 255.0;

                ChVal *= Mod;

                if (ChVal < 0)
                    ChVal = 0;
                else if (ChVal > 1.0)
                    ChVal = 1.0;

                take[k].R = (byte)(ChVal * 255);
            }
        }

        Console.WriteLine(Mod);
    }


    //contrast
    void ModifyContrast(double contrast, List<ColorSequence> maps) //[0; 255]
    {
        //Scale the value 
        //not translated but shifted to middle
        //it is done to keep  as much interval of possible values
        //  as shifted distances to bigger contrast will be out of range 

        //contrast - value in [0; 255]
        double ContrastVal = (0.25 + (Math.Pow((contrast / 127.5), 2) * 0.75));

        // ContrastVal runs from 0.25 at contrast 0, through 1.0 at 127.5, to 3.25 at 255. The
        // neutral middle therefore leaves colors in place, and the squared term gives more room
        // for boosting than for flattening.
        ColorRGBW[] take;
        int i;
        double bl;
        foreach (var map in maps)
        {
            take = map.GetColors();

            // Moves the value of the color by contrastVal out or by contrastVal to the center 

            for (i = 0; i < take.Length; i++)
            {
                bl = take[i].R;
                // Moves each channel away from or toward the midpoint 0.5 by ContrastVal,
                // truncates to int, then clamps to 0..255. Example with ContrastVal 3.25: 200
                // gives (0.784 − 0.5) × 3.25 + 0.5 = 1.424, times 255 is 363, clamped to 255. With
                // 0.25, 100 gives 0.473 × 255 = 120.6, stored as 120.
                bl = (int)((((bl / 255.0) - 0.5) * ContrastVal + 0.5) * 255);
                if (bl < 0.0f)
                    bl = 0;
                else if (bl > 255)
                    bl = 255;
                // The clamp just before this cast keeps the byte conversion within 0..255.
                take[i].R = (byte)(bl);

                bl = take[i].G;
                bl = (int)((((bl / 255.0) - 0.5) * ContrastVal + 0.5) * 255);
                if (bl < 0.0f)
                    bl = 0.0f;
                else if (bl > 255)
                    bl = 255;
                take[i].G = (byte)(bl);

                bl = take[i].B;
                bl = (int)((((bl / 255.0) - 0.5) * ContrastVal + 0.5) * 255);
                if (bl < 0.0f)
                    bl = 0.0f;
                else if (bl > 255)
                    bl = 255;
                take[i].B = (byte)(bl);

                // W is stretched with the same formula as R, G and B. Alpha is not touched.
                bl = take[i].W;
                bl = (int)((((bl / 255.0) - 0.5) * ContrastVal + 0.5) * 255);
                if (bl < 0.0f)
                    bl = 0.0f;
                else if (bl > 255)
                    bl = 255;
                take[i].W = (byte)(bl);
            }
        }
    }


    //hue
    void ModifyHue(double hue, List<ColorSequence> maps) //[0; 255]
    {

        // The scratch arrays are allocated once per call and reused for every color.
        float[] tmpValues = new float[3];
        float[] rgbValues = new float[3];

        float H, BrightnessOnly, Saturation, Q, P, T;

        //hue - value in [0; 255]
        float TempHueVal = (float)(hue / 255.0 - 0.5); // [-0.5; 0.5]

        int j;

        Saturation = 0;
        BrightnessOnly = 0;
        H = 0;

        foreach (var map in maps)
        {
            ColorRGBW[] take = map.GetColors();

            for (j = 0; j < take.Length; j++)
            {
                // [0; 360] to [0; 1]
                take[j].ToHSB(out H, out Saturation, out BrightnessOnly);
                // TempHueVal ranges from −0.5 to 0.5, a shift of up to half the hue circle either
                // way. It is 0 at the default hue of 127.5.
                H = H / 360;

                // Q and P are the upper and lower bounds of the HSL-to-RGB conversion, with
                // BrightnessOnly acting as lightness. For lightness 0.5 and saturation 1, Q is 1
                // and P is 0.
                Q = BrightnessOnly <= 0.5f ? (BrightnessOnly * (1 + Saturation)) : (BrightnessOnly + Saturation - (BrightnessOnly * Saturation));
                P = (2 * BrightnessOnly) - Q;

                // The hue shift is just the offset added to the normalized hue before converting
                // back. Saturation and lightness stay as they were read.
                T = H + TempHueVal;

                // R, G, B values of the color
                tmpValues[0] = T + 0.333333333333f;
                // The red, green and blue samples sit a third of the circle apart on the hue axis.
                tmpValues[1] = T;
                tmpValues[2] = T - 0.333333333333f;

                for (int i = 0; i < 3; i++)
                {
                    // A single wrap in each direction is enough. H is in 0..1 and the offset in
                    // −0.5..0.5, so each sample lies between about −0.83 and 1.83 and lands in
                    // 0..1 after one add or subtract.
                    if (tmpValues[i] < 0)
                        tmpValues[i] = tmpValues[i] + 1;
                    if (tmpValues[i] > 1)
                        tmpValues[i] = tmpValues[i] - 1;

                    // This is the piecewise ramp of the conversion. It rises from P to Q in the
                    // first sixth, stays at Q until one half, falls back to P by two thirds, and
                    // is P beyond that. Example: pure red has H 0, S 1, L 0.5. At the default hue
                    // the samples are 1/3, 0 and 2/3, giving Q = 1, P = 0 and about 0, so red
                    // comes back as red.
                    if ((6.0f * tmpValues[i]) < 1)
                    {
                        rgbValues[i] = P + ((Q - P) * tmpValues[i] * 6.0f);
                    }
                    else if ((2.0 * tmpValues[i]) < 1)
                    {
                        rgbValues[i] = Q;
                    }
                    else if ((3.0 * tmpValues[i]) < 2)
                    {
                        rgbValues[i] = P + ((Q - P) * (0.66666666666666f - tmpValues[i]) * 6);
                    }
                    else
                    {
                        rgbValues[i] = P;
                    }
                }

                // Only R, G and B are rewritten; W and alpha keep their values. The float results
                // are truncated, not rounded, by the cast.
                take[j].R = (byte)(rgbValues[0] * 255f);
                take[j].G = (byte)(rgbValues[1] * 255f);
                take[j].B = (byte)(rgbValues[2] * 255f);
            }
        }
    }



    #region color modifiers

    //staturation

    void ModifySaturation(double saturation, List<ColorSequence> maps)  //[0; 255]
    {

        //saturation - value in [0; 255]
        float SaturationNormalized = (float)Math.Pow((saturation / 127.5), 2);
        // SaturationNormalized is (s/127.5)². It is 0 at s = 0, 1 at the default 127.5 and 4 at
        // 255. InvSaturation = 1 − that, so it runs from 1 down to −3.
        float InvSaturation = 1 - SaturationNormalized;

        float R, G, B, White, luminance;

        ColorRGBW[] take;
        int j;
        foreach (var map in maps)
        {
            take = map.GetColors();

            for (j = 0; j < take.Length; j++)
            {
                R = take[j].R / 255f;
                G = take[j].G / 255f;
                B = take[j].B / 255f;
                White = take[j].W / 255f;

                luminance = (B + G + B) / 3;

                // Each channel is blended between its own value and the grey level. A factor of 1
                // leaves it unchanged and 0 turns it into the grey level. Above 1 it is pushed
                // past its own value away from grey, then clamped to 0..1. Example: factor 4 with
                // R 0.6 and grey 0.5 gives 2.4 − 1.5 = 0.9.
                R = (R * SaturationNormalized) + (luminance * InvSaturation);
                if (R < 0)
                    R = 0;
                else if (R > 1)
                    R = 1;
                take[j].R = (byte)(R * 255f);
                //-------------------------
                G = (G * SaturationNormalized) + (luminance * InvSaturation);
                if (G < 0)
                    G = 0;
                else if (G > 1)
                    G = 1;
                take[j].G = (byte)(G * 255.0);
                //-------------------------
                B = (B * SaturationNormalized) + (luminance * InvSaturation);
                if (B < 0)
                    B = 0;
                else if (B > 1)
                    B = 1;
                take[j].B = (byte)(B * 255.0);
                //-------------------------
                White = (White * SaturationNormalized) + (luminance * InvSaturation);
                if (White < 0)
                    White = 0;
                else if (White > 1)
                    White = 1;
                // Unlike the grid version, this one also blends W toward the same grey level.
                take[j].W = (byte)(White * 255.0);
            }
        }
    }

    // brightness
    public static void ApplyBrightnessScale(double light, List<ColorSequence> maps) //[0; 1]
    {
        // Light is clamped to 0..1 first, so this path can only dim, and 1 leaves colors
        // unchanged. Each channel is scaled and truncated: 200 × 0.5 = 100, and 255 × 0.3 = 76.5
        // is stored as 76. The method is static and public, so it can be called without an
        // instance.
        MathUtils.PutToRange(ref light, 0.0, 1.0);
        foreach (var map in maps)
        {
            ColorRGBW[] mapCols = map.GetColors();

            for (int i = 0; i < mapCols.Length; i++)
            {
                mapCols[i].R = (byte)(mapCols[i].R * light);
                mapCols[i].G = (byte)(mapCols[i].G * light);
                mapCols[i].B = (byte)(mapCols[i].B * light);
                mapCols[i].W = (byte)(mapCols[i].W * light);
            }
        }
    }

    // tint    
    public static void ApplyMaxComponentTint(ColorRGBW tint, List<ColorSequence> maps)
    {
        int cellInd;

        // The tint's components become factors in 0..1.
        double tintRmod = tint.R / 255.0;
        double tintGmod = tint.G / 255.0;
        double tintBmod = tint.B / 255.0;
        double tintWmod = tint.W / 255.0;

        ColorRGBW cell;
        byte HSV;
        ColorRGBW[] take;
        foreach (var map in maps)
        {
            take = map.GetColors();

            for (cellInd = 0; cellInd < take.Length; cellInd++)
            {
                cell = take[cellInd];

                // Cells with zero alpha are left as they are.
                if (cell.A == 0)
                    continue;

                // A new four-byte array is built for each cell and passed to LINQ Max. The largest
                // of R, G, B and W becomes the brightness that the tint is scaled by.
                byte[] colors = new byte[] { cell.R, cell.G, cell.B, cell.W };

                //HSV value
                HSV = colors.Max();

                // Example: cell (40, 200, 10, 0) with tint (255, 128, 0, 0) has max 200 and
                // becomes (200, 100, 0, 0), since 200 × 128/255 = 100.4 truncates to 100. The
                // cell's own hue is discarded; only its brightest component survives.
                take[cellInd].Set((byte)(HSV * tintRmod), (byte)(HSV * tintGmod), (byte)(HSV * tintBmod), (byte)(HSV * tintWmod));
            }
        }
    }

    public static void ApplyMaxComponentScale(ColorRGBW tint, List<ColorSequence> maps)
    {
        int cellInd;
        ColorRGBW cell;

        // Gives the same result as ApplyMaxComponentTint, but computes in 0..1 doubles and builds
        // no array per cell.
        double tintRultraMod = tint.R / 255.0;
        double tintGultraMod = tint.G / 255.0;
        double tintBultraMod = tint.B / 255.0;
        double tintWultraMod = tint.W / 255.0;

        ColorRGBW[] take;
        double rUltraMod, gUltraMod, bUltraMod, wUltraMod, maxVal;
        foreach (var map in maps)
        {
            take = map.GetColors();

            for (cellInd = 0; cellInd < take.Length; cellInd++)
            {
                cell = take[cellInd];

                if (cell.A == 0)
                    continue;

                rUltraMod = cell.R / 255.0;
                gUltraMod = cell.G / 255.0;
                bUltraMod = cell.B / 255.0;
                wUltraMod = cell.W / 255.0;

                // Takes the largest of the four normalized components. Every channel is set to
                // this one level before the tint factors are applied.
                maxVal = Math.Max(Math.Max(rUltraMod, gUltraMod), Math.Max(bUltraMod, wUltraMod));

                rUltraMod = maxVal;
                gUltraMod = maxVal;
                bUltraMod = maxVal;
                wUltraMod = maxVal;

                rUltraMod *= tintRultraMod;
                gUltraMod *= tintGultraMod;
                bUltraMod *= tintBultraMod;
                wUltraMod *= tintWultraMod;

                // Both factors lie in 0..1, so the products do too, and the byte casts stay in
                // range.
                take[cellInd].Set((byte)(rUltraMod * 255), (byte)(gUltraMod * 255), (byte)(bUltraMod * 255), (byte)(wUltraMod * 255));
            }
        }
    }

    public static void ApplyMaxComponentRgbwTint(ColorRGBW tint, List<ColorSequence> maps)
    {
        int cellInd;
        ColorRGBW cell;

        double tintRultraMod = tint.R / 255.0;
        double tintGultraMod = tint.G / 255.0;
        double tintBultraMod = tint.B / 255.0;
        double tintWultraMod = tint.W / 255.0;
        // Differs from ApplyMaxComponentScale in two ways: it also scales alpha by the tint's
        // alpha factor, and it clamps every result.
        double tintAultraMod = tint.A / 255.0;

        double rUltraMod, gUltraMod, bUltraMod, wUltraMod, aUltraMod, maxVal;

        ColorRGBW[] take;
        foreach (var map in maps)
        {
            take = map.GetColors();

            for (cellInd = 0; cellInd < take.Length; cellInd++)
            {
                cell = take[cellInd];

                // Zero-alpha cells are skipped, so the alpha scaling never reaches them.
                if (cell.A == 0)
                    continue;

                rUltraMod = cell.R / 255.0;
                gUltraMod = cell.G / 255.0;
                bUltraMod = cell.B / 255.0;
                wUltraMod = cell.W / 255.0;
                aUltraMod = cell.A / 255.0;

                maxVal = Math.Max(Math.Max(rUltraMod, gUltraMod), Math.Max(bUltraMod, wUltraMod));

                rUltraMod = maxVal;
                gUltraMod = maxVal;
                bUltraMod = maxVal;
                wUltraMod = maxVal;

                rUltraMod *= tintRultraMod;
                gUltraMod *= tintGultraMod;
                bUltraMod *= tintBultraMod;
                wUltraMod *= tintWultraMod;
                // Alpha keeps the cell's own value, scaled by the tint's alpha; unlike R, G, B and
                // W it is not replaced by the maximum. Example: cell alpha 200 with tint alpha 128
                // gives 0.784 × 0.502 × 255 ≈ 100.
                aUltraMod *= tintAultraMod;

                // Each value is truncated to int, then clamped to 0..255 before the byte cast.
                // This five-argument Set writes alpha as well.
                take[cellInd].Set((byte)Math.Clamp((int)(rUltraMod * 255), 0, 255), 
                                    (byte)Math.Clamp((int)(gUltraMod * 255), 0, 255),
                                    (byte)Math.Clamp((int)(bUltraMod * 255), 0, 255),
                                    (byte)Math.Clamp((int)(wUltraMod * 255), 0, 255),
                                    (byte)Math.Clamp((int)(aUltraMod * 255), 0, 255));
            }
        }
    }
    #endregion

    #region color modifiers 2

    /// <summary>
    /// Grid counterpart of the list ApplyAdjustments. It keeps the same order but has no color
    /// balance step, and each step walks the whole grid.
    /// </summary>
    public void ApplyAdjustments(ref ColorRGBW[,] maps)
    {
        if (ApplyContrast)
            ModifyContrast(Contrast * 255, ref maps);
        if (ApplyHue)
            ModifyHue(Hue * 255, ref maps);
        if (ApplySaturation)
            ModifySaturation(Saturation * 255, ref maps);
        if (ApplyBrightness)
            ModifyBrightness(Brightness, ref maps);
        if (ApplyRGB)
            ModifyTintIndipendent(RGB, ref maps);
        if (ApplyColorChannel)
        {
            ModifyRChannel(RChannel, ref maps);
            ModifyGChannel(GChannel, ref maps);
            ModifyBChannel(BChannel, ref maps);
        }
    }

    // blue channel
    void ModifyBChannel(double Mod, ref ColorRGBW[,] maps)
    {
        // GetLength(0) and GetLength(1) bound the two loops; an empty grid runs no iterations.
        int N = maps.GetLength(0);
        int M = maps.GetLength(1);

        double ChVal;

        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < M; j++)
            {
                // Same clamping and truncation as the list version, applied per grid cell.
                ChVal = maps[i, j].B / 255.0;

                ChVal *= Mod;

                if (ChVal < 0)
                    ChVal = 0;
                else if (ChVal > 1.0)
                    ChVal = 1.0;

                maps[i, j].B = (byte)(ChVal * 255);
            }
        }
    }

    // green channel
    void ModifyGChannel(double Mod, ref ColorRGBW[,] maps)
    {
        int N = maps.GetLength(0);
        int M = maps.GetLength(1);

        double ChVal;

        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < M; j++)
            {
                ChVal = maps[i, j].G / 255.0;

                ChVal *= Mod;

                if (ChVal < 0)
                    ChVal = 0;
                else if (ChVal > 1.0)
                    ChVal = 1.0;

                maps[i, j].G = (byte)(ChVal * 255);
            }
        }
    }

    // red channel
    void ModifyRChannel(double Mod, ref ColorRGBW[,] maps)
    {
        int N = maps.GetLength(0);
        int M = maps.GetLength(1);

        double ChVal;

        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < M; j++)
            {
                ChVal = maps[i, j].R / 255.0;

                ChVal *= Mod;

                if (ChVal < 0)
                    ChVal = 0;
                else if (ChVal > 1.0)
                    ChVal = 1.0;

                maps[i, j].R = (byte)(ChVal * 255);
            }
        }
    }

    // get modifier long id
    public long ComputeHashCode()
    {
        // Seed 19 and multiplier 31 fold all sixteen settings in a fixed order. Equal settings
        // always give equal hashes, while reordering the terms would change every value. With
        // default unchecked arithmetic, the long multiplications wrap rather than throw.
        long hash = 19;

        hash = (hash * 31) + HashUtils.Hash(ApplyContrast);
        hash = (hash * 31) + HashUtils.Hash(ApplyHue);
        hash = (hash * 31) + HashUtils.Hash(ApplyRGB);
        hash = (hash * 31) + HashUtils.Hash(ApplySaturation);
        hash = (hash * 31) + HashUtils.Hash(ApplyBrightness);
        hash = (hash * 31) + HashUtils.Hash(ApplyColorChannel);
        hash = (hash * 31) + HashUtils.Hash(ApplyColorBalance);
        hash = (hash * 31) + HashUtils.Hash(Contrast);
        hash = (hash * 31) + HashUtils.Hash(Hue);
        hash = (hash * 31) + HashUtils.Hash(Saturation);
        hash = (hash * 31) + HashUtils.Hash(Brightness);
        hash = (hash * 31) + HashUtils.Hash(RGB);
        hash = (hash * 31) + HashUtils.Hash(RChannel);
        hash = (hash * 31) + HashUtils.Hash(GChannel);
        hash = (hash * 31) + HashUtils.Hash(BChannel);
        hash = (hash * 31) + HashUtils.Hash(ColorBalanceIndex);

        // ComputeSettingsHash returns this same value.
        return hash;
    }




    //contrast
    void ModifyContrast(double contrast, ref ColorRGBW[,] maps) //[0; 255]
    {
        //Scale the value 
        //not translated but shifted to middle
        //it is done to keep  as much interval of possible values
        //  as shifted distances to bigger contrast will be out of range 

        //contrast - value in [0; 255]
        double ContrastVal = (0.25 + (Math.Pow((contrast / 127.5), 2) * 0.75));

        // Uses the same contrast-to-ContrastVal mapping and the same midpoint stretch as the list
        // version, applied to every cell of the grid, W included.
        int N = maps.GetLength(0);
        int M = maps.GetLength(1);

        double bl;

        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < M; j++)
            {
                // Moves the value of the color by contrastVal out or by contrastVal to the center

                bl = maps[i, j].R;
                bl = (int)((((bl / 255.0) - 0.5) * ContrastVal + 0.5) * 255);
                if (bl < 0.0f)
                    bl = 0;
                else if (bl > 255)
                    bl = 255;
                maps[i, j].R = (byte)(bl);

                bl = maps[i, j].G;
                bl = (int)((((bl / 255.0) - 0.5) * ContrastVal + 0.5) * 255);
                if (bl < 0.0f)
                    bl = 0.0f;
                else if (bl > 255)
                    bl = 255;
                maps[i, j].G = (byte)(bl);

                bl = maps[i, j].B;
                bl = (int)((((bl / 255.0) - 0.5) * ContrastVal + 0.5) * 255);
                if (bl < 0.0f)
                    bl = 0.0f;
                else if (bl > 255)
                    bl = 255;
                maps[i, j].B = (byte)(bl);

                bl = maps[i, j].W;
                bl = (int)((((bl / 255.0) - 0.5) * ContrastVal + 0.5) * 255);
                if (bl < 0.0f)
                    bl = 0.0f;
                else if (bl > 255)
                    bl = 255;
                maps[i, j].W = (byte)(bl);
            }
        }
    }


    //hue
    void ModifyHue(double hue, ref ColorRGBW[,] maps) //[0; 255]
    {

        double[] RGB = new double[3];
        double[] tmpValues = new double[3];

        double H;
        double BrightnessOnly;
        double Saturation;

        double Q;
        double P;
        double T;

        //hue - value in [0; 255]
        double TempHueVal = (hue / 255.0 - 0.5); // [-0.5; 0.5]

        // Here hue, saturation and lightness come from System.Drawing.Color rather than ToHSB.
        // GetHue returns degrees, and GetBrightness returns HSL lightness, which fits the Q and P
        // formula below.
        System.Drawing.Color col;

        int N = maps.GetLength(0);
        int M = maps.GetLength(1);
        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < M; j++)
            {
                // [0; 360] to [0; 1]
                col = maps[i, j].ToDrawingColor();
                Saturation = col.GetSaturation();
                BrightnessOnly = col.GetBrightness();
                // Degrees are divided by 360 so the hue and the offset share the 0..1 scale.
                H = col.GetHue()/360.0;

                // Same conversion as the list ModifyHue, but in double precision.
                Q = BrightnessOnly <= 0.5 ? (BrightnessOnly * (1 + Saturation)) : (BrightnessOnly + Saturation - (BrightnessOnly * Saturation));
                P = (2.0 * BrightnessOnly) - Q;

                T = H + TempHueVal;

                // R, G, B values of the color: RGB[]
                tmpValues[0] = T + 0.33333333333333;
                tmpValues[1] = T;
                tmpValues[2] = T - 0.33333333333333;

                for (int l = 0; l < 3; l++)
                {
                    if (tmpValues[l] < 0)
                        tmpValues[l] = tmpValues[l] + 1;
                    if (tmpValues[l] > 1)
                        tmpValues[l] = tmpValues[l] - 1;

                    if ((6.0 * tmpValues[l]) < 1)
                        RGB[l] = P + ((Q - P) * tmpValues[l] * 6.0);
                    else if ((2.0 * tmpValues[l]) < 1)
                        RGB[l] = Q;
                    else if ((3.0 * tmpValues[l]) < 2)
                        RGB[l] = P + ((Q - P) * (0.66666666666666 - tmpValues[l]) * 6);
                    else
                        RGB[l] = P;
                }

                // W and alpha of the cell are left unchanged.
                maps[i, j].R = (byte)(RGB[0] * 255);
                maps[i, j].G = (byte)(RGB[1] * 255);
                maps[i, j].B = (byte)(RGB[2] * 255);
            }
        }
    }



    #region color modifiers

    //staturation

    void ModifySaturation(double saturation, ref ColorRGBW[,] maps)  //[0; 255]
    {

        //saturation - value in [0; 255]
        double SaturationNormalized = Math.Pow((saturation / 127.5), 2);
        // Same factor mapping as the list version, but this one blends only R, G and B and leaves
        // W alone.
        double InvSaturation = 1 - SaturationNormalized;

        double R, G, B, luminance;

        int N = maps.GetLength(0);
        int M = maps.GetLength(1);

        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < M; j++)
            {
                R = maps[i, j].R / 255.0;
                G = maps[i, j].G / 255.0;
                B = maps[i, j].B / 255.0;

                luminance = (B + G + B) / 3;

                R = (R * SaturationNormalized) + (luminance * InvSaturation);
                if (R < 0)
                    R = 0;
                else if (R > 1)
                    R = 1;
                maps[i, j].R = (byte)(R * 255);
                //-------------------------
                G = (G * SaturationNormalized) + (luminance * InvSaturation);
                if (G < 0)
                    G = 0;
                else if (G > 1)
                    G = 1;
                maps[i, j].G = (byte)(G * 255);
                //-------------------------
                B = (B * SaturationNormalized) + (luminance * InvSaturation);
                if (B < 0)
                    B = 0;
                else if (B > 1)
                    B = 1;
                maps[i, j].B = (byte)(B * 255);
            }
        }
    }


    // brightness
    void ModifyBrightness(double light, ref ColorRGBW[,] maps)
    {
        // Unlike ApplyBrightnessScale, light is not clamped first. Each channel is clamped after
        // scaling, so light above 1 brightens. Example: 200 with light 1.5 gives 1.18, clamped to
        // 1 and stored as 255.
        int N = maps.GetLength(0);
        int M = maps.GetLength(1);

        double r, g, b, w;


        for (int i = 0; i < N; i++)
        {
            for (int j = 0; j < M; j++)
            {
                r = maps[i, j].R / 255.0;
                g = maps[i, j].G / 255.0;
                b = maps[i, j].B / 255.0;
                w = maps[i, j].W / 255.0;

                r *= light;

                if (r < 0)
                    r = 0;
                else if (r > 1)
                    r = 1;

                maps[i, j].R = (byte)(r * 255);

                g *= light;

                if (g < 0)
                    g = 0;
                else if (g > 1)
                    g = 1;

                maps[i, j].G = (byte)(g * 255);

                b *= light;

                if (b < 0)
                    b = 0;
                else if (b > 1)
                    b = 1;

                maps[i, j].B = (byte)(b * 255);

                w *= light;

                if (w < 0)
                    w = 0;
                else if (w > 1)
                    w = 1;

                maps[i, j].W = (byte)(w * 255);
            }
        }
    }

    // tint    
    void ModifyTintOld(Color tint, ref Color[,] take)
    {
        int N = take.GetLength(0);
        int M = take.GetLength(1);

        double newTintR = tint.R / 255.0;
        double newTintG = tint.G / 255.0;
        double newTintB = tint.B / 255.0;

        Color cell;
        double HSV;
        for (int column = 0; column < N; column++)
        {
            for (int row = 0; row < M; row++)
            {
                cell = take[column, row];

                //HSV value
                if (cell.R < cell.G)
                {   //B and G > R
                    // The nested comparisons pick the largest of R, G and B without LINQ. W plays
                    // no part here.
                    if (cell.G < cell.B)
                        HSV = cell.B / 255.0;
                    else
                        HSV = cell.G / 255.0;
                }
                else
                {   //B and R > G
                    if (cell.R < cell.B)
                        HSV = cell.B / 255.0;
                    else
                        HSV = cell.R / 255.0;
                }

                // Each channel becomes that maximum times its tint factor. For example, a maximum
                // of 200/255 with tint R 255 gives 200.
                take[column, row].R = (byte)(HSV * newTintR * 255);
                take[column, row].G = (byte)(HSV * newTintG * 255);
                take[column, row].B = (byte)(HSV * newTintB * 255);
            }
        }
    }

    void ModifyTintIndipendent(ColorRGBW tint, ref ColorRGBW[,] take)
    {
        // Grid version of the maximum-component tint. It skips no zero-alpha cells, leaves alpha
        // untouched and does no clamping, since both factors stay in 0..1.
        int N = take.GetLength(0);
        int M = take.GetLength(1);

        double tintRultraMod = tint.R / 255.0;
        double tintGultraMod = tint.G / 255.0;
        double tintBultraMod = tint.B / 255.0;
        double tintWultraMod = tint.W / 255.0;

        double rUltraMod;
        double gUltraMod;
        double bUltraMod;
        double wUltraMod;
        double maxVal;

        for (int column = 0; column < N; column++)
        {
            for (int row = 0; row < M; row++)
            {
                rUltraMod = take[column, row].R / 255.0;
                gUltraMod = take[column, row].G / 255.0;
                bUltraMod = take[column, row].B / 255.0;
                wUltraMod = take[column, row].W / 255.0;

                maxVal = Math.Max(Math.Max(rUltraMod, gUltraMod), Math.Max(bUltraMod, wUltraMod));

                rUltraMod = maxVal;
                gUltraMod = maxVal;
                bUltraMod = maxVal;
                wUltraMod = maxVal;

                rUltraMod *= tintRultraMod;
                gUltraMod *= tintGultraMod;
                bUltraMod *= tintBultraMod;
                wUltraMod *= tintWultraMod;

                // The casts truncate, as in ApplyMaxComponentScale.
                take[column, row].R = (byte)(rUltraMod * 255);
                take[column, row].G = (byte)(gUltraMod * 255);
                take[column, row].B = (byte)(bUltraMod * 255);
                take[column, row].W = (byte)(wUltraMod * 255);
            }
        }
    }
    #endregion
    #endregion

    // save 
    public void SaveToXml(XmlSaveFile saveFile, XmlElement parent)
    {
        // These element names are the keys LoadFromXml matches, so renaming one here stops earlier
        // saves from loading it. Brightness is stored under "ApplyLightness" and "Lightness".
        // Numbers use the parameterless ToString, which formats by the current culture.
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "ApplyContrast", ApplyContrast.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Contrast", Contrast.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "ApplyHue", ApplyHue.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Hue", Hue.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "ApplySaturation", ApplySaturation.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Saturation", Saturation.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "ApplyLightness", ApplyBrightness.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Lightness", Brightness.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "ApplyRGB", ApplyRGB.ToString());
        // The RGB tint is written by SaveRGBWColor and read back by TryToLoadRGBWColor.
        XmlUtils.SaveRGBWColor(saveFile.XmlDoc, parent, "RGB", RGB);
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "ApplyColorChannel", ApplyColorChannel.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "RChannel", RChannel.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "GChannel", GChannel.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "BChannel", BChannel.ToString());

        // The balance index is written only when color balance is on, and it is stored one lower;
        // LoadFromXml adds the one back. Example: index 3 is saved as "2" and reloads as 3. The
        // default index 0 is saved as "-1", which the load range still accepts.
        if (ApplyColorBalance)
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "ColorBalanceIndex", (ColorBalanceIndex - 1).ToString());
    }

    // load
    public bool LoadFromXml(XmlLoadFile loadFile, XmlNode parent)
    {
        XmlNode child;
        bool readBool;
        double readVal;
        int readIndex;

        // Loading starts from defaults, so any element missing from the file leaves its setting
        // neutral and disabled.
        ResetToDefaults();

        // Child order does not matter. Each known name sets its property through the setter, which
        // raises notifications, and a repeated element overwrites the earlier one.
        foreach (XmlNode node in parent.ChildNodes)
        {
            child = node;

            if (child.Name == "ApplyContrast")
            {
                // The local is reset before each try-load. If the helper leaves it untouched on
                // failure, the result is false rather than a value left over from an earlier
                // element.
                readBool = false;
                XmlUtils.TryToLoadBool(child, "ApplyContrast", ref readBool);
                ApplyContrast = readBool;
            }
            if (child.Name == "Contrast")
            {
                readVal = 0.0;
                // Doubles are read with the range 0..1, matching the units the properties are kept
                // in.
                XmlUtils.TryToLoadDouble(child, "Contrast", 0.0, 1.0, ref readVal);
                Contrast = readVal;
            }

            if (child.Name == "ApplyHue")
            {
                readBool = false;
                XmlUtils.TryToLoadBool(child, "ApplyHue", ref readBool);
                ApplyHue = readBool;
            }
            if (child.Name == "Hue")
            {
                readVal = 0.0;
                XmlUtils.TryToLoadDouble(child, "Hue", 0.0, 1.0, ref readVal);
                Hue = readVal;
            }

            if (child.Name == "ApplySaturation")
            {
                readBool = false;
                XmlUtils.TryToLoadBool(child, "ApplySaturation", ref readBool);
                ApplySaturation = readBool;
            }
            if (child.Name == "Saturation")
            {
                readVal = 0.0;
                XmlUtils.TryToLoadDouble(child, "Saturation", 0.0, 1.0, ref readVal);
                Saturation = readVal;
            }

            if (child.Name == "ApplyLightness")
            {
                readBool = false;
                XmlUtils.TryToLoadBool(child, "ApplyLightness", ref readBool);
                ApplyBrightness = readBool;
            }
            if (child.Name == "Lightness")
            {
                readVal = 0.0;
                XmlUtils.TryToLoadDouble(child, "Lightness", 0.0, 1.0, ref readVal);
                Brightness = readVal;
            }

            if (child.Name == "ApplyRGB")
            {
                readBool = false;
                XmlUtils.TryToLoadBool(child, "ApplyRGB", ref readBool);
                ApplyRGB = readBool;
            }
            if (child.Name == "RGB")
            {
                // A missing or unreadable color starts from white, the default tint.
                var col = ColorRGBWs.White;
                XmlUtils.TryToLoadRGBWColor(child, "RGB", ref col);
                RGB = col;
            }

            if (child.Name == "ApplyColorChannel")
            {
                readBool = false;
                XmlUtils.TryToLoadBool(child, "ApplyColorChannel", ref readBool);
                ApplyColorChannel = readBool;
            }
            if (child.Name == "RChannel")
            {
                readVal = 0.0;
                XmlUtils.TryToLoadDouble(child, "RChannel", 0.0, 1.0, ref readVal);
                RChannel = readVal;
            }

            if (child.Name == "GChannel")
            {
                readVal = 0.0;
                XmlUtils.TryToLoadDouble(child, "GChannel", 0.0, 1.0, ref readVal);
                GChannel = readVal;
            }

            if (child.Name == "BChannel")
            {
                readVal = 0.0;
                XmlUtils.TryToLoadDouble(child, "BChannel", 0.0, 1.0, ref readVal);
                BChannel = readVal;
            }

            // This load has no name test. It is attempted on each child node, and only a true
            // result turns color balance on and stores the read value plus one. There is no
            // separate enable element for color balance; the index alone enables it.
            readIndex = -1;
            if (XmlUtils.TryToLoadInt(child, "ColorBalanceIndex", -1, int.MaxValue, -1, ref readIndex))
            {
                ApplyColorBalance = true;
                ColorBalanceIndex = readIndex + 1;
            }
        }

        // Returns true in every case; a value that fails to read simply keeps its default.
        return true;
    }




    // set default values
    public void ResetToDefaults()
    {
        // Every value is set through its property so bound views see the reset; in the constructor
        // no one is listening yet. Contrast, hue and saturation at 0.5 map to 127.5 in the
        // modifiers, where each factor is 1. Brightness and the channel factors at 1.0 multiply by
        // one.
        ApplyContrast = false;
        Contrast = 0.5;
        ApplyHue = false;
        Hue = 0.5;
        ApplySaturation = false;
        Saturation = 0.5;
        ApplyBrightness = false;
        Brightness = 1.0;
        ApplyRGB = false;
        RGB = ColorRGBWs.White;
        ApplyColorChannel = false;
        RChannel = 1.0;
        GChannel = 1.0;
        BChannel = 1.0;

        ApplyColorBalance = false;
        // Index 0 selects the first entry of the preset list.
        ColorBalanceIndex = 0;
    }

    public void CopyFrom(ColorAdjustments modifier)
    {
        // Copies through the properties, so only values that differ raise notifications. Unlike
        // Clone, the target keeps its identity and its bindings.
        ApplyContrast = modifier.ApplyContrast;
        Contrast = modifier.Contrast;
        ApplyHue = modifier.ApplyHue;
        Hue = modifier.Hue;
        ApplySaturation = modifier.ApplySaturation;
        Saturation = modifier.Saturation;
        ApplyBrightness = modifier.ApplyBrightness;
        Brightness = modifier.Brightness;
        ApplyRGB = modifier.ApplyRGB;
        RGB = modifier.RGB;
        RChannel = modifier.RChannel;
        BChannel = modifier.BChannel;
        GChannel = modifier.GChannel;
        ApplyColorChannel = modifier.ApplyColorChannel;
        ApplyColorBalance = modifier.ApplyColorBalance;
        ColorBalanceIndex = modifier.ColorBalanceIndex;
    }

    public ColorAdjustments Clone()
    {
        // The new instance's constructor first resets to defaults. The fields are then overwritten
        // directly, so the copy raises no notifications for the copied values.
        var copy = new ColorAdjustments();

        copy.ContrastEnabled = ContrastEnabled;
        copy.ContrastValue = ContrastValue;
        copy.HueEnabled = HueEnabled;
        copy.HueValue = HueValue;
        copy.SaturationEnabled = SaturationEnabled;
        copy.SaturationValue = SaturationValue;
        copy.BrightnessEnabled = BrightnessEnabled;
        copy.BrightnessValue = BrightnessValue;
        copy.RgbEnabled = RgbEnabled;
        copy.RgbValue = RgbValue;
        copy.RChannelValue = RChannelValue;
        copy.BChannelValue = BChannelValue;
        copy.GChannelValue = GChannelValue;
        copy.ColorChannelEnabled = ColorChannelEnabled;
        copy.ColorBalanceEnabled = ColorBalanceEnabled;
        copy.ColorBalanceIndexValue = ColorBalanceIndexValue;

        return copy;
    }

    public void MergeFrom(ColorAdjustments modifier)
    {
        // Writes fields directly, raising no notifications, and never turns a setting off. Only
        // contrast, hue, RGB, brightness, channels and color balance are considered. When both
        // sides enable contrast the values multiply: 0.5 and 0.8 give 0.4. When only the modifier
        // enables it, its value is taken; otherwise this instance keeps its own.
        if (modifier.ContrastEnabled && ContrastEnabled)
            ContrastValue *= modifier.ContrastValue;
        else if (modifier.ContrastEnabled)
        {
            ContrastEnabled = true;
            ContrastValue = modifier.ContrastValue;
        }

        // Hue, RGB tint and color balance are not combined; an enabled modifier simply overwrites
        // them.
        if (modifier.HueEnabled)
        {
            HueEnabled = true;
            HueValue = modifier.HueValue;
        }

        if (modifier.RgbEnabled)
        {
            RgbEnabled = true;
            RgbValue = modifier.RgbValue;
        }

        // Brightness and the three channel factors combine by multiplication, like contrast. For
        // example, brightness 0.5 merged with 0.5 gives 0.25.
        if (modifier.BrightnessEnabled && BrightnessEnabled)
            BrightnessValue *= modifier.BrightnessValue;
        else if (modifier.BrightnessEnabled)
        {
            BrightnessEnabled = true;
            BrightnessValue = modifier.BrightnessValue;
        }

        if (modifier.ColorChannelEnabled && ColorChannelEnabled)
        {
            RChannelValue *= modifier.RChannelValue;
            GChannelValue *= modifier.GChannelValue;
            BChannelValue *= modifier.BChannelValue;
        }
        else if (modifier.ColorChannelEnabled)
        {
            ColorChannelEnabled = true;
            RChannelValue = modifier.RChannelValue;
            GChannelValue = modifier.GChannelValue;
            BChannelValue = modifier.BChannelValue;
        }

        if (modifier.ColorBalanceEnabled)
        {
            ColorBalanceEnabled = true;
            ColorBalanceIndexValue = modifier.ColorBalanceIndexValue;
        }
    }

    // Names the ColorAdjustment callers use (joined from src/ColorAdjustment.cs).
    public static void TintByColorBrightness(ColorRGBW aColor, List<PixelGroup> aLpList) => ApplyMaxComponentRgbwTint(aColor, aLpList);
    /// <summary>
    /// Returns ComputeHashCode unchanged.
    /// </summary>
    public long ComputeSettingsHash() => ComputeHashCode();
}
