/*
 * Stores one palette stop, an RGBW color at a position along a gradient, and persists it as XML
 * with Position and Color children. Besides plain accessors it offers a field-by-field copy and
 * two ways to take over another color's hue components.
 */
using System.Xml;

using FenbeRa.Xml;
using FenbeRa.Performance;

public sealed class PaletteEntry: IXmlPersistable
{
    /// <summary>
    /// A new entry defaults to white at position 0.
    /// </summary>
    private ColorRGBW _info_color = ColorsRGBW.White;
    private PreviewContext _info_position = new PreviewContext(0);

    public PaletteEntry() { }
    public PaletteEntry(PreviewContext position, ColorRGBW color)
    {
        _info_position = position;
        _info_color = color;
    }

    /// <summary>
    /// The color of gradient wave.
    /// </summary>
    public ColorRGBW GetColor() => _info_color;

    public void SetColor(ColorRGBW value)
    {
        _info_color = value;
    }

    /// <summary>
    /// The location of gradient wave where it is placed.
    /// </summary>
    public PreviewContext GetPosition() => _info_position;

    public void SetPosition(PreviewContext value)
    {
        _info_position = value;
    }

    public void Save(XmlSaveFile file, XmlElement node)
    {
        PreviewContext.Save(file, node, "Position", _info_position);
        XmlUtils.SaveRGBWColor(file.XmlDoc, node, "Color", _info_color);
    }

    public bool Load(XmlLoadFile file, XmlNode node)
    {
        int loaded = 0;

        // Every child is offered to both readers and each successful read adds one, so the result
        // counts reads, not distinct fields: two Color children and no Position also reach 2.
        for (XmlNode current = node.FirstChild; current != null; current = current.NextSibling )
        {
            if (PreviewContext.Load (file, current, "Position", ref _info_position))
                ++loaded;

            if (XmlUtils.TryToLoadRGBWColor(current, "Color", ref _info_color))
                ++loaded;
        }

        return loaded >= 2;
    }

    public PaletteEntry Duplicate()
    {
        PaletteEntry point = new ();

        point._info_color = _info_color;
        point._info_position = _info_position;

        return point;
    }

    public void AdoptHue(ColorRGBW clr)
    {
        // Hue, saturation and value come from clr, while this entry keeps its own fourth and fifth
        // components.
        _info_color.ToHSV4_RGBW(out var thisH, out var thisS, out var thisV, out var thisW, out var thisTemp);
        clr.ToHSV4_RGBW(out var thatH, out var thatS, out var thatV, out var thatW, out var thatTemp);
        _info_color = ColorRGBW.FromHSV4_RGBW(thatH, thatS, thatV, thisW, thisTemp);
    }

    public void AdoptHue(ColorRGBW clr, float brightness)
    {
        _info_color.ToHSV4_RGBW(out var thisH, out var thisS, out var thisV, out var thisW, out var thisTemp);
        clr.ToHSV4_RGBW(out var thatH, out var thatS, out var thatV, out var thatW, out var thatTemp);
        // The fifth components of both colors scale the brightness, which is then clamped to 0..1;
        // for example 0.5 * 0.8 * 1.5 gives 0.6.
        brightness = thisTemp * thatTemp * brightness;
        if (brightness <= 0)
            brightness = 0;
        else if (1 < brightness)
            brightness = 1;

        // Unlike the one-argument overload, this one also takes clr's fourth component and alpha.
        this._info_color = ColorRGBW.FromHSV4_RGBW(thatH, thatS, thatV, thatW, brightness);
        this._info_color.A = clr.A;
    }
    public override string ToString()
    {
        return _info_color.ToString() + " (" + ((float)_info_position).ToString() + ")";
    }
}
