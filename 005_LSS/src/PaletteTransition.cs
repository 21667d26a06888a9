/*
 * Describes one keyframe of a palette animation: start time, repeat factor, scroll position,
 * brightness, transition mode and a color gradient, with clamping setters and XML persistence.
 * RenderTransition blends two keyframes into an output array for a blend factor morphAlpha over
 * the gradient range startOffset to endOffset, using the transition mode of prev alone. Morph
 * builds an interpolated gradient in CalculateMorphTransition and drops to Fade when that reports
 * an empty palette; Constant samples only prev's gradient; Fade samples both keyframes per pixel
 * and mixes the channels. The Fill helpers sample a single gradient evenly across the array.
 */
using System.Xml;

using FenbeRa.Performance;
using FenbeRa.Mathematics;
using FenbeRa.Xml;
using FenbeRa.SystemUtils;

public sealed class PaletteTransition: IXmlPersistable
{
    /// <summary>
    /// Save writes these numeric values, so changing them alters how stored files load.
    /// </summary>
    public enum TransitionType
    {
        Fade = 0,
        Morph = 1,
        Constant = 2
    }

    private PreviewContext _startDate = (PreviewContext)0;
    private float _repeat = 1;
    private float _position = 0;
    private float _brightness = 1;
    private TransitionType _transition;

    private ColorGradient _pltFlux = new ();

    public PaletteTransition() { }

    public static void RenderTransition(ColorRGBW[] outputColors, PaletteTransition prev, PaletteTransition next, float morphAlpha, float startOffset, float endOffset)
    {
        // Position is interpolated linearly and only then wrapped by modulo 1, so prev 0.8 and
        // next 0.4 at alpha 0.5 give 0.6 rather than crossing zero.
        float position = MathUtils.FloatModulo(MathUtils.LinearInterpolation(prev._position, next._position, morphAlpha), 1);
        float brightness = MathUtils.LinearInterpolation(prev._brightness, next._brightness, morphAlpha);
        MathUtils.PutToRange(ref brightness, 0, 1);

        // Only prev's mode is consulted; next's mode has no effect here.
        var morphFlag = prev._transition;

        if (morphFlag == TransitionType.Morph)
        {
            if (CalculateMorphTransition(outputColors, prev, next, morphAlpha, startOffset, endOffset))
                return;

            morphFlag = TransitionType.Fade;
        }

        if (TransitionType.Constant == morphFlag)
        {
            // constant color

            for (int i = 0; i < outputColors.Length; ++i)
            {
                // Pixel i maps to a point in [0,1) and then into the offset range; with 4 pixels,
                // start 0.2 and end 0.6 the samples are 0.2, 0.3, 0.4 and 0.5, so endOffset itself
                // is never reached.
                float x = (float)i / outputColors.Length;
                x = startOffset + x * (endOffset - startOffset);

                // Constant ignores morphAlpha, position, repeat and brightness and shows prev's
                // gradient alone.
                outputColors[i] = prev.GetPalette().GetGradientColor((PreviewContext)x);
            }

            return;
        }

        if (TransitionType.Fade == morphFlag)
        {
            // NORMAL FADER

            ColorRGBW prevColor = ColorsRGBW.Black, nextColor = ColorsRGBW.Black;

            for (int l = 0; l < outputColors.Length; l++)
            {
                float x = ((float) l) / outputColors.Length;
                x = startOffset + x * (endOffset - startOffset);

                // Each keyframe applies its own repeat factor to the shared interpolated position
                // before the colors are mixed.
                prevColor = prev.SampleColor(x, position);
                nextColor = next.SampleColor(x, position);

                float r = MathUtils.LinearInterpolation(prevColor.R, nextColor.R, morphAlpha);
                float g = MathUtils.LinearInterpolation(prevColor.G, nextColor.G, morphAlpha);
                float b = MathUtils.LinearInterpolation(prevColor.B, nextColor.B, morphAlpha);
                float w = MathUtils.LinearInterpolation(prevColor.W, nextColor.W, morphAlpha);
                float a = MathUtils.LinearInterpolation(prevColor.A, nextColor.A, morphAlpha);

                // Channels are truncated to bytes and only alpha is scaled by brightness, so alpha
                // 200 at brightness 0.5 becomes 100.
                outputColors[l] = new ColorRGBW((byte) r,
                            (byte) g,
                            (byte) b,
                            (byte) w,
                            (byte) (a * brightness));
            }
        }
    }

