/*
 * Keeps a palette of positioned colours and renders it as one colour per moment: for a relative
 * time it blends the two palette points around that time and fills every strip point with the
 * result. Conversion to a digital animation, offsetting, recolouring, inverting, copying, diffing,
 * XML save and load, and the preview methods all read or replace the same palette field. Rendering
 * assumes the points are in ascending position order, which ApplyOffset restores by sorting before
 * it writes the palette back.
 */
using System;
using SkiaSharp;
using FenbeRa.Performance;
using FenbeRa.Xml;
using System.Xml;
using FenbeRa.SystemUtils;
using System.Linq;
using System.Linq.Expressions;

namespace LSS.Data.Scenes.StripScene;
public class AnalogAnim : StripAnimation
{
    /// <summary>
    /// Shared by every member below; the Palette property hands out this same object, and its
    /// setter, Copy, CopyDataFrom and Clear replace it.
    /// </summary>
    private ColorPalette palette = new ColorPalette();
    /// <summary>
    /// empty constructor. should be always empty. For internal object create.
    /// </summary>
    public AnalogAnim() : base()
    {
    }

    public override string TypeName => "AnalogAnim";
    public override bool IsAnalog => true;
    public override bool IsDigital => false;
    /// <summary>
    /// Setting a style colour refreshes the palette from it; no getter is declared here.
    /// </summary>
    public override ColorRGBW ColorStyle
    {
        set
        {
            palette.Refresh(value);
        }
    }

    public ColorPalette Palette { get => palette; set => palette = value; }

    /// <summary>
    /// An animation without colour points, as a conversion from an empty digital one gives.
    /// </summary>
    public bool IsNone => !System.Linq.Enumerable.Any(palette.GetColors());

    public static AnalogAnim GenerateEmptyAnim()
    {
        return new AnalogAnim();
    }

    /// <summary>
    /// Each palette point becomes one keyframe whose palette holds only that point's colour and
    /// whose time is the point's position, so a three-point gradient gives three keyframes. StripId
    /// and TimeOffset carry over.
    /// </summary>
    public StripAnimation ConvertToDigital()
    {
        DigitalAnim result = new DigitalAnim();
        result.StripId = this.StripId;
        result.TimeOffset = this.TimeOffset;

        foreach (var c in Palette.GetColors()) {
            Keyframe keyframe = new Keyframe();
            keyframe.SetPalette(new ColorPalette(c.GetColor()));
            keyframe.SetTime((PositionValue)c.GetPosition().GetFloatVal());
            result.Keyframes.Add(keyframe);
        }
        return result;
    }

