/*
 * Holds the state of one render pass as seven values, each read and written through a Get/Set
 * method pair with no checks or side effects. The constructor runs every setter, so a new instance
 * starts at time 0, with no clip, effect or mask, empty bounds and both flags false.
 */
using LSS.LEDStrip;
using LSS.Labeling;
using LSS.GUI.MTC;
using LSS.Settings.Software.MIDISetup.MTC;
using LSS.SystemUtils;
using Avalonia.Media;
using SkiaSharp;

public sealed class RenderContext
{
    public RenderContext()
    {
        SetTime(0);
        SetClip(null);
        SetEffect(null);
        SetMask(null);
        // default(SKRect) has all four edges at zero, so GetBounds reports an empty rectangle
        // until SetBounds is called.
        SetBounds(default);
        SetIsEnabled(false);
        SetIsLocked(false);
    }

    /// <summary>
    /// Whatever SetTime stores is returned as is by GetTime, with no range check.
    /// </summary>
    double renderedTime;
    public double GetTime()
    {
        return this.renderedTime;
    }
    public void SetTime(double value)
    {
        this.renderedTime = value;
    }

    RenderState2 renderedLEDStrip;
    public RenderState2 GetClip()
    {
        return this.renderedLEDStrip;
    }
    public void SetClip(RenderState2 value)
    {
        this.renderedLEDStrip = value;
    }
    ColorAdjustment renderedShow;
    public ColorAdjustment GetEffect()
    {
        return this.renderedShow;
    }
    public void SetEffect(ColorAdjustment value)
    {
        this.renderedShow = value;
    }
    LedSnapshot renderedLabelEditor;
    public LedSnapshot GetMask()
    {
        return this.renderedLabelEditor;
    }
    public void SetMask(LedSnapshot value)
    {
        this.renderedLabelEditor = value;
    }
    SKRect renderedBox;
    public SKRect GetBounds()
    {
        return this.renderedBox;
    }
    public void SetBounds(SKRect value)
    {
        this.renderedBox = value;
    }

    bool cropped;
    public bool GetIsEnabled()
    {
        return this.cropped;
    }
    public void SetIsEnabled(bool value)
    {
        this.cropped = value;
    }
    bool croppedByArea;
    public bool GetIsLocked()
    {
        return this.croppedByArea;
    }
    public void SetIsLocked(bool value)
    {
        this.croppedByArea = value;
    }
}