    /// <summary>
    /// Calculate morph the transision and output the results into outputColors
    /// </summary>
    /// <returns>true is successful; false is not, and fall back to fade transition</returns>
    static private bool CalculateMorphTransition(ColorRGBW[] outputColors, PaletteTransition prev, PaletteTransition next, float morphAlpha, float startOffset, float endOffset)
    {
        // fall back to fade if any of the palettes is empty
        if (prev.GetPalette().GetEntries().Count == 0
            || next.GetPalette().GetEntries().Count == 0)
            return false;

        var tempPaletteAThisFrame = prev.GetPalette().GetEntries();
        var tempPaletteBThisFrame = next.GetPalette().GetEntries();

        // fall back to fade if any of the palettes is empty
        if (tempPaletteAThisFrame.Count == 0
            || tempPaletteBThisFrame.Count == 0)
            return false;

        // This returns the total number of color that should be in a palette, and start morphing each single colors.
        int totalNumberOfMorphingColors = System.Math.Max(tempPaletteAThisFrame.Count, tempPaletteBThisFrame.Count);
        // The morphed gradient has as many stops as the larger palette, and each stop pairs
        // proportionally chosen stops of both palettes.
        ColorGradient morphingPalette = new ();
        for (int i = 0; i < totalNumberOfMorphingColors; ++i)
        {
            // With 2 stops in A and 4 in B, i = 0..3 picks A indexes 0, 0, 1, 1 and B indexes 0,
            // 1, 2, 3.
            int indexFromA = (int)((((float)i) / totalNumberOfMorphingColors) * tempPaletteAThisFrame.Count);
            int indexFromB = (int)((((float)i) / totalNumberOfMorphingColors) * tempPaletteBThisFrame.Count);

            // performs two colors morphing
            var result = ColorRGBW.LinearInterpolation(tempPaletteAThisFrame[indexFromA].GetColor(), tempPaletteBThisFrame[indexFromB].GetColor(), morphAlpha);

            // performs position morphing for each single color
            float positionA = (float)tempPaletteAThisFrame[indexFromA].GetPosition();
            // Positions are normalized with FloatModulo before being interpolated by morphAlpha.
            positionA = MathUtils.FloatModulo(positionA);
            float positionB = (float)tempPaletteBThisFrame[indexFromB].GetPosition();
            positionB = MathUtils.FloatModulo(positionB);

            float morphingPosition = MathUtils.LinearInterpolation(positionA, positionB, morphAlpha);

            PaletteEntry entry = new ();
            entry.SetPosition((PreviewContext)morphingPosition);
            entry.SetColor(result);
            // Stops are appended in index order, not re-sorted by the morphed positions.
            morphingPalette.GetEntries().Add(entry);
        }

        for (int l = 0; l < outputColors.Length; l++)
        {
            float x = ((float)l) / outputColors.Length;
            x = startOffset + x * (endOffset - startOffset);

            // Morph output ignores both keyframes' position, repeat and brightness.
            outputColors[l] = morphingPalette.GetGradientColor((PreviewContext)x);
        }

        return true;
    }

    /// <summary>
    /// Calculate the whole output based on constant transition
    /// </summary>
    public static void FillWithTransition(ColorRGBW[] destColors, PaletteTransition line, float repeat_startDate, float offsetMultiplier)
    {
        for (int l = 0; l < destColors.Length; ++l)
        {
            // Samples are evenly spaced from 0 upward, for example 0, 0.25, 0.5 and 0.75 for four
            // colors, using only line's gradient.
            float x = ((float)l) / destColors.Length;

            destColors[l] = line.GetPalette().GetGradientColor((PreviewContext)x);
        }
    }

    public static void FillWithPalette(ColorRGBW[] destColors, ColorGradient palette)
    {
        for (int l = 0; l < destColors.Length; ++l)
        {
            float x = ((float)l) / destColors.Length;

            // Same even spacing as FillWithTransition, read from the given gradient.
            destColors[l] = palette.GetGradientColor((PreviewContext)x);
        }
    }

    public PreviewContext GetTime() => _startDate;

    public void SetTime(PreviewContext value)
    {
        _startDate = value;
    }

