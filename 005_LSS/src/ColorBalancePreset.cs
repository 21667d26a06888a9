/*
 * Holds a named colour-balance preset: seven calibrated RGBW colours for the corners of the RGB
 * cube and four fade curves, one per output channel R, G, B and W. ApplyColorBalance takes the
 * incoming colour, or the override colour when one is set, and scales it so its largest RGB
 * channel is 255. It then picks the cube sector the colour falls in, mixes the white corner with
 * that sector's two corner colours, scales back down and passes each channel through its fade. The
 * constructor and Reset fill in defaults, CopyFrom and Duplicate build copies from cloned entries,
 * and SaveXml and LoadXml write and read the name, colours and fades as child elements. IsNone,
 * IsValid and ButtonTitle all compare against the shared None instance.
 */
global using ColorChannels = RgbwColor;
using System;
using System.Collections.Generic;
using System.Xml;

using Avalonia.Media;
using ReactiveUI;
using Avalonia;
using FenbeRa.Laser;
using FenbeRa.Xml;
using FenbeRa.SystemUtils;
using FenbeRa.Performance;

public sealed class ColorBalancePreset : ReactiveObject
{
    /// <summary>
    /// A colour of the preset's RGB cube: the value is the index into RgbColors (white first, then
    /// red, green, blue, cyan, magenta, yellow). None (also NaN) is -1, no colour; All selects no
    /// single colour, so every cube button stays released.
    /// </summary>
    public enum RgbColor
    {
        None = -1,
        NaN = None,
        White = 0,
        Red = 1,
        Green = 2,
        Blue = 3,
        Cyan = 4,
        Magenta = 5,
        Yellow = 6,
        All = 7,
    }

    /// <summary>
    /// The same RGB cube index under the other name set (NoColor, None and
    /// RGBCCI_InvalidColorIndex are -1).
    /// </summary>
    public enum ColorBalanceKey
    {
        None = -1,
        NoColor = None,
        RGBCCI_InvalidColorIndex = None,
        White = 0,
        Red = 1,
        Green = 2,
        Blue = 3,
        Cyan = 4,
        Magenta = 5,
        Yellow = 6,
    }

    /// <summary>
    /// The output channel whose fade a command changes, in the order of ColorFades (R, G, B, W);
    /// None changes no fade.
    /// </summary>
    public enum ColorBalanceTarget
    {
        None = -1,
        Red = 0,
        Green = 1,
        Blue = 2,
        White = 3,
        /// <summary>
        /// FadeR and FadeG are second names for indexes 0 and 1, so they are equal to Red and Green
        /// in comparisons and casts.
        /// </summary>
        FadeR = Red,
        FadeG = Green,
    }

    // #########################################################################################
    #region Constructors
    // #########################################################################################

    #endregion
    // #########################################################################################
    #region Init Functions
    // #########################################################################################


    public static LinearFunction CreateDefaultFade()
    {
        // The fade's area spans 0..255 on both axes, and ApplyLoadedFunctions rejects any loaded
        // fade whose area differs; the two points added next run from (0,0) to (255,255).
        LinearFunction ReturnValue = new LinearFunction(new PixelRect(0, 0, 255, 255));
        ReturnValue.AddPoint(0, 0);
        ReturnValue.AddPoint(255, 255);
        return ReturnValue;
    }

    /// <summary>
    /// This is the sentinel for "no preset". The checks compare against this exact instance, so a
    /// Duplicate of it is not None even though it carries the name "None".
    /// </summary>
    public static ColorBalancePreset None = new ColorBalancePreset { Name = "None" };

    // The name the callers of src/ColorBalancePreset.2.cs use (that copy is left out).
    public static ColorBalancePreset NoPreset => None;

    #endregion
    // #########################################################################################
    #region Identity
    // #########################################################################################
    public string NameReadonly
    {
        get { return m_Name; }
    }

    public string ButtonTitle
    {
        get
        {
            // Only the shared None instance shows the prompt text; every other preset shows its
            // Name, even when that name is null.
            if (this == None) return "Set Color Balanace";
            return Name;
        }
    }

    public bool IsNone
    {
        get { return this == None; }
    }

    public bool IsValid
    {
        get { return this != None; }
    }

    string m_Name;
    public string Name
    {
        get { return m_Name; }
        set
        {
            // Returning early on an equal name avoids raising change notifications when nothing
            // changed.
            if (m_Name == value) return;
            m_Name = value;
            this.RaisePropertyChanged();
            // NameReadonly and ButtonTitle both read m_Name, so bindings to them must be notified
            // as well.
            this.RaisePropertyChanged(nameof(NameReadonly));
            this.RaisePropertyChanged(nameof(ButtonTitle));
        }
    }