    /// <summary>
    /// Rotates the gradient by offset so that it wraps around at position 1. With zero or one
    /// colour there is nothing to rotate and the palette is left as it is.
    /// </summary>
    public void ApplyOffset(float offset) {
        if (palette.GetColors().Count <= 1)
            return;

        // The first and last colours are repeated at 0 and 1 if missing, so that the shifted range
        // covers a full cycle.
        var extendedColors = palette.GetColors().ToList();
        //none of the colors is at frame 0
        if (extendedColors[0].GetPosition().GetFloatVal() > 0) {
            var col = extendedColors[0].GetColor();
            extendedColors.Insert(0, new PositionedColor(new PositionValue(0), col));
        }
        //none of the colors is at frame 1
        if (extendedColors[extendedColors.Count - 1].GetPosition().GetFloatVal() < 1) {
            var col = extendedColors[extendedColors.Count - 1].GetColor();
            extendedColors.Add(new PositionedColor(new PositionValue(1), col));
        }

        //apply offset
        var offsetColors = extendedColors.Select(x => new PositionedColor(new PositionValue(x.GetPosition().GetFloatVal() + offset), x.GetColor())).ToList();

        //find first color > 1
        PositionedColor? pointA = null, pointB = null;
        float newColorT = 0;
        bool foundSwitch = false;
        // Finds the first neighbouring pair that straddles 1 strictly, and the fraction of the way
        // from A to B where 1 falls. Example: A at 0.7 and B at 1.3 give aDist 0.6, posInbetween
        // 0.3 and newColorT 0.5.
        for(int i=0;i< offsetColors.Count-1f;i++) {
            var colA = offsetColors[i];
            var colB = offsetColors[i + 1];

            if (!foundSwitch && colA.GetPosition().GetFloatVal() < 1 && colB.GetPosition().GetFloatVal() > 1) {
                pointA = colA;
                pointB = colB;

                //calculate pos inbetween color A and B
                var aDist = pointB.GetPosition().GetFloatVal() - pointA.GetPosition().GetFloatVal();
                var posInbetween = 1 - pointA.GetPosition().GetFloatVal();
                newColorT = (float)posInbetween / (float)aDist;

                foundSwitch = true;
                break;
            }
        }

        //actually generated the new color at x = 1
        PositionedColor? cpStart = null;
        PositionedColor? cpEnd = null;
        // The blended colour at the seam is added twice: cpStart stays at 1 to end the gradient,
        // while cpEnd is moved to 0 below to start it.
        if (foundSwitch) {
            var newColor = ColorRGBW.LinearInterpolation(pointA.GetColor(), pointB.GetColor(), newColorT);
            cpStart = new PositionedColor(new PositionValue(1), newColor);
            cpEnd = new PositionedColor(new PositionValue(1), newColor);
            offsetColors.Add(cpStart);
            offsetColors.Add(cpEnd);
        }

        //remove anything >1 and move them to the -1-0 area
        for(int i = 0; i < offsetColors.Count; i++) {
            // Points at or past 1, plus cpEnd, are moved down by 1, and results below 0 become 0.
            // Example with offset 0.3 on red at 0 and blue at 1: positions become 0.3 and 1.3, the
            // seam colour is 70% of the way to blue, and the final points sit at 0, 0.3, 0.3 and
            // 1.
            var c = offsetColors[i];

            if (c == cpStart)
                continue;
            if (c.GetPosition().GetFloatVal() >= 1 || c == cpEnd) {
                float newLocation = c.GetPosition().GetFloatVal() - 1;
                if (newLocation < 0)
                    newLocation = 0;
                offsetColors[i] = new PositionedColor(new PositionValue(newLocation), c.GetColor());
            }
        }

        //final sort
        offsetColors.Sort((a, b) => a.GetPosition().GetFloatVal().CompareTo(b.GetPosition().GetFloatVal()));

        //apply colors to pallete after clear
        palette.GetColors().Clear();
        // The list is sorted before the palette is emptied and refilled, so GenerateColors can
        // rely on ascending positions.
        foreach (var col in offsetColors)
            palette.AddColor(col);


    }

    /// <summary>
    /// anim is expected to be an AnalogAnim. Its palette is cloned rather than shared by reference,
    /// and the base data is taken through base.Copy.
    /// </summary>
    public override void CopyDataFrom(StripAnimation anim)
    {
        AnalogAnim realAnalog = anim as AnalogAnim;
        this.palette = realAnalog.palette.Clone();
        base.Copy(anim);
    }

    public void InvertAnimation()
    {
        palette.Invert();
    }

    public override ColorCell GenerateStripFrame(RenderState2 rc)
    {
        // rc.Progress is used as the relative time, and the output is sized by the point count of
        // the mapping's LED representation.
        return ColorCell.Create(rc.Mapping.LEDRepresentation, GenerateColors(
            rc.Progress,
            rc.Brightness,
            rc.Mapping.LEDRepresentation.TotalPointCount()));
    }

    public override ColorCell GenerateStripFrame(double relTime, byte alpha, StripLayout ssr)
    {
        return ColorCell.Create(ssr, GenerateColors(relTime, alpha, ssr.TotalPointCount()));
    }

    public override StripAnimation Clone()
    {
        AnalogAnim sa = new AnalogAnim();
        sa.Copy(this);
        return sa;
    }

    /// <summary>
    /// Like CopyDataFrom, this expects an AnalogAnim and takes a clone of its palette after the
    /// base copy.
    /// </summary>
    public override void Copy(StripAnimation sa)
    {
        AnalogAnim anim = sa as AnalogAnim;
        base.Copy(sa);
        palette = anim.palette.Clone();
    }

    public override void Clear()
    {
        base.Clear();
        this.palette = new ColorPalette();
    }