    public float GetRepeat() => _repeat;

    public void SetRepeat(float value)
    {
        _repeat = value;
        // Repeat is clamped to 0..1000 here, while Load accepts any value from 0 to
        // float.MaxValue.
        MathUtils.PutToRange(ref _repeat, 0, 1000);
    }

    public float GetPosition() => _position;

    public void SetPosition(float value)
    {
        _position = value;
        MathUtils.PutToRange(ref _position, 0, 1);
    }

    public void AddColor(ColorRGBW color)
    {
        _pltFlux.AddColor(color);
    }

    public ColorGradient GetPalette() => _pltFlux;

    public void SetPalette(ColorGradient value)
    {
        // The gradient is stored by reference, so later edits to value show up in this keyframe.
        _pltFlux = value;
    }

    public float GetBrightness() => _brightness;

    public void SetBrightness(float value)
    {
        _brightness = value;
        MathUtils.PutToRange(ref _brightness, 0, 1);
    }

    public TransitionType GetTransitionType() => _transition;

    public void SetTransitionType(TransitionType value)
    {
        _transition = value;
    }

    public ColorRGBW SampleColor(float coordinate, float skew)
    {
        // The coordinate is shifted back by skew and scaled by repeat before wrapping; coordinate
        // 0.8, skew 0.1 and repeat 2 give 1.4 before FloatModulo.
        float positionShifting = (coordinate - skew) * _repeat;
        positionShifting = MathUtils.FloatModulo(positionShifting);

        return _pltFlux.GetGradientColor((PreviewContext)positionShifting);
    }

    public PaletteTransition Duplicate()
    {
        PaletteTransition line = new ();
        line._startDate = _startDate;
        line._repeat = _repeat;
        line._position = _position;
        line._brightness = _brightness;
        // The gradient is copied through Clone rather than shared by reference, unlike SetPalette.
        line._pltFlux = _pltFlux.Clone ();
        line._transition = _transition;
        return line;
    }

    public void Save(XmlSaveFile file, XmlElement node)
    {
        PreviewContext.Save(file, node, "Time", _startDate);
        // float.ToString() uses the current culture's number format.
        XmlUtils.AppendElement(file.XmlDoc, node, "Repeat", _repeat.ToString());
        XmlUtils.AppendElement(file.XmlDoc, node, "Position", _position.ToString());
        XmlUtils.AppendElement(file.XmlDoc, node, "Brightness", _brightness.ToString());
        XmlUtils.AppendElement(file.XmlDoc, node, "Transition", ((int)_transition).ToString());

        // The gradient is written under its own Palette element, which Load looks for by name.
        XmlElement root = file.XmlDoc.CreateElement("Palette");

        _pltFlux.Save(file, root);

        node.AppendChild(root);
    }

    public bool Load(XmlLoadFile file, XmlNode node)
    {
        int loadedCount = 0;

        XmlNode currentNode = node.FirstChild;

        while (currentNode != null)
        {
            if (PreviewContext.Load(file, currentNode, "Time", ref _startDate))
                ++loadedCount;

            if (XmlUtils.TryToLoadFloat(currentNode, "Repeat", 0, float.MaxValue, ref _repeat))
                ++loadedCount;

            if (XmlUtils.TryToLoadFloat(currentNode, "Position", 0, 1, ref _position))
                ++loadedCount;

            if (XmlUtils.TryToLoadFloat(currentNode, "Brightness", 0, 1, ref _brightness))
                ++loadedCount;

            // Transition is read but not counted, so the five required reads are Time, Repeat,
            // Position, Brightness and Palette; a missing Transition keeps the current mode.
            if (XmlUtils.TryToLoadEnumAsInt(currentNode, "Transition", typeof(TransitionType), out int transition))
                _transition = (TransitionType)transition;

            if (currentNode.Name == "Palette" && _pltFlux.Load(file, currentNode))
                ++loadedCount;

            currentNode = currentNode.NextSibling;
        }

        return loadedCount >= 5;
    }

    public override string ToString()
    {
        return _pltFlux.ToString()
            + " ("
            + ((float)_startDate).ToString()
            + ", R:" + _repeat.ToString()
            + ", P:" + _position.ToString()
            + ", B:" + _brightness.ToString()
            + ")";
    }
}
