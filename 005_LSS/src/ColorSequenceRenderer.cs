/*
 * Turns a timed list of color-fade settings into LED colors. CalculateSequence finds the entry
 * active at the stored play position and, during that entry's fade-out tail, blends its colors
 * toward the next entry's colors. ReadItems writes the result into every stored module through
 * ExecuteNonSK, which spreads the colors cyclically over each module's pixel groups or blanks
 * modules not chosen by ShouldEditModuleLEDs. When a preview list is given, the filled LED set is
 * also drawn into a new bitmap and appended as a BlendSample. All inputs are copied in the
 * constructor, so one instance always renders the same play position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using SkiaSharp;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using Color = FenbeRa.Performance.ColorRGBW;

public sealed class ColorSequenceRenderer : ExtensionBase
{
    #region Constructor
    /// <summary>
    /// Copies the three collections element by element into the instance's own containers, so later
    /// adds or removes on the caller's collections do not change what ReadItems renders; the
    /// StripLayout and ColorFadeSettings objects themselves are shared.
    /// </summary>
    public ColorSequenceRenderer(Dictionary<int, StripLayout> modules, List<int> moduleIndices, List<ColorFadeSettings> colorSequener, int imCounter, double playTime, int skPreviewWidth, int skPreviewHeight)
    {
        foreach (var item in modules)
        {
            _modules.Add(item.Key, item.Value);
        }

        foreach (var item in moduleIndices)
        {
            _moduleIndices.Add(item);
        }

        foreach (var cs in colorSequener)
        {
            _colorSequener.Add(cs);
        }

        _imCounter = imCounter;
        _playTime = playTime;
        _skPreviewWidth = skPreviewWidth;
        _skPreviewHeight = skPreviewHeight;
    }
    #endregion // Constructor

    #region Methods
    public override void ReadItems(ref LedStripSet leds, ref List<BlendSample> imageSequener)
    {
        Color[] values = CalculateSequence(_playTime);

        // A null or empty result leaves leds and the preview list untouched. This happens when the
        // total duration is zero or when an entry with no colors is returned directly.
        if (values == null || values.Length == 0)
            return;

        foreach (var item in _modules)
        {
            int index = item.Key;
            StripLayout mod = item.Value;

            ExecuteNonSK(index, mod, ref leds, values);
        }

        // The preview is drawn after all modules have been written, so it shows this frame's
        // colors. The bitmap is not disposed here; it is handed to the BlendSample that is added
        // to the list.
        if (imageSequener != null)
        {
            SKBitmap bitmap = new SKBitmap(_skPreviewWidth, _skPreviewHeight, false);

            // Set transarent color
            Rect r2 = new Rect(0, 0, bitmap.Width, bitmap.Height);
            using (SKCanvas ctx = new SKCanvas(bitmap))
            {
                using (SKPaint paint = new SKPaint())
                {
                    paint.Color = SKColors.Transparent;
                    ctx.DrawBitmap(bitmap, new SKRect(0, 0, _skPreviewWidth, _skPreviewHeight), paint);
                }

                ApplicationController.GetInstance().Context.PreviewRenderer.Draw(
                    leds,
                    ctx,
                    r2,
                    2f);
            }

            imageSequener.Add(new BlendSample(new UnitRectProvider(), bitmap));                
        }
    }
    /// <summary>
    /// Lays the entry durations end to end and scales their sum by playTime. The position wraps
    /// with modulo, and the loop finds the entry whose span contains it. Example: durations 1000
    /// and 500 with playTime 0.9 give position 1350, which falls in entry 1 (1000 to 1500) at
    /// offset 350; the next entry wraps to index 0.
    /// </summary>
    FenbeRa.Performance.ColorRGBW[] CalculateSequence(
        double playTime)
    {
        long totalInterferenceTime = _colorSequener.Sum(xn => xn.GetDuration());

        // Infernce mod 0 for special cases
        if (totalInterferenceTime == 0)
            return null;

        // Calculate interference time
        long interferenceTime = (long)(totalInterferenceTime * playTime);

        // A single entry, or an _imCounter that Arrays.IsInArrayRange accepts for the list,
        // returns that entry's colors directly with no fading.
        if (_colorSequener.Count == 1)
            return _colorSequener[0].GetColors().ToArray();

        if (Arrays.IsInArrayRange(_imCounter, _colorSequener))
            return _colorSequener[_imCounter].GetColors().ToArray();

        interferenceTime = interferenceTime % totalInterferenceTime;

        int lastIndex = 0;
        long lastInterTime = 0;
        for (; lastInterTime < totalInterferenceTime; lastIndex++)
        {
            if (interferenceTime < lastInterTime + _colorSequener[lastIndex].GetDuration())
                break;
            lastInterTime += _colorSequener[lastIndex].GetDuration();
        }

        ColorFadeSettings leftOutput = _colorSequener[lastIndex];
        int nextIndex = MathUtils.SafeModulo((lastIndex + 1), _colorSequener.Count);
        ColorFadeSettings rightOutput = _colorSequener[nextIndex];

        long offset = interferenceTime - lastInterTime;

        // interfStart is the fade length (fade-out fraction times duration), and interfEnd is the
        // offset where blending begins, so only the entry's last part fades. With fraction 0.4 and
        // duration 500, the fade runs from offset 300 to 500, and offset 350 gives intr = 50 / 200
        // = 0.25.
        long interfStart = (long)(leftOutput.GetFadeoutPerc() * leftOutput.GetDuration());
        long interfEnd = leftOutput.GetDuration() - interfStart;

        // Real any play color if it is real infernce or before start of not real infernece
        if (interfStart <= 0 || offset < interfEnd)
            return leftOutput.GetColors().ToArray();

        List<Color> leftColors = leftOutput.GetColors();
        List<Color> rightColors = rightOutput.GetColors();

        // An entry with no colors blends as one all-zero color, so the modulo steps below never
        // use a zero count.
        if (leftColors.Count == 0)
            leftColors = new List<Color>()
            {
                new Color(0, 0, 0, 0, 0)
            };
        if (rightColors.Count == 0)
            rightColors = new List<Color>()
            {
                new Color(0, 0, 0, 0, 0)
            };

        // The output length is the least common multiple of both counts, so each list is walked a
        // whole number of times. For example, 2 left colors and 3 right colors give 6 outputs,
        // pairing A-X, B-Y, A-Z, B-X, A-Y, B-Z.
        int numColorsInterp = MathUtils.LeastCommonMultiple(leftColors.Count, rightColors.Count);
        float intr = (float)(offset - interfEnd) / (float)interfStart;

        // Use linear interpolation between the colors
        Color[] interpColors = new Color[numColorsInterp];
        int ia = 0;
        int ib = 0;

        for (int i = 0; i < numColorsInterp; i++)
        {
            Color ia1 = leftColors[ia++];
            ia %= leftColors.Count;

            Color ib1 = rightColors[ib++];
            ib %= rightColors.Count;

            // Each channel is interpolated on its own, and the cast truncates the result to a
            // byte.
            interpColors[i] = new Color(
                (byte)MathUtils.LinearInterpolation(ia1.R, ib1.R, intr),
                (byte)MathUtils.LinearInterpolation(ia1.G, ib1.G, intr),
                (byte)MathUtils.LinearInterpolation(ia1.B, ib1.B, intr),
                (byte)MathUtils.LinearInterpolation(ia1.W, ib1.W, intr),
                (byte)MathUtils.LinearInterpolation(ia1.A, ib1.A, intr)
                );
        }
        // Return result
        return interpColors;
    }
    /// <summary>
    /// Builds one ColorCell per module. An unselected module gets a blank cell, and a selected one
    /// gets one PixelGroup per layout entry. valuesIndex carries on across groups and wraps at the
    /// end of values, so with 3 values and two groups of 2 colors the groups receive v0,v1 and then
    /// v2,v0.
    /// </summary>
    private void ExecuteNonSK(int index, StripLayout mod, ref LedStripSet leds, Color[] values)
    {
        ColorCell cell;

        if (!ShouldEditModuleLEDs(index))
        {
            cell = ColorCell.CreateBlank(mod, 0);
            leds.SetStrip(index, cell);
            return;
        }

        cell = new ColorCell();

        int valuesIndex = 0;
        foreach (PixelGroup2 verObj in mod.Entries())
        {
            Color[] mapValues;

            int valuesCount = verObj.GetPoints().Count;
            // Only a layout whose IsReversed() is true takes one color per point; otherwise each
            // group gets a single color.
            if (!mod.IsReversed())
            {
                valuesCount = 1;
            }
            mapValues = new Color[valuesCount];
            for (int k = 0; k < mapValues.Length; ++k)
            {
                mapValues[k] = values[valuesIndex++];
                valuesIndex %= values.Length;
            }

            PixelGroup group = new PixelGroup(mapValues, verObj.GetStripKey());
            cell.GetGroups().Add(group);
        }

        leds.SetStrip(index, cell);
    }
    private bool ShouldEditModuleLEDs(int index)
    {
        // An empty selection list means every module is edited.
        if (_moduleIndices.Count == 0)
            return true;

        return _moduleIndices.Contains(index);
    }
    #endregion // Methods

    #region Private Data Members
    private double _playTime;
    private int _skPreviewWidth;
    private int _skPreviewHeight;
    private System.Collections.Generic.Dictionary<int, StripLayout> _modules = new System.Collections.Generic.Dictionary<int, StripLayout>();
    private System.Collections.Generic.List<int> _moduleIndices = new System.Collections.Generic.List<int>();
    private System.Collections.Generic.List<ColorFadeSettings> _colorSequener = new System.Collections.Generic.List<ColorFadeSettings>();
    private int _imCounter = -1;
    #endregion // Private Data Members
}