    /// <summary>
    /// Different point counts count as more than one difference straight away. Otherwise the time
    /// offset adds one, and each point adds one for a changed colour and one for a changed
    /// position. A single moved point gives 1 and returns false; a point that is both moved and
    /// recoloured gives 2 and returns true.
    /// </summary>
    public override bool HasMoreThanOneDiff(StripAnimation anim)
    {
        AnalogAnim realAnim = anim as AnalogAnim;
        int diffs = 0;

        if (TimeOffset != realAnim.TimeOffset)
            diffs++;

        if (Palette.GetColors().Count == realAnim.Palette.GetColors().Count) {
            //checking colorpoints
            for (int i = 0; i < Palette.GetColors().Count; i++) {
                PositionedColor cpThis = Palette.GetColors()[i];
                PositionedColor cpOther = realAnim.Palette.GetColors()[i];

                if (cpThis.GetColor() != cpOther.GetColor())
                    diffs++;

                if (cpThis.GetPosition() != cpOther.GetPosition())
                    diffs++;
            }
        }
        else
            return true;


        return diffs > 1;
    }

    public override void Recolor(ColorRGBW color)
    {
        // first find the brightest spot in the data,
        // we're going to presume that what's drawn there is "full brightness"
        float masterV = 0;
        foreach (PositionedColor colorPoint in palette.GetColors())
        {
            colorPoint.GetColor().ToHSV4_RGBW(out float _, out float _, out float _, out float _, out float colorV);
            if (masterV < colorV)
            {
                masterV = colorV;
            }
        }

        // compute maximum possible brightness increase to avoid non-linear output
        double brightnessFactor = 0;
        if (masterV > 0)
        {
            // Example: if the brightest point has V 0.5, the factor is 2. If every point has V 0,
            // the factor stays 0.
            brightnessFactor = 1 / masterV;
        }

        // Recolor all points linearly
        foreach (PositionedColor colorPoint in palette.GetColors())
        {
            colorPoint.CopyHsvScaled(color, (float)brightnessFactor);
        }
    }
    public override ColorCell GenerateFrame(RenderState2 rc)
    {
        // The animation's time offset is added to rc.Time before the strip frame is rendered.
        rc.Time += timeOffset.GetTimeVal();
        return GenerateStripFrame(rc);
    }

    public override ColorRGBW[] GeneratePreview(double relTime, byte alpha, int numOfColors)
    {
        return GenerateColors(relTime, alpha, numOfColors);
    }

    public override ColorRGBW[] GenerateGuiControlPreview(PositionValue relTime, byte alpha, int numOfColors)
    {
        // The colours are converted in place to their RGB preview form before they are returned.
        var colors = GenerateColors(relTime.GetDoubleVal(), alpha, numOfColors);
        ConvertColorsToPreview(colors);
        return colors;
    }

    /// <summary>
    /// Unlike GenerateColors, this spreads the whole palette across the width through
    /// Keyframe.CreatePaleteColors, one colour per column. Every row repeats the same strip, so the
    /// bitmap shows horizontal bands of the gradient.
    /// </summary>
    public override SKBitmap GenerateGuiControlPreview(int w, int h)
    {
        SKColor[] colors = new SKColor[w * h];
        ColorRGBW[] stripColors = new ColorRGBW[w];
        Keyframe.CreatePaleteColors(stripColors, palette);
        for (int y = 0; y < h; y++) {
            for (int x = 0; x < w; x++) {
                var stripColor = stripColors[x].ToSKColor();

                int offset = y * w + x;
                colors[offset] =  stripColor;
            }
        }
        var bitmap = new SKBitmap(w, h, false);
        bitmap.Pixels = colors;
        return bitmap;

    }

    protected override void SaveProps(XmlSaveFile saveFile, XmlElement parent)
    {
        // The palette is written inside a child element named "Palette", which LoadProps looks
        // for.
        XmlElement element = saveFile.XmlDoc.CreateElement("Palette");
        palette.Save(saveFile, element);
        parent.AppendChild(element);
    }


    protected override bool LoadProps(XmlLoadFile loadFile, XmlNode parent)
    {
        // Only children named "Palette" are read, into the existing palette. A failed load is
        // logged, but the method still returns true, and other child nodes are ignored.
        foreach (XmlNode propertyNode in parent.ChildNodes) {
            if (propertyNode.Name == "Palette") {
                if (!palette.Load(loadFile, propertyNode))
                    EZLogger.Error("Could not load analog strip animation");
                continue;
            }

        }
        return true;
    }

