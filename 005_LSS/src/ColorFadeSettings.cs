/*
 * Holds the settings for a color fade: a list of RGBW colors, a duration in milliseconds (default
 * 1000) and a fadeout fraction (default 0.1). The values can be described as text, copied, and
 * written to or read back from XML children of a given element.
 */
using FenbeRa;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.Xml;
using System.Collections.Generic;
using System.Xml;

public sealed class ColorFadeSettings
{
    private List<ColorRGBW> _colors = new List<ColorRGBW>();
    private long _duration = 1000;
    private float _fadeoutPerc = 0.1f;

    public ColorFadeSettings()
    {
    }

    public List<ColorRGBW> GetColors()
    {
        // Returns the live list rather than a copy, so changes the caller makes alter these
        // settings directly.
        return _colors;
    }

    public void SetColors(List<ColorRGBW> colors)
    {
        _colors = colors;
    }

    public long GetDuration()
    {
        return _duration;
    }

    public void SetDuration(long time)
    {
        _duration = time;
    }

    public float GetFadeoutPercent()
    {
        return _fadeoutPerc;
    }

    public void SetFadeoutPercent(float percent)
    {
        _fadeoutPerc = percent;
        // Only this setter passes the value to PutToRange with the bounds 0 and 1.
        MathUtils.PutToRange(ref _fadeoutPerc, 0, 1);
    }

    public string GetDescription()
    {
        // For example, a duration of 2500 and a fadeout of 0.2 give "Duration: 2.5s, Fadeout:
        // 20.0% (0.5s)", because 0.2 × 2500 / 1000 = 0.5.
        return "Duration: " + (GetDuration() / 1000f).ToString("0.0") + "s, " +
            "Fadeout: " + (GetFadeoutPercent() * 100).ToString("0.0") + "% " +
            "(" + (((GetFadeoutPercent() * GetDuration()) / 1000)).ToString("0.0") + "s)";
    }

    public ColorFadeSettings Duplicate()
    {
        // Builds a new list, so adding or removing colors on the duplicate leaves this instance's
        // list unchanged.
        List<ColorRGBW> colors = new List<ColorRGBW>();
        foreach (ColorRGBW color in _colors)
        {
            colors.Add(color);
        }

        return new ColorFadeSettings()
        {
            _duration = _duration,
            _fadeoutPerc = _fadeoutPerc,
            _colors = colors
        };
    }

    public override string ToString()
    {
        return _duration + " (Colors: " + _colors.Count + ", " +
            "Fadeout:" + (_fadeoutPerc * 100).ToString("0.0") + "%)";
    }


    public void SaveSettings(XmlSaveFile file, XmlElement elem)
    {
        XmlUtils.AppendElement(file.XmlDoc, elem, "Duration", _duration.ToString());
        XmlUtils.AppendElement(file.XmlDoc, elem, "FadeoutPerc", _fadeoutPerc.ToString());
        foreach (ColorRGBW col in _colors)
        {
            // Writes one "Colors" element per color, in list order. LoadSettings adds one color
            // for each such child it can read.
            XmlUtils.SaveRGBWColor(file.XmlDoc, elem, "Colors", col);
        }
    }

    public bool LoadSettings(XmlLoadFile file, XmlNode elem)
    {
        // Clears the colors so a load replaces the list instead of appending to it. Duration and
        // fadeout keep their current values when their elements are absent.
        _colors.Clear();

        ColorRGBW col = new ColorRGBW();
        foreach (XmlNode utils in elem.ChildNodes)
        {
            if (utils.Name == "Colors")
            {
                // A Colors entry that fails to load is skipped and the loop moves on to the next
                // child.
                if (!XmlUtils.TryToLoadRGBWColor(utils, "Colors", ref col))
                    continue;
                _colors.Add(col);
            }
            else if (utils.Name == "Duration")
            {
                // Reads through the parent element by name, accepting values from 0 to
                // long.MaxValue.
                XmlUtils.TryToLoadInt64(elem, "Duration", 0, long.MaxValue, ref _duration);
            }
            else if (utils.Name == "FadeoutPerc")
            {
                XmlUtils.TryToLoadFloat(elem, "FadeoutPerc", 0, float.MaxValue, ref _fadeoutPerc);
            }

        }

        // Returns true whatever was found, including when no child matched.
        return true;
    }
}
