/*
 * Models an LED strip as a group of Bézier segments and derives three layouts from them: a
 * baseline StripLayout built from the strip's own LEDs, a snapshot cloned from that baseline, and
 * a preview layout sampled at PreviewDensity. Rebuild creates all three together, and the
 * LEDRepresentation and PreviewRepresentation getters call it when their field is null.
 * RefreshSegment updates one segment in the baseline and the preview, then re-clones the snapshot.
 * Per-strip settings are saved in binary and XML form, and Load ends with Rebuild so the layouts
 * match the loaded data. BuildColorFrames turns a layout into a ColorCell of per-segment colour
 * arrays, optionally overwritten with a highlight colour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia;

using FenbeRa.Bezier;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

using ReactiveUI;

public sealed class LedStrip : AbstractBezierGroup<Segment>, IXmlPersistable, IPlugin
{

    /// <summary>
    /// Static, so these two values are shared by every strip instance rather than stored per strip.
    /// </summary>
    static float hardwareDensity = 30;

    static float hardwareBrightness = 10;

    public static float GetGlobalBrightness()
    {
        return hardwareBrightness;
    }

    /// <summary>
    /// Assigns first and then passes the stored field to PutToRange with bounds 0 and 100. Unlike
    /// SetGlobalDensity, there is no equality check.
    /// </summary>
    public static void SetGlobalBrightness(float value)
    {
        hardwareBrightness = value;
        MathUtils.PutToRange(ref hardwareBrightness, 0, 100);
    }

    public static float GetGlobalDensity()
    {
        return hardwareDensity;
    }

    public static void SetGlobalDensity(float value)
    {
        // The early return compares the raw argument with the stored, already ranged value. An
        // out-of-range argument such as 2000 is therefore stored and ranged again on every call.
        if (hardwareDensity == value) return;
        hardwareDensity = value;
        MathUtils.PutToRange(ref hardwareDensity, 1, 1000);
    }

    public int Id { get => groupId; set => groupId = value; }

    protected int groupId;

    public string Name
    {
        get => groupName;
        set
        {
            // Both Name and NameReadOnly read groupName, so both are notified and bindings to
            // either one refresh.
            if (groupName == value) return;
            groupName = value;
            this.RaisePropertyChanged(nameof(Name));
            this.RaisePropertyChanged(nameof(NameReadOnly));
        }
    }

    public string NameReadOnly => groupName;

    protected string groupName;

    public float GlowSize
    {
        get => glowSize;
        set
        {
            // There is no equality check here, so every assignment raises both notifications even
            // when the value is unchanged.
            glowSize = value;
            MathUtils.PutToRange(ref glowSize, 0, 100);
            this.RaisePropertyChanged(nameof(GlowSize));
            this.RaisePropertyChanged(nameof(GlowSizeReadOnly));

        }
    }
    public float GlowSizeReadOnly => glowSize;

    float glowSize;


    public float MaxBrightness
    {
        get => maxBrightness;
        set
        {
            // Only notifications are raised. The layouts took MaxBrightness / 100 as a factor when
            // they were built, and they keep the old factor until Rebuild runs.
            if (maxBrightness == value) return;
            maxBrightness = value;
            MathUtils.PutToRange(ref maxBrightness, 0, 100);

            // Just raise bound properties
            this.RaisePropertyChanged(nameof(MaxBrightness));
            this.RaisePropertyChanged(nameof(MaxBrightnessReadOnly));
        }
    }

    public float MaxBrightnessReadOnly => maxBrightness;

    float maxBrightness;


    public float PreviewDensity
    {
        get => previewDensity;
        set
        {
            if (previewDensity == value) return;
            previewDensity = value;

            // Only a preview layout that already exists is reloaded. If none has been built yet,
            // the next Rebuild picks up the new density.
            if (previewRepresentation != null)
                previewRepresentation.LoadByDensity(this, previewDensity);

            this.RaisePropertyChanged(nameof(PreviewDensity));
            this.RaisePropertyChanged(nameof(PreviewDensityReadOnly));
        }
    }

    public float PreviewDensityReadOnly => previewDensity;

    float previewDensity; // Goal density, used for preview generation


    public bool IsDigital => !isAnalog;

    /// <summary>
    /// If this LED Strip is Analog. Otherwise, we assume its digital
    /// </summary>
    public bool IsAnalog
    {
        // Setting this does not rebuild anything, and the layouts receive IsDigital only when they
        // are constructed. Load therefore sets it before calling Rebuild.
        get => isAnalog;
        set
        {
            isAnalog = value;
        }
    }
    bool isAnalog = false;

    #region Representations

    /// <summary>
    /// Returns the base group's curve list itself rather than a copy, so edits through it change
    /// this strip directly.
    /// </summary>
    public List<Segment> Segments
    {
        get => curves;
    }

    public int NumOfLEDs
    {
        get
        {
            // Sums NumOfLEDs over all segments; an empty strip yields 0.
            int num = 0;
            foreach (Segment segment in curves)
                num += segment.NumOfLEDs;
            return num;
        }
    }


    /// <summary>
    /// Represents an internal LED strip representation
    /// </summary>
    public StripLayout LEDRepresentation
    {
        get
        {
            // If the field is null, a full Rebuild runs, which also regenerates the snapshot and
            // the preview layout.
            if (ledRepresentation == null)
                Rebuild();
            return ledRepresentation;
        }
    }


    /// <summary>
    /// Copy of the internal LED strip representation
    /// </summary>
    public StripLayout LEDRepresentationSnapshot
    {
        // This is not lazy. It stays null until Rebuild or RefreshSegment has run, and each of
        // those replaces it with a fresh clone.
        get => ledRepresentationSnapshot;

    }

    StripLayout ledRepresentationSnapshot;


    /// <summary>
    /// Used for real-time rendering of the strip - generated with the preview density
    /// </summary>
    public StripLayout PreviewRepresentation
    {
        get
        {
            if (previewRepresentation == null)
                Rebuild();
            return previewRepresentation;
        }
    }

    /// <summary>
    /// Size of the group
    /// </summary>
    public Rect Bounds
    {
        get
        {
            float xMin = float.MaxValue;
            float yMin = float.MaxValue;

            float xMax = float.MinValue;
            float yMax = float.MinValue;

            // Reads the ledRepresentation field directly rather than the lazy property, so a
            // layout must already have been built.
            foreach (PixelGroup2 segment in ledRepresentation.Entries())
            {
                foreach (Vertex point in segment.GetPoints())
                {
                    float x = point.X;
                    float y = point.Y;

                    if (x < xMin) xMin = x;
                    if (y < yMin) yMin = y;

                    if (x > xMax) xMax = x;
                    if (y > yMax) yMax = y;
                }
            }
            // When no points are found, returns a rectangle at float.MinValue with float.MaxValue
            // size rather than an empty one.
            if (xMin == float.MaxValue)
            {
                return new Rect(float.MinValue, float.MinValue, float.MaxValue, float.MaxValue);
            }
            else
            {
                // Example: points (2,3) and (5,1) give Rect(2, 1, 3, 2).
                return new Rect(xMin, yMin, xMax-xMin, yMax-yMin);
            }
        }
    }


    #endregion


    public int HardwareNumOfLEDs => NumOfLEDs;

    #region IPlugin

    public string DisplayName => "LED Strip";


    public string TypeName => "LEDStrip";

    #endregion

    /// <summary>
    /// Saves the strip to an output Stream 
    /// </summary>
    public void WriteBinary(BinaryWriter saveStream)
    {
        // Writes the base group data, then glowSize, previewDensity, maxBrightness and groupName,
        // and a reader must consume them in that order. This method writes neither isAnalog nor
        // groupId.
        base.Save(saveStream);

        saveStream.Write(glowSize);
        saveStream.Write(previewDensity);
        saveStream.Write(maxBrightness);
        saveStream.Write(groupName);
    }

    public void Save(XmlSaveFile saveFile, System.Xml.XmlElement parent)
    {
        System.Xml.XmlElement elem = saveFile.XmlDoc.CreateElement("BezierGroup");

        // The Bézier data goes into its own BezierGroup element. GlowSize, PreviewDensity,
        // MaxBrightness and Name are appended directly to parent as siblings of that element, and
        // Load expects this flat layout.
        base.Save(saveFile, elem);

        parent.AppendChild(elem);


        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "GlowSize", glowSize.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "PreviewDensity", previewDensity.ToString());
        XmlUtils.AppendElement(saveFile.XmlDoc, parent, "MaxBrightness", maxBrightness.ToString());

        var xmlElement = saveFile.XmlDoc.CreateElement("Name");
        xmlElement.InnerText = groupName;
        parent.AppendChild(xmlElement);
    }

    public bool Load(XmlLoadFile loadFile, System.Xml.XmlNode parent)
    {
        string type = default;
        // The Type attribute of parent selects analog mode; it is read here and applied after the
        // loop.
        XmlUtils.GetNodeAttribute(parent, "Type", out type);

        // First try to load the Bezier group
        foreach (System.Xml.XmlNode node in parent.ChildNodes)
        {
            if (node.Name == "BezierGroup")
            {
                // A failed base load is only logged; Load carries on and still returns true.
                if (!base.Load(loadFile, node))
                    EZLogger.Error("Could not load Bezier group");
            }

            // Every child node is offered to each loader. GlowSize and PreviewDensity accept 0 up
            // to float.MaxValue, while MaxBrightness accepts only 0–100.
            XmlUtils.TryToLoadFloat(node, "GlowSize", 0, float.MaxValue, ref glowSize);
            XmlUtils.TryToLoadFloat(node, "PreviewDensity", 0, float.MaxValue, ref previewDensity);
            XmlUtils.TryToLoadFloat(node, "MaxBrightness", 0, 100, ref maxBrightness);
            if(node.Name == "Name")
            {
                {groupName = node.InnerText;}
            }
        }

        // Only sets analog mode. Any other Type leaves isAnalog as it was instead of resetting it
        // to false.
        if (type == "AnalogStrip")
        {
            IsAnalog = true;
        }

        // Also, request all kinds of representations to be re-generated
        Rebuild();

        return true;
    }

    /// <summary>
    /// Converts this strip into a hardware layout
    /// </summary>
    /// <returns>Color information for this strip</returns>
    public static ColorCell BuildColorFrames(StripLayout rep)
    {
        ColorRGBW hightlightColor = ApplicationController.GetInstance().Context.HighlightOutputColorRGBW;
        // A highlight colour of black means highlighting is off.
        bool highlight = hightlightColor != ColorRGBWs.Black;

        ColorCell strip = new ColorCell();
        // The new ColorCell gets one placeholder group per layout entry, each with an empty colour
        // array and that entry's strip key.
        if (strip.LedSegments().Count != rep.EntryCount())
        {
            for (int i = 0; i < rep.EntryCount(); i++)
            {
                strip.LedSegments().Add(new PixelGroup(new ColorRGBW[0], rep.Entries()[i].GetStripKey()));
            }
        }

        for (int seg = 0; seg < rep.EntryCount(); seg++)
        {
            PixelGroup2 ourSegment = rep.Entries()[seg];
            // Groups whose array length does not match are replaced: an entry with 30 points and a
            // 0-length placeholder gets a new 30-element array.
            if (ourSegment.GetPointCount() != strip.LedSegments()[seg].ColorData().Length)
            {
                strip.LedSegments()[seg] = new PixelGroup(new ColorRGBW[ourSegment.GetPointCount()], ourSegment.GetStripKey());
            }

            for (int i = 0; i < ourSegment.GetPointCount(); i++)
            {
                Vertex headPoint = ourSegment.GetPoints()[i];
                // Copies each vertex's red, green, blue, alpha and mode into the matching colour
                // slot.
                strip.LedSegments()[seg].ColorData()[i] = new ColorRGBW(headPoint.Red, headPoint.Green,
                    headPoint.Blue, headPoint.Alpha, headPoint.Mode);
            }

            // Segments whose strip key is in the selected addresses have every slot overwritten
            // with the highlight colour, replacing the per-vertex values copied above.
            if (highlight && ApplicationController.GetInstance().Context.SelSegAddresses.Contains(ourSegment.GetStripKey()))
            {
                ColorRGBW colorToUse = new ColorRGBW(hightlightColor.R, hightlightColor.G, hightlightColor.B, hightlightColor.W);
                ColorRGBW[] data = strip.LedSegments()[seg].ColorData();
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = colorToUse;
                }
            }
        }

        return strip;
    }

    public ColorCell GetFrame(byte trigger)
    {
        // Goes through the lazy LEDRepresentation, so the first call builds all layouts.
        return ColorCell.CreateFromSortedVersion(LEDRepresentation, trigger);
    }


    #region ICopy

    public LedStrip CloneGroup()
    {
        // Copies the fields and clones each segment with CloneCurve. Layouts are not copied, so
        // the clone builds its own on first access.
        LedStrip clone = new LedStrip();
        clone.isAnalog = isAnalog;
        clone.Id = Id;
        clone.glowSize = glowSize;
        clone.maxBrightness = maxBrightness;
        clone.previewDensity = previewDensity;
        clone.groupName = groupName;
        foreach (Segment curve in curves)
            clone.Curves.Add(curve.CloneCurve());

        return clone;
    }

    protected void CopyFrom(LedStrip o)
    {
        // Copies the scalar settings only; isAnalog, segments and layouts are left untouched.
        Id = o.Id;
        groupName = o.groupName;
        glowSize= o.glowSize;
        maxBrightness= o.maxBrightness;
        previewDensity= o.previewDensity;
    }

    #endregion

    #region Representations generation

    /// <summary>
    /// Baseline representation - the strip itself
    /// </summary>
    StripLayout ledRepresentation;

    /// <summary>
    /// Representation created with the preview density
    /// </summary>
    StripLayout previewRepresentation;

    public void Rebuild()
    {
        // MaxBrightness is passed as a 0–1 factor, so 75 becomes 0.75.
        ledRepresentation = new StripLayout(IsDigital, MaxBrightness / 100.0f);
        ledRepresentation.LoadFromStrip(this);

        // The snapshot is taken right after the baseline is filled and is taken again only in
        // Rebuild or RefreshSegment.
        ledRepresentationSnapshot = ledRepresentation.Clone();

        previewRepresentation = new StripLayout(IsDigital, MaxBrightness / 100.0f);
        // The preview is sampled at PreviewDensity instead of at the strip's own LED positions.
        previewRepresentation.LoadByDensity(this, PreviewDensity);
    }

    public void RefreshSegment(Segment curve)
    {
        // Uses the fields directly, so Rebuild must have run first. It updates one segment in the
        // baseline, re-clones the snapshot, and then updates the preview at the current density.
        ledRepresentation.UpdateSegment(this, curve);
        ledRepresentationSnapshot = ledRepresentation.Clone();

        previewRepresentation.UpdateSegmentByDensity(this, curve, PreviewDensity);
    }

    protected void Reset()
    {
    }

    #endregion

}
