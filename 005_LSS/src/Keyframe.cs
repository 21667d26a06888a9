/*
 * Holds one keyframe of a palette animation (a time, a palette, a palette shift, a repeat factor,
 * a brightness and a transition type) and provides static routines that fill a ColorRGBW buffer
 * from keyframes. RenderTransition takes two keyframes and an amount, derives a shared shift and
 * brightness, and then runs a morph, constant or fade fill based on the first keyframe's type.
 * Morph falls back to fade when either palette has no colors. The setters clamp their values, Save
 * and Load round-trip the fields through XML, and the members at the end expose the same accessors
 * under other callers' names.
 */
global using PaletteTransition = Keyframe;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using System;
using System.Xml;

/// <summary>
/// Clone copies every field and passes the palette through ColorPalette.Clone, while
/// AddPaletteColor edits the palette this keyframe holds in place.
/// </summary>
public sealed class Keyframe : IXmlPersistable
{
    /// <summary>
    /// Palette shift, kept in 0..1 by SetPosition; RenderTransition interpolates it between two
    /// keyframes and hands it to SampleColor as shift.
    /// </summary>
    private float position;

    private TransitionType transition;

    private PositionValue time = (PositionValue)0;

    /// <summary>
    /// Scale applied to the sampling offset in SampleColor; SetRepeat keeps it in 0..1000.
    /// </summary>
    private float repeat = 1f;

    /// <summary>
    /// Factor in 0..1 that the fade branch applies to the alpha channel only, leaving R, G, B and W
    /// as blended.
    /// </summary>
    private float brightness = 1f;

    private ColorPalette palette = new ColorPalette();

    public Keyframe()
    {
    }

    /// <summary>
    /// Pixel i maps to start + i/Length*(end-start), so 4 pixels with start 0.5 and end 1 read
    /// offsets 0.5, 0.625, 0.75 and 0.875; an empty array leaves nothing to fill.
    /// </summary>
    public static void RenderTransition(ColorRGBW[] colors, Keyframe from, Keyframe to, float amount, float start, float end)
    {
        // Interpolated, then wrapped with modulus 1: positions 0.2 and 0.6 at amount 0.5 give 0.4.
        float shift = MathUtils.FloatModulo(MathUtils.LinearInterpolation(from.position, to.position, amount), 1f);
        float alpha = MathUtils.LinearInterpolation(from.brightness, to.brightness, amount);
        MathUtils.PutToRange(ref alpha, 0f, 1f);

        // Only the from keyframe's type picks the mode; a value outside the enum matches no branch
        // and leaves colors as they were.
        TransitionType type = from.transition;

        if (type == TransitionType.Morph)
        {
            if (RenderMorph(colors, from, to, amount, start, end))
            {
                return;
            }

            // RenderMorph returned false because a palette is empty, so the fade branch fills the
            // same buffer instead; constant ignores shift, repeat, brightness and the to keyframe.
            type = TransitionType.Fade;
        }

        if (type == TransitionType.Constant)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                float offset = (float)i / (float)colors.Length;
                offset = start + offset * (end - start);
                colors[i] = from.GetPalette().GetColor((PositionValue)offset);
            }

