/*
 * Pairs a color with a position value, saves and loads both to and from XML, and can take hue
 * information from another color. A new entry starts as white at position zero. The alias methods
 * at the end forward to CloneSettings and the two HSV copy methods.
 */
global using PaletteEntry = PositionedColor;
using System.Xml;
using FenbeRa.Performance;
using FenbeRa.Xml;

public sealed class PositionedColor : IXmlPersistable
{
    private ColorRGBW _color = ColorsRGBW.White;
    private PositionValue _position = new PositionValue(0);

    public PositionedColor()
    {
    }

    public PositionedColor(PositionValue position, ColorRGBW color)
    {
        _position = position;
        _color = color;
    }

    public ColorRGBW GetColor()
    {
        return _color;
    }

    public void SetColor(ColorRGBW color)
    {
        _color = color;
    }

    public PositionValue GetPosition()
    {
        return _position;
    }

    public void SetPosition(PositionValue position)
    {
        _position = position;
    }

    public void Save(XmlSaveFile file, XmlElement element)
    {
        PositionValue.ghx(file, element, "Position", _position);
        XmlUtils.SaveRGBWColor(file.XmlDoc, element, "Color", _color);
    }

    /// <summary>
    /// Scans every child node and counts each successful read. A field whose element is absent
    /// keeps its previous value, and the result is true only once at least two reads have
    /// succeeded.
    /// </summary>
    public bool Load(XmlLoadFile file, XmlNode node)
    {
        int loaded = 0;
        for (var child = node.FirstChild; child != null; child = child.NextSibling)
        {
            if (PositionValue.ghy(file, child, "Position", ref _position))
            {
                loaded++;
            }

            if (XmlUtils.TryToLoadRGBWColor(child, "Color", ref _color))
            {
                loaded++;
            }
        }

        return loaded >= 2;
    }

    /// <summary>
    /// Assigns both fields to a new instance.
    /// </summary>
    public PositionedColor CloneSettings()
    {
        var copy = new PositionedColor();
        copy._color = _color;
        copy._position = _position;
        return copy;
    }

    /// <summary>
    /// Replaces hue, saturation and value with the source's values while keeping this color's own
    /// white and brightness components.
    /// </summary>
    public void CopyHsvFrom(ColorRGBW source)
    {
        float ownHue, ownSaturation, ownValue, ownWhite, ownBrightness;
        _color.ToHSV4_RGBW(out ownHue, out ownSaturation, out ownValue, out ownWhite, out ownBrightness);

        float hue, saturation, value, white, brightness;
        source.ToHSV4_RGBW(out hue, out saturation, out value, out white, out brightness);
        _color = ColorRGBW.FromHSV4_RGBW(hue, saturation, value, ownWhite, ownBrightness);
    }

    /// <summary>
    /// Takes hue, saturation, value and white from the source and sets brightness to own × source ×
    /// factor, clamped to 0 through 1. For example, 0.8 × 0.5 × 2 = 0.8, while 0.9 × 1 × 2 = 1.8
    /// becomes 1. Alpha is then taken from the source.
    /// </summary>
    public void CopyHsvScaled(ColorRGBW source, float factor)
    {
        float ownHue, ownSaturation, ownValue, ownWhite, ownBrightness;
        _color.ToHSV4_RGBW(out ownHue, out ownSaturation, out ownValue, out ownWhite, out ownBrightness);

        float hue, saturation, value, white, brightness;
        source.ToHSV4_RGBW(out hue, out saturation, out value, out white, out brightness);
        var scaled = ownBrightness * brightness * factor;
        if (scaled <= 0)
        {
            scaled = 0;
        }
        else if (1 < scaled)
        {
            scaled = 1;
        }

        _color = ColorRGBW.FromHSV4_RGBW(hue, saturation, value, white, scaled);
        _color.A = source.A;
    }

    /// <summary>
    /// The position is cast to float and shown after the color text.
    /// </summary>
    public override string ToString()
    {
        return _color.ToString() + " (" + (float) _position + ")";
    }

    // Names the PaletteEntry callers use (joined from src/PaletteEntry.cs).
    public PaletteEntry Duplicate() => CloneSettings();
    public void AdoptHue(ColorRGBW clr) => CopyHsvFrom(clr);
    public void AdoptHue(ColorRGBW clr, float brightness) => CopyHsvScaled(clr, brightness);
}
