using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

/// <summary>
/// A palette: colour points at positions from 0 to 1, kept in position order. A position between
/// two points blends their colours linearly; before the first and after the last point the end
/// colour is held. The strip animations (AnalogAnim, a Keyframe of DigitalAnim) and the 2D colour
/// effects sample it.
/// </summary>
public sealed class ColorPalette : IXmlPersistable, IEnumerable<PositionedColor>
{
    private EnhancedList<PositionedColor> colors = new EnhancedList<PositionedColor>();

    public ColorPalette()
    {
    }

    /// <summary>A palette of one colour, at position 0.</summary>
    public ColorPalette(ColorRGBW color)
    {
        AddColor(new PositionedColor(new PositionValue(0), color));
    }

    public EnhancedList<PositionedColor> GetColors()
    {
        return colors;
    }

    public void SetColors(EnhancedList<PositionedColor> value)
    {
        colors = value;
    }

    /// <summary>Inserts the point after the points at the same or a lower position.</summary>
    public int AddColor(PositionedColor point)
    {
        int index = 0;
        while (index < colors.Count && colors[index].GetPosition() <= point.GetPosition())
        {
            index++;
        }

        colors.Insert(index, point);
        return index;
    }

    public int AddColor(float position, ColorRGBW color)
    {
        return AddColor(new PositionedColor(new PositionValue(position), color));
    }

    /// <summary>Appends the colour at the end of the palette (position 1), or at 0 in an empty one.</summary>
    public int AddColor(ColorRGBW color)
    {
        return AddColor(colors.Count == 0 ? 0f : 1f, color);
    }

    public ColorRGBW GetColor(PositionValue position)
    {
        if (colors.Count == 0)
        {
            return ColorRGBWs.Black;
        }

        if (position <= colors[0].GetPosition())
        {
            return colors[0].GetColor();
        }

        for (int i = 1; i < colors.Count; i++)
        {
            PositionedColor right = colors[i];
            if (position < right.GetPosition())
            {
                PositionedColor left = colors[i - 1];
                float start = (float)left.GetPosition();
                float span = (float)right.GetPosition() - start;
                float amount = span <= 0f ? 1f : ((float)position - start) / span;
                return ColorRGBW.LinearInterpolation(left.GetColor(), right.GetColor(), amount);
            }
        }

        return colors[colors.Count - 1].GetColor();
    }

    /// <summary>Mirrors the palette: a point at p moves to 1 - p, so the order reverses.</summary>
    public void Invert()
    {
        EnhancedList<PositionedColor> inverted = new EnhancedList<PositionedColor>();
        for (int i = colors.Count - 1; i >= 0; i--)
        {
            inverted.Add(new PositionedColor(new PositionValue(1f - (float)colors[i].GetPosition()), colors[i].GetColor()));
        }

        colors = inverted;
    }

    /// <summary>
    /// A style colour: each point takes its hue, saturation and value, and keeps its own white and
    /// brightness.
    /// </summary>
    public void SetColorStyle(ColorRGBW style)
    {
        foreach (PositionedColor point in colors)
        {
            point.CopyHsvFrom(style);
        }
    }

    public void Refresh(ColorRGBW style) => SetColorStyle(style);

    public ColorPalette Clone()
    {
        ColorPalette copy = new ColorPalette();
        foreach (PositionedColor point in colors)
        {
            copy.colors.Add(point.CloneSettings());
        }

        return copy;
    }

    /// <summary>Each point is one "Point" child of the element.</summary>
    public void Save(XmlSaveFile file, XmlElement element)
    {
        foreach (PositionedColor point in colors)
        {
            XmlElement pointElement = file.XmlDoc.CreateElement("Point");
            point.Save(file, pointElement);
            element.AppendChild(pointElement);
        }
    }

    /// <summary>Replaces the points with the element's; false when a point fails to load.</summary>
    public bool Load(XmlLoadFile file, XmlNode node)
    {
        colors.Clear();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name != "Point")
            {
                continue;
            }

            PositionedColor point = new PositionedColor();
            if (!point.Load(file, child))
            {
                return false;
            }

            AddColor(point);
        }

        return true;
    }

    public IEnumerator<PositionedColor> GetEnumerator() => colors.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString()
    {
        return string.Join(", ", colors.Select(point => ((float)point.GetPosition()).ToString() + ":" + point.GetColor().ToString()));
    }

    // Names the strip animation views use for the members above.
    public EnhancedList<PositionedColor> Colors => GetColors();
    public EnhancedList<PositionedColor> Points => GetColors();
    public EnhancedList<PositionedColor> GetPoints() => GetColors();
    public int InsertNewPoint(PositionValue position, ColorRGBW color) => AddColor(new PositionedColor(position, color));
    public int SafeInsert(PositionedColor point) => AddColor(point);
    public EnhancedList<PositionedColor> ebf() => GetColors();
}