            return;
        }

        if (type == TransitionType.Fade)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                float offset = (float)i / (float)colors.Length;
                offset = start + offset * (end - start);

                ColorRGBW colorFrom = from.SampleColor(offset, shift);
                ColorRGBW colorTo = to.SampleColor(offset, shift);

                float r = MathUtils.LinearInterpolation((float)colorFrom.R, (float)colorTo.R, amount);
                float g = MathUtils.LinearInterpolation((float)colorFrom.G, (float)colorTo.G, amount);
                float b = MathUtils.LinearInterpolation((float)colorFrom.B, (float)colorTo.B, amount);
                float w = MathUtils.LinearInterpolation((float)colorFrom.W, (float)colorTo.W, amount);
                float a = MathUtils.LinearInterpolation((float)colorFrom.A, (float)colorTo.A, amount);

                // Byte casts truncate; A blended from 200 to 100 at amount 0.5 is 150, and
                // brightness 0.5 then stores 75.
                colors[i] = new ColorRGBW((byte)r, (byte)g, (byte)b, (byte)w, (byte)(a * alpha));
            }
        }
    }

    /// <summary>
    /// Builds a temporary palette whose stops pair up entries of both palettes, then samples it
    /// over the offset window; returns false without touching colors when either palette is empty.
    /// Shift, repeat and brightness are not used on this path.
    /// </summary>
    private static bool RenderMorph(ColorRGBW[] colors, Keyframe from, Keyframe to, float amount, float start, float end)
    {
        EnhancedList<PositionedColor> fromColors = from.GetPalette().GetColors();
        EnhancedList<PositionedColor> toColors = to.GetPalette().GetColors();

        if (fromColors.Count == 0 || toColors.Count == 0)
        {
            return false;
        }

        ColorPalette morphed = new ColorPalette();
        // The larger palette sets the stop count and the smaller one is stretched by index: with 2
        // and 4 colors the from indices run 0, 0, 1, 1 and the to indices run 0, 1, 2, 3.
        int count = Math.Max(fromColors.Count, toColors.Count);

        for (int i = 0; i < count; i++)
        {
            int fromIndex = (int)((float)i / (float)count * fromColors.Count);
            int toIndex = (int)((float)i / (float)count * toColors.Count);

            ColorRGBW color = ColorRGBW.LinearInterpolation(fromColors[fromIndex].GetColor(), toColors[toIndex].GetColor(), amount);

            float fromPosition = MathUtils.FloatModulo((float)fromColors[fromIndex].GetPosition());
            float toPosition = MathUtils.FloatModulo((float)toColors[toIndex].GetPosition());
            float morphedPosition = MathUtils.LinearInterpolation(fromPosition, toPosition, amount);

            PositionedColor entry = new PositionedColor();
            entry.SetPosition((PositionValue)morphedPosition);
            entry.SetColor(color);
            morphed.GetColors().Add(entry);
        }

        for (int i = 0; i < colors.Length; i++)
        {
            float offset = (float)i / (float)colors.Length;
            offset = start + offset * (end - start);
            colors[i] = morphed.GetColor((PositionValue)offset);
        }

        return true;
    }

    /// <summary>
    /// Samples the keyframe's palette evenly over 0..1, so 4 pixels read offsets 0, 0.25, 0.5 and
    /// 0.75; FillFromPalette does the same with a palette passed in directly.
    /// </summary>
    public static void FillConstant(ColorRGBW[] colors, Keyframe keyframe, float start, float end)
    {
        for (int i = 0; i < colors.Length; i++)
        {
            float offset = (float)i / (float)colors.Length;
            colors[i] = keyframe.GetPalette().GetColor((PositionValue)offset);
        }
    }

    public static void FillFromPalette(ColorRGBW[] colors, ColorPalette palette)
    {
        for (int i = 0; i < colors.Length; i++)
        {
            float offset = (float)i / (float)colors.Length;
            colors[i] = palette.GetColor((PositionValue)offset);
        }
    }

    public PositionValue GetTime()
    {
        return time;
    }

    public void SetTime(PositionValue value)
    {
        time = value;
    }

    public float GetRepeat()
    {
        return repeat;
    }

    public void SetRepeat(float value)
    {
        repeat = value;
        MathUtils.PutToRange(ref repeat, 0f, 1000f);
    }

    public float GetPosition()
    {
        return position;
    }

    public void SetPosition(float value)
    {
        position = value;
        MathUtils.PutToRange(ref position, 0f, 1f);
    }

    public void AddPaletteColor(ColorRGBW color)
    {
        palette.AddColor(color);
    }

    public ColorPalette GetPalette()
    {
        return palette;
    }

    public void SetPalette(ColorPalette value)
    {
        palette = value;
    }

    public float GetBrightness()
    {
        return brightness;
    }

    public void SetBrightness(float value)
    {
        brightness = value;
        MathUtils.PutToRange(ref brightness, 0f, 1f);
    }

    public TransitionType GetTransitionType()
    {
        return transition;
    }

    public void SetTransitionType(TransitionType value)
    {
        transition = value;
    }

    /// <summary>
    /// Subtracts shift, scales by repeat and wraps with FloatModulo before sampling; offset 0.3,
    /// shift 0.1 and repeat 2 give 0.4 before wrapping.
    /// </summary>
    public ColorRGBW SampleColor(float offset, float shift)
    {
        float value = (offset - shift) * repeat;
        value = MathUtils.FloatModulo(value);
        return palette.GetColor((PositionValue)value);
    }

    public Keyframe Clone()
    {
        Keyframe copy = new Keyframe();
        copy.time = time;
        copy.repeat = repeat;
        copy.position = position;
        copy.brightness = brightness;
        copy.palette = palette.Clone();
        copy.transition = transition;
        return copy;
    }

    public void Save(XmlSaveFile file, XmlElement parentElement)
    {
        // Each value becomes its own child element, Transition as its enum integer; the Palette
        // element is filled first and then appended.
        PositionValue.SaveElement(file, parentElement, "Time", time);
        XmlUtils.AppendElement(file.XmlDoc, parentElement, "Repeat", repeat.ToString());
        XmlUtils.AppendElement(file.XmlDoc, parentElement, "Position", position.ToString());
        XmlUtils.AppendElement(file.XmlDoc, parentElement, "Brightness", brightness.ToString());
        XmlUtils.AppendElement(file.XmlDoc, parentElement, "Transition", ((int)transition).ToString());

        XmlElement paletteElement = file.XmlDoc.CreateElement("Palette");
        palette.Save(file, paletteElement);
        parentElement.AppendChild(paletteElement);
    }

    /// <summary>
    /// Every child node is offered to each reader in turn, so element order does not matter. The
    /// result is true only after at least five successful reads among Time, Repeat, Position,
    /// Brightness and Palette; Transition is read but not counted.
    /// </summary>
    public bool Load(XmlLoadFile file, XmlNode parentElement)
    {
        int loaded = 0;

        for (XmlNode node = parentElement.FirstChild; node != null; node = node.NextSibling)
        {
            if (PositionValue.TryLoadElement(file, node, "Time", ref time))
            {
                loaded++;
            }

            // Load accepts Repeat from 0 up to float.MaxValue, and Position and Brightness only in
            // 0..1.
            if (XmlUtils.TryToLoadFloat(node, "Repeat", 0f, float.MaxValue, ref repeat))
            {
                loaded++;
            }

            if (XmlUtils.TryToLoadFloat(node, "Position", 0f, 1f, ref position))
            {
                loaded++;
            }

            if (XmlUtils.TryToLoadFloat(node, "Brightness", 0f, 1f, ref brightness))
            {
                loaded++;
            }

            if (XmlUtils.TryToLoadEnumAsInt(node, "Transition", typeof(TransitionType), out int transitionValue))
            {
                transition = (TransitionType)transitionValue;
            }

            if (node.Name == "Palette" && palette.Load(file, node))
            {
                loaded++;
            }
        }

        return loaded >= 5;
    }

    public override string ToString()
    {
        return palette.ToString() + " (" + ((float)time).ToString() + ", R:" + repeat.ToString() + ", P:" + position.ToString() + ", B:" + brightness.ToString();
    }

    /// <summary>
    /// Save writes these numeric values, so renumbering them changes how saved files load.
    /// </summary>
    public enum TransitionType
    {
        Fade = 0,
        Morph = 1,
        Constant = 2,
    }

    // Names the PaletteTransition callers use (joined from src/PaletteTransition.cs).
    public void AddColor(ColorRGBW color) => AddPaletteColor(color);
    public PaletteTransition Duplicate() => Clone();

    // Names the strip animation views and image generators use for the members above.
    public PositionValue Time => GetTime();
    /// <summary>
    /// Every member from here to the end forwards to an accessor above and adds no state; the
    /// setters still clamp through SetRepeat, SetPosition and SetBrightness.
    /// </summary>
    public PositionValue FramePosition => GetTime();
    public PositionValue GetTimeCode() => GetTime();
    public void SetTimeCode(PositionValue value) => SetTime(value);
    public void MoveTo(PositionValue value) => SetTime(value);
    public void jmw(PositionValue value) => SetTime(value);
    public float Repeat { get => GetRepeat(); set => SetRepeat(value); }
    public float NumColorRepeats => GetRepeat();
    public float GetRepeatCount() => GetRepeat();
    public void SetRepeatCount(float value) => SetRepeat(value);
    public void jmy(float value) => SetRepeat(value);
    public float PalettePosition => GetPosition();
    public float GetPalettePosition() => GetPosition();
    public void MovePaletteTo(float value) => SetPosition(value);
    public void jna(float value) => SetPosition(value);
    public ColorPalette KeyColors => GetPalette();
    public ColorPalette Palette => GetPalette();
    public ColorPalette jnc() => GetPalette();
    public ColorPalette PaletteChange => GetPalette();
    public float Brightness => GetBrightness();
    public void jnf(float value) => SetBrightness(value);
    public TransitionType Transition => GetTransitionType();
    public static void CreatePaleteColors(ColorRGBW[] colors, ColorPalette palette) => FillFromPalette(colors, palette);
    public static void CopyPaletteToSLines(ColorRGBW[] colors, ColorPalette palette) => FillFromPalette(colors, palette);
}
