/*
 * Models an LED strip as a group of LED Bezier curves and turns it into sampled LED paths and
 * color frames for output and preview. Display settings (glow size, preview density, maximum
 * brightness, name) are clamped and announced through ReactiveUI, and are persisted in binary and
 * XML form. RebuildRepresentations builds three paths from the curves: the full LED path, a cloned
 * snapshot of it, and a preview path sampled at the preview density. The path getters build them
 * on first use, and RefreshForCurve updates one segment once they exist. BuildFrame turns any path
 * into a ColorFrame and paints selected runs in the highlight color.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Avalonia;
using FenbeRa.Bezier;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class LedStrip : 
    AbstractBezierGroup<LedBezierCurve>, 
    IXmlPersistable,
    IPlugin
{
    protected int groupId;
    protected string stripName;

    public int Id
    {
        get { return groupId; }
        set
        {
            groupId = value;
        }
    }
    public string Name
    {
        get { return stripName; }
        set
        {
            if (stripName == value)
                return;

            stripName = value;

            this.RaisePropertyChanged("Name");
            this.RaisePropertyChanged("NameReadOnly");
        }
    }
    public string NameReadOnly
    {
        get { return stripName; }
    }

    /// <summary>
    /// Shared by every strip: the preview limit starts at 30 and the glow size limit at 10.
    /// </summary>
    static float _PadSize = 30;
    static float _DotSize = 10;
    public static float GetGlowSizeLimit()
    {
        return _DotSize;
    }
    public static void SetGlowSizeLimit(float Size)
    {
        _DotSize = Size;
        MathUtils.PutToRange(ref _DotSize, 0, 100);
    }

    public static float GetPreviewLimit()
    {
        return _PadSize;
    }
    /// <summary>
    /// The early return compares the unclamped input with the stored value; an input of 1500 is
    /// stored as 1000.
    /// </summary>
    public static void SetPreviewLimit(float Size)
    {
        if (_PadSize == Size)
            return;

        _PadSize = Size;
        MathUtils.PutToRange(ref _PadSize, 1, 1000);
    }

    float _GlowSize;
    float _MaxBrightness;
    float _PreviewDensity;
    bool _IsAnalog;
    StripPath _LEDRepresentation;
    StripPath _LEDRepresentationSnapshot;
    StripPath _LEDReadyPreviewRepresentation;

    public float MaxBrightness
    {
        get { return _MaxBrightness; }
        set 
        {
            if (_MaxBrightness == value)
                return;

            _MaxBrightness = value;
            // Clamped to 0..100 after assignment. RebuildRepresentations divides it by 100, so 50
            // gives a factor of 0.5, and the paths see the change only at the next rebuild.
            MathUtils.PutToRange(ref _MaxBrightness, 0, 100);
            this.RaisePropertyChanged("MaxBrightness");
            this.RaisePropertyChanged("MaxBrightnessReadOnly");
        }
    }
    public float MaxBrightnessReadOnly
    {
        get { return _MaxBrightness; }
    }

    public float PreviewDensity
    {
        get { return _PreviewDensity; }
        set 
        {
            if (_PreviewDensity == value)
                return;

            _PreviewDensity = value;
            // Only the preview path is resampled, and only if it has been built already; otherwise
            // the new density is used at the first build.
            _LEDReadyPreviewRepresentation?.SampleStrip(this, this._PreviewDensity);
            this.RaisePropertyChanged("PreviewDensity");
            this.RaisePropertyChanged("PreviewDensityReadOnly");
        }
    }
    public float PreviewDensityReadOnly
    {
        get { return _PreviewDensity; }
    }

    public float GlowSize
    {
        get { return _GlowSize; }
        set 
        {
            // There is no equality check here, so both notifications are raised on every set.
            _GlowSize = value;
            MathUtils.PutToRange(ref _GlowSize, 0, 100);
            this.RaisePropertyChanged("GlowSize");
            this.RaisePropertyChanged("GlowSizeReadOnly");
        }
    }
    public float GlowSizeReadOnly
    {
        get { return _GlowSize; }
    }

    public List<LedBezierCurve> Segments
    {
        get { return curves; }
    }

    public bool IsDigital
    {
        get { return !_IsAnalog; }
    }

    public bool IsAnalog
    {
        get { return _IsAnalog; }
        // Raises no notification and rebuilds nothing; the analog or digital mode reaches the
        // paths only when RebuildRepresentations next runs.
        set
        {
            this._IsAnalog = value;
        }
    }

    public int NumOfLEDs
    {
        get
        {
            // Sums the LED counts of all segments; a strip with no curves gives 0.
            int retval = 0;
            foreach (LedBezierCurve seg in curves)
                retval += seg.NumOfLEDs;
            return retval;
        }
    }

    public StripPath LEDRepresentation
    {
        get
        {
            if (_LEDRepresentation == null)
                RebuildRepresentations();

            return _LEDRepresentation;
        }
    }

    /// <summary>
    /// Not built lazily: it stays null until RebuildRepresentations has run, either directly or
    /// through Load.
    /// </summary>
    public StripPath LEDRepresentationSnapshot
    {
        get { return _LEDRepresentationSnapshot;  }
    }

    public StripPath PreviewRepresentation
    {
        get
        {
            if (_LEDReadyPreviewRepresentation == null)
                RebuildRepresentations();

            return _LEDReadyPreviewRepresentation;
        }
    }
    public Rect Bounds
    {
        get
        {
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float x, y;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            // Reads the field rather than the lazy property, so the LED path must already have
            // been built.
            foreach (PointSeries ledSeg in _LEDRepresentation.GetRuns())
            {
                foreach (Vertex led in ledSeg.GetPoints())
                {
                    x = led.X;
                    y = led.Y;

                    if (x < minX)
                        minX = x;
                    if (y < minY)
                        minY = y;
                    if (maxX < x)
                        maxX = x;
                    if (maxY < y)
                        maxY = y;
                }
            }
            // With no points, minX keeps its start value, and an extreme rectangle is returned
            // instead of one with negative size.
            if (minX == float.MaxValue)
                return new Rect(float.MinValue, float.MinValue, float.MaxValue, float.MaxValue);
            // Points (2,3) and (5,1) give a rectangle at (2,1) with width 3 and height 2.
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
    }

    public int HardwareNumOfLEDs
    {
        get
        {
            return NumOfLEDs;
        }
    }
    public string DisplayName
    {
        get
        {
            return "LED Strip";
        }
    }

    public string TypeName
    {
        get
        {
            return "LEDStrip";
        }
    }

    /// <summary>
    /// The write order is curves, glow size, preview density, maximum brightness, then name, and a
    /// reader must follow the same layout.
    /// </summary>
    public void SaveBinary(BinaryWriter bw)
    {
        base.Save(bw);
        bw.Write(GlowSize);
        bw.Write(_PreviewDensity);
        bw.Write(_MaxBrightness);
        bw.Write(Name);
    }

    public void Save(XmlSaveFile XmlDoc, XmlElement XmlElement)
    {
        // The curves go into their own BezierGroup child so that Load can find them by name among
        // the setting elements.
        XmlElement xmlElement1 = XmlDoc.XmlDoc.CreateElement("BezierGroup");
        base.Save(XmlDoc, xmlElement1);
        XmlElement.AppendChild(xmlElement1);

        XmlUtils.AppendElement(XmlDoc.XmlDoc, XmlElement, "GlowSize", GlowSize.ToString());
        XmlUtils.AppendElement(XmlDoc.XmlDoc, XmlElement, "PreviewDensity", _PreviewDensity.ToString());
        XmlUtils.AppendElement(XmlDoc.XmlDoc, XmlElement, "MaxBrightness", _MaxBrightness.ToString());
        XmlElement xmlElement2 = XmlDoc.XmlDoc.CreateElement("Name");
        xmlElement2.InnerText = Name;
        XmlElement.AppendChild(xmlElement2);
    }

    public bool Load(XmlLoadFile XmlDoc, XmlNode XmlElement)
    {
        XmlNode xmlElement1 = null;
        // The Type attribute decides the mode after the loop: only "AnalogStrip" turns analog on,
        // and any other value leaves the current mode.
        XmlUtils.GetNodeAttribute(XmlElement, "Type", out string type);

        foreach (XmlNode node in XmlElement.ChildNodes)
        {
            xmlElement1 = node;
            if (node.Name == "BezierGroup")
            {
                // A failed curve load is only logged; loading continues and Load still returns
                // true.
                if (!base.Load(XmlDoc, xmlElement1))
                    EZLogger.Error("Could not load Bezier group");
            }
            // Each float loader is tried on every child node and writes straight into the fields,
            // so the setters' notifications and preview resampling do not run. Their ranges also
            // differ from the setters', letting glow size exceed 100 here.
            XmlUtils.TryToLoadFloat(xmlElement1, "GlowSize", 0.0f, float.MaxValue, ref _GlowSize);
            XmlUtils.TryToLoadFloat(xmlElement1, "PreviewDensity", 0.0f, float.MaxValue, ref _PreviewDensity);
            XmlUtils.TryToLoadFloat(xmlElement1, "MaxBrightness", 0, 100, ref _MaxBrightness);
            if (xmlElement1.Name == "Name")
                stripName = xmlElement1.InnerText;
        }
        if (type == "AnalogStrip")
            IsAnalog = true;
        // Builds all paths from the loaded curves and settings, replacing any built before.
        RebuildRepresentations();
        return true;
    }

    #region Other Methods

    public static ColorFrame BuildFrame(StripPath LEDRepresentation)
    {
        int i, strIndex;
        ColorFrame retBuff;
        PointSeries strip;
        // Any highlight color other than black means selected runs are painted over.
        ColorRGBW sOCRGBW = ApplicationHost.GetInstance().Context.HighlightOutputColorRGBW;
        bool isAnyLEDHighlighted = sOCRGBW != ColorRGBWs.Black;

        retBuff = new ColorFrame();
        // The frame is new, so this adds one empty sequence per run, each given its run's
        // GetInterpolation value.
        if (retBuff.GetStrips().Count != LEDRepresentation.GetRunCount())
        {
            for (i = 0; i < LEDRepresentation.GetRunCount(); i++)
                retBuff.GetStrips().Add(new ColorSequence(new ColorRGBW[0], LEDRepresentation.GetRuns()[i].GetInterpolation()));
        }
        for (strIndex = 0; strIndex < LEDRepresentation.GetRunCount(); strIndex++)
        {
            strip = LEDRepresentation.GetRuns()[strIndex];
            // Replaces each sequence with one sized to its run's point count; a run of 12 points
            // gets an array of 12 colors.
            if (strip.GetPointCount() != retBuff.GetStrips()[strIndex].GetColors().Length)
                retBuff.GetStrips()[strIndex] = new ColorSequence(new ColorRGBW[strip.GetPointCount()], strip.GetInterpolation());

            for (i = 0; i < strip.GetPointCount(); i++)
            {
                Vertex led = strip.GetPoints()[i];
                retBuff.GetStrips()[strIndex].GetColors()[i] = new ColorRGBW(led.Red, led.Green, led.Blue, led.White, led.Brightness);
            }
            // The run's GetInterpolation value is the key checked against the selected segment
            // addresses.
            if (isAnyLEDHighlighted && ApplicationHost.GetInstance().Context.SelSegAddresses.Contains(strip.GetInterpolation()))
            {
                // Unlike the copy above, no per-LED brightness is passed, so every LED of the run
                // gets the same highlight.
                ColorRGBW newColor = new ColorRGBW(sOCRGBW.R, sOCRGBW.G, sOCRGBW.B, sOCRGBW.W);
                ColorRGBW[] colors = retBuff.GetStrips()[strIndex].GetColors();
                for (i = 0; i < colors.Length; i++)
                {
                    colors[i] = newColor;
                }
            }
        }
        return retBuff;
    }
    public ColorFrame GetFrame(byte brightness)
    {
        // Goes through the lazy LEDRepresentation getter, so calling this builds the paths if
        // needed.
        return ColorFrame.CreateBlank(this.LEDRepresentation, brightness);
    }
    #endregion

    #region Internal Methods
    protected override LedBezierCurve GenerateBezierCurve()
    {
        LedBezierCurve bezierCurve = new LedBezierCurve();
        return bezierCurve;
    }
    #endregion
    #region Clone Copy
    /// <summary>
    /// Copies the settings and clones each curve but not the paths, so the copy builds its own
    /// paths on first access.
    /// </summary>
    public LedStrip DeepCopy()
    {
        LedStrip newLEDStrip = new LedStrip();
        newLEDStrip._IsAnalog = this._IsAnalog;
        newLEDStrip.Id = this.Id;
        newLEDStrip._GlowSize = this._GlowSize;
        newLEDStrip._MaxBrightness = this._MaxBrightness;
        newLEDStrip._PreviewDensity = this._PreviewDensity;
        newLEDStrip.stripName = this.stripName;
        foreach (LedBezierCurve curve in curves)
            newLEDStrip.Curves.Add(curve.CloneCurve());
        return newLEDStrip;
    }
    /// <summary>
    /// FenbeRa's group copy, answered by DeepCopy.
    /// </summary>
    public override LedStrip Clone() => DeepCopy();
    /// <summary>
    /// Copies the scalar settings only; the curves, the analog flag and the paths stay as they are.
    /// </summary>
    protected void CopyFrom(LedStrip from)
    {
        this.Id = from.Id;
        this.stripName = from.stripName;
        this._GlowSize = from._GlowSize;
        this._MaxBrightness = from._MaxBrightness;
        this._PreviewDensity = from._PreviewDensity;
    }
    #endregion
    #region Bezier Drawing
    public void RebuildRepresentations()
    {
        // Order matters: the snapshot clones the freshly loaded full path. Both paths take the
        // digital flag and brightness factor current at this call.
        _LEDRepresentation = new StripPath(IsDigital, _MaxBrightness / 100.0f);
        _LEDRepresentation.LoadFromStrip(this);
        _LEDRepresentationSnapshot = _LEDRepresentation.Clone();
        _LEDReadyPreviewRepresentation = new StripPath(IsDigital, _MaxBrightness / 100.0f);
        _LEDReadyPreviewRepresentation.SampleStrip(this, PreviewDensity);
    }
    public void RefreshForCurve(LedBezierCurve segment)
    {
        // Needs the paths to exist, since the fields are used without a null check. Only the given
        // segment is redone, but the whole snapshot is cloned again.
        _LEDRepresentation.ReplaceSegment(this, segment);
        _LEDRepresentationSnapshot = _LEDRepresentation.Clone();
        _LEDReadyPreviewRepresentation.ResampleSegment(this, segment, PreviewDensity);
    }
    #endregion

    protected void OnInitialize()
    {
    }
    

    #region Names the callers of src/LedStrip.2.cs use (that copy is left out)

    /// <summary>
    /// These forwarding names each call the method in their body and do no other work.
    /// </summary>
    public void Rebuild() => RebuildRepresentations();

    public void RefreshSegment(LedBezierCurve curve) => RefreshForCurve(curve);

    public static ColorFrame BuildColorFrames(StripPath rep) => BuildFrame(rep);

    public void jop() => RebuildRepresentations();

    public static ColorFrame jom(StripPath rep) => BuildFrame(rep);

    public static ColorFrame BuildColorCell(StripPath rep) => BuildFrame(rep);
    // The curve action's name for the rebuild after a change of LED counts, and LedStripSet's for
    // GetFrame.
    public void NeedUpdateOutputsCachedValue() => RebuildRepresentations();
    public ColorFrame GetCell(byte brightness) => GetFrame(brightness);

    #endregion
}