    public override bool ContaintsColorWithTreshold(ColorRGBW searchColor, byte treshold)
    {
        // Only R, G and B are compared; W and A are ignored. Working in int lets the bounds go
        // below 0 or above 255. Example: search (100,50,0) with threshold 10 matches a point at
        // (105,45,5).
        int sR = searchColor.R;
        int sG = searchColor.G;
        int sB = searchColor.B;
        int t = treshold;
        foreach (var colorPoint in palette.GetColors()) {
            var cR = colorPoint.GetColor().R;
            var cG = colorPoint.GetColor().G;
            var cB = colorPoint.GetColor().B;

            if (FenbeRa.Mathematics.MathUtils.IsInRange(sR, cR - t, cR + t) &&
                FenbeRa.Mathematics.MathUtils.IsInRange(sG, cG - t, cG + t) &&
                FenbeRa.Mathematics.MathUtils.IsInRange(sB, cB - t, cB + t))
                return true;

        }
        return false;
    }

    private ColorRGBW[] GenerateColors(double relTime, byte alpha, int numOfColors)
    {
        // An empty palette yields an array of default entries of the requested length.
        if (palette.GetColors().Count == 0)
            return new ColorRGBW[numOfColors];

        PositionedColor colorLeft, colorRight;
        ColorRGBW mixedColor = ColorRGBWs.Red;
        // Before the first point, the first colour is held; at or after the last point, the last
        // colour is held. In both cases its A is scaled by alpha/255 in integer maths, so A 200
        // with alpha 128 gives 100.
        if (relTime < palette.GetColors()[0].GetPosition().GetDoubleVal()) {
            mixedColor = palette.GetColors()[0].GetColor();
            mixedColor.A = (byte)(mixedColor.A * alpha / 255);
        }
        else if (palette.GetColors()[^1].GetPosition().GetDoubleVal() <= relTime) {
            mixedColor = palette.GetColors()[^1].GetColor();
            mixedColor.A = (byte)(mixedColor.A * alpha / 255);
        }
        else {
            // Here relTime is at least the first position and below the last, so a point with a
            // greater position is found at index 1 or later, and index minus 1 is valid.
            int indexOfRightColor = 0;
            for (int i = 0; i < palette.GetColors().Count; i++) {
                if (relTime < palette.GetColors()[i].GetPosition().GetDoubleVal()) {
                    indexOfRightColor = i;
                    break;
                }
            }
            colorLeft = palette.GetColors()[indexOfRightColor - 1];
            colorRight = palette.GetColors()[indexOfRightColor];
            double ratio = 0;
            // Two points at the same position keep ratio 0, which avoids dividing by zero.
            // Example: left at 0.2 with R 0, right at 0.6 with R 200, and relTime 0.3 give ratio
            // 0.25 and R 50.
            if (colorLeft.GetPosition() != colorRight.GetPosition())
                ratio = (relTime - colorLeft.GetPosition().GetDoubleVal()) / (colorRight.GetPosition().GetDoubleVal() - colorLeft.GetPosition().GetDoubleVal());

            float linearRatio = (float)ratio;
            mixedColor.R = (byte)FenbeRa.Mathematics.MathUtils.LinearInterpolation((float)colorLeft.GetColor().R, (float)colorRight.GetColor().R, linearRatio);
            mixedColor.G = (byte)FenbeRa.Mathematics.MathUtils.LinearInterpolation((float)colorLeft.GetColor().G, (float)colorRight.GetColor().G, linearRatio);
            mixedColor.B = (byte)FenbeRa.Mathematics.MathUtils.LinearInterpolation((float)colorLeft.GetColor().B, (float)colorRight.GetColor().B, linearRatio);
            mixedColor.W = (byte)FenbeRa.Mathematics.MathUtils.LinearInterpolation((float)colorLeft.GetColor().W, (float)colorRight.GetColor().W, linearRatio);
            // The blended alpha is truncated to int before it is scaled by the alpha parameter.
            mixedColor.A = (byte)((int)FenbeRa.Mathematics.MathUtils.LinearInterpolation((float)colorLeft.GetColor().A, (float)colorRight.GetColor().A, linearRatio)*alpha/255);
        }

        // Every entry gets the same colour, so the whole strip shows one colour at this moment.
        ColorRGBW[] result = new ColorRGBW[numOfColors];
        for (int i = 0; i < numOfColors; i++) {
            result[i] = mixedColor;

        }
        return result;
    }

    private void ConvertColorsToPreview(ColorRGBW[] ledColors)
    {
        for (int i = 0; i < ledColors.Length; i++) {
            ledColors[i].ConvertToRGBPreview();
        }
    }
}