    // #########################################################################################
    #endregion
    // #########################################################################################
    #region Color Settings
    // #########################################################################################
    ColorChannels m_ColorPatch;
    public ColorChannels OverridedInputColor
    {
        get { return m_ColorPatch; }
        set
        {
            if (m_ColorPatch == value) return;
            m_ColorPatch = value;
            this.RaisePropertyChanged();
            // The read-only mirror returns the same field, so its bindings are notified along with
            // the main property.
            this.RaisePropertyChanged(nameof(OverridedInputColorReadonly));
        }
    }
    public ColorChannels OverridedInputColorReadonly
    {
        get { return m_ColorPatch; }
    }

    /// <summary>
    /// There are seven entries, indexed as in RgbColor: 0 white, 1 red, 2 green, 3 blue, 4 cyan, 5
    /// magenta and 6 yellow. ApplyColorBalance reads four channels [0..3] from each entry.
    /// </summary>
    public ColorChannels[] RgbColors { get; private set; }
    public LinearFunction[] ColorFades { get; private set; }

    /// <summary>
    /// These are fixed names for the four fade slots. They read the current array, so they follow
    /// replacements made by InitializeDefaults or ApplyLoadedFunctions.
    /// </summary>
    public LinearFunction FadeR { get { return ColorFades[0]; } }
    public LinearFunction FadeG { get { return ColorFades[1]; } }
    public LinearFunction FadeB { get { return ColorFades[2]; } }
    public LinearFunction FadeW { get { return ColorFades[3]; } }

    // #########################################################################################
    #endregion
    // #########################################################################################
    #region Cloning
    // #########################################################################################
    /// <summary>
    /// A new preset starts with the default colours and fades: LoadXml fills them in place, and the
    /// colour-balance window reads a new preset's colours.
    /// </summary>
    public ColorBalancePreset()
    {
        InitializeDefaults();
    }

    public void InitializeDefaults()
    {
        // Both arrays are replaced with new ones, so references held elsewhere to the old arrays
        // are no longer part of this preset.
        RgbColors = new ColorChannels[7];
        for(int i = 0; i < RgbColors.Length; i++)
        {
            RgbColors[i] = new ColorChannels();
        }
        // White is the only default given four bytes, which also sets its W channel; the other six
        // pass three bytes to the three-argument SetChannels.
        SetChannelColor(0, new byte[] { 255, 255, 255, 255 });
        SetChannelColor(1, new byte[] { 255, 0, 0 });
        SetChannelColor(2, new byte[] { 0, 255, 0 });
        SetChannelColor(3, new byte[] { 0, 0, 255 });
        SetChannelColor(4, new byte[] { 0, 255, 255 });
        SetChannelColor(5, new byte[] { 255, 0, 255 });
        SetChannelColor(6, new byte[] { 255, 255, 0 });

        ColorFades = new LinearFunction[4];
        for (int i = 0; i < 4; i++) ColorFades[i] = CreateDefaultFade();
    }
    public void Reset()
    {
        InitializeDefaults();
    }
    public void CopyFrom(ColorBalancePreset source)
    {
        // Reset allocates arrays of 7 colours and 4 fades, the same lengths the source's arrays
        // have, so the loops below fill every slot by index.
        Reset();
        if(source.OverridedInputColor != null) m_ColorPatch = source.OverridedInputColor.Clone();
        // The name is written to the field directly, so no change notification is raised here.
        m_Name = source.Name;
        for (int i = 0; i < source.RgbColors.Length; i++)
        {
            // Entries are taken through Clone rather than as shared references to the source's
            // objects.
            RgbColors[i] = source.RgbColors[i].Clone();
        }
        for (int i = 0; i < source.ColorFades.Length; i++)
        {
            ColorFades[i] = source.ColorFades[i].Clone();
        }
    }
    public ColorBalancePreset Duplicate()
    {
        // The constructor already fills in defaults, which CopyFrom then resets and overwrites
        // from this preset.
        var Clone = new ColorBalancePreset();
        Clone.CopyFrom(this);
        return Clone;
    }
    public void SetChannelColor(int index, byte[] rgb)
    {
        // An index outside 0..6 is ignored without an error.
        if (!Arrays.IsInArrayRange(index, RgbColors.Length)) return;

        // An array of any length other than 3 or 4 leaves the colour unchanged.
        if (rgb.Length == 3) RgbColors[index].SetChannels(rgb[0], rgb[1], rgb[2]);
        if (rgb.Length == 4) RgbColors[index].SetChannels(rgb[0], rgb[1], rgb[2], rgb[3]);
    }

    // #########################################################################################
    #endregion
    // #########################################################################################
    #region Saving and Loading
    // #########################################################################################
    #endregion
    #region Color Balance Function
    // #########################################################################################
    public void ApplyColorBalance(ref ColorRGBW color)
    {
        int primary;
        int secondary;

        int red = color.R;
        int green = color.G;
        int blue = color.B;
        int W = color.W;
        // When an override colour is set, it replaces all four incoming channels as the input;
        // only the ref parameter receives the result.
        if (OverridedInputColor != null)
        {
            red = OverridedInputColor.channels[0];
            green = OverridedInputColor.channels[1];
            blue = OverridedInputColor.channels[2];
            W = OverridedInputColor.channels[3];
        }

        // Black, with all three RGB channels at zero, is returned unchanged. This check also keeps
        // Largest from being zero in the divisions below.
        if (red == 0 && green == 0 && blue == 0) return;

        // Divide by largest value.
        int Largest = red;
        if (green > Largest) Largest = green;
        if (blue > Largest) Largest = blue;

        // Normalising makes the largest RGB channel exactly 255, using integer division. For
        // example, (100, 50, 0) with Largest 100 becomes (255, 127, 0).
        red = 255 * red / Largest;
        green = 255 * green / Largest;
        blue = 255 * blue / Largest;
        W = 255 * W / Largest;

        ColorChannels primaryColorBalance = null;
        ColorChannels secondaryColorBalance = null;

        // primary is the 0–255 weight of the primary corner colour over white, and secondary is
        // the 0–255 weight of the secondary corner within that mix, as CalculateMixed uses them.
        primary = 0;
        secondary = 0;
        if (green >= blue && green >= red)
        {
            // Green is the leading color.
            if (red >= blue)
            {
                // Yellow - RG
                primaryColorBalance = RgbColors[2];
                secondaryColorBalance = RgbColors[6];

                // red - (255 - primary) equals red - blue, so secondary is red's rise above the
                // white floor set by blue, relative to the room 255 - blue. When blue is 255 the
                // colour is white, primary is 0, and the guard avoids dividing by zero.
                primary = 255 - blue;
                if (primary == 0) secondary = 0;
                else secondary = 255 * (red - (255 - primary)) / primary;
            }
            else
            {
                // Spring green - GB
                primaryColorBalance = RgbColors[4];
                secondaryColorBalance = RgbColors[2];

                primary = 255 - red;
                if (primary == 0) secondary = 0;
                else secondary = 255 * (255 - blue) / primary;
            }
        }
        else if (red >= blue)
        {
            // Example: the normalised (255, 127, 0) fails the green-leading test, and green >=
            // blue holds. That makes yellow the primary and red the secondary, with primary = 255
            // - 0 = 255 and secondary = 255*(255-127)/255 = 128.
            if (green >= blue)
            {
                // Yellow - RG
                primaryColorBalance = RgbColors[6];
                secondaryColorBalance = RgbColors[1];

                primary = 255 - blue;
                if (primary == 0) secondary = 0;
                else secondary = 255 * (255 - green) / primary;
            }
            else
            {
                // Red - RB
                primaryColorBalance = RgbColors[1];
                secondaryColorBalance = RgbColors[5];

                primary = 255 - green;
                if (primary == 0) secondary = 0;
                else secondary = 255 * (blue - (255 - primary)) / primary;
            }
        }
        else if (red >= green)
        {
            // Magenta - BR
            primaryColorBalance = RgbColors[5];
            secondaryColorBalance = RgbColors[3];

            primary = 255 - green;
            if (primary == 0) secondary = 0;
            else secondary = 255 * (255 - red) / primary;
        }
        else
        {
            // Blue - BG
            primaryColorBalance = RgbColors[3];
            secondaryColorBalance = RgbColors[4];

            primary = 255 - red;
            if (primary == 0) secondary = 0;
            else secondary = 255 * (green - (255 - primary)) / primary;
        }

        // Each output channel mixes the white corner RgbColors[0] with the sector's two corners,
        // scales the result back by Largest, and adds 127 so the division rounds. The value then
        // goes through that channel's fade. In the example, G mixes to 127, and (100*127 +
        // 127)/255 = 50 goes into FadeG.
        color.R = (Byte)(ColorFades[0].GetValue((Largest * CalculateMixed( RgbColors[0][0], primaryColorBalance[0], secondaryColorBalance[0], primary, secondary) + 127) / 255));
        color.G = (Byte)(ColorFades[1].GetValue((Largest * CalculateMixed( RgbColors[0][1], primaryColorBalance[1], secondaryColorBalance[1], primary, secondary) + 127) / 255));
        color.B = (Byte)(ColorFades[2].GetValue((Largest * CalculateMixed( RgbColors[0][2], primaryColorBalance[2], secondaryColorBalance[2], primary, secondary) + 127) / 255));
        color.W = (Byte)(ColorFades[3].GetValue((Largest * CalculateMixed( RgbColors[0][3], primaryColorBalance[3], secondaryColorBalance[3], primary, secondary) + 127) / 255));
    }

    /// <summary>
    /// This is a two-step integer interpolation: from primaryColor toward secondaryColor by
    /// secondary/255, then from minColor toward that result by primary/255. With white 255, yellow
    /// 255, red 0 and weights 255 and 128, the result is 255 + 255*(0 + 128*(-255)/255)/255 = 127.
    /// </summary>
    int CalculateMixed(int minColor, int primaryColor, int secondaryColor, int primary, int secondary)
    {
        return minColor + primary * (primaryColor - minColor + (secondary * (secondaryColor - primaryColor) / 255)) / 255;
    }

    /// <summary>
    /// Writes the name first, then one ColorChannels element per colour in index order, then one
    /// ColorFade element per fade. LoadXml fills colours and fades back by the order of these
    /// elements.
    /// </summary>
    public void SaveXml(XmlSaveFile file, XmlElement root)
    {
        XmlUtils.AppendElement(file, root, "Name", Name);

        for (int i = 0; i < RgbColors.Length; i++)
        {
            XmlElement colorElement = file.XmlDoc.CreateElement("ColorChannels");
            RgbColors[i].SaveXml(file, colorElement);
            root.AppendChild(colorElement);
        }
        for (int i = 0; i < ColorFades.Length; i++)
        {
            var colorFade = file.XmlDoc.CreateElement("ColorFade");
            ColorFades[i].Save(file.XmlDoc, colorFade);
            root.AppendChild(colorFade);
        }
    }

    public bool LoadXml(XmlLoadFile file, XmlNode node)
    {
        // LoadingCounter counts Name elements read and ColorCounter counts colours loaded; the
        // load reports success only when the two sum to 8.
        int LoadingCounter = 0;
        int ColorCounter = 0;
        List<LinearFunction> tempFunctions = new List<LinearFunction>();
        foreach (XmlNode NoodKinderen in node.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(NoodKinderen, "Name", ref m_Name)) LoadingCounter++;
            if (NoodKinderen.Name == "ColorChannels")
            {
                // An eighth ColorChannels element fails the load, and colours already loaded stay
                // in place.
                if (ColorCounter >= 7) return false;

                // Each colour loads into the existing entry at the next index, so a failure
                // part-way leaves the earlier entries changed.
                if (!RgbColors[ColorCounter].LoadXml(file, NoodKinderen)) return false;
                ColorCounter++;
            }
            if(NoodKinderen.Name == "ColorFade")
            {
                // Each fade starts from a default curve and is kept only if its Load succeeds.
                // Failed fades are dropped, which leaves fewer than four for ApplyLoadedFunctions.
                var tempLinear = CreateDefaultFade();
                if (tempLinear.Load(NoodKinderen))
                {
                    tempFunctions.Add(tempLinear);
                }
            }
        }

        // Fades are applied regardless of whether the name and colours met the count checked
        // below.
        ApplyLoadedFunctions(tempFunctions);
        
        // Fades play no part in the result. For example, a name plus six colours gives 7, and the
        // load returns false.
        return LoadingCounter + ColorCounter == 8;
    }

    private void ApplyLoadedFunctions(List<LinearFunction> linearFunctions)
    {
        // The four fades are replaced together or not at all. A count other than four, or any fade
        // whose area is not (0, 0, 255, 255), logs an error and keeps the current fades.
        if (linearFunctions.Count != 4)
        {
            EZLogger.Error("ApplyLoadedFunctions - not enough functions");
            return;
        }

        for(int i = 0; i < linearFunctions.Count; i++)
        {
            if (linearFunctions[i].AreaRect.X != 0 ||
                linearFunctions[i].AreaRect.Y != 0 ||
                linearFunctions[i].AreaRect.Width != 255 ||
                linearFunctions[i].AreaRect.Height != 255)
            {
                EZLogger.Error($"ApplyLoadedFunctions - function invalid ({i.ToString()})");
                return;
            }
        }

        // Fades are assigned by position, so the file's first ColorFade becomes R, followed by G,
        // B and W.
        for(int i = 0; i < ColorFades.Length; i++)
        {
            ColorFades[i] = linearFunctions[i];
        }
    }

    #endregion
}
