/*
 * Defines the abstract base for an effect placed on a time graph. It holds the name, title, owning
 * effect and outside type, and leaves geometry, interpolation, XML persistence and point editing
 * to subclasses. Each point getter and setter takes a zoom scale argument. The base reset, clear
 * and copy helpers manage only the shared fields.
 */
using Avalonia;
using LSS.Data.Timelines;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Xml;

public abstract class TimeGraphEffect : ReactiveObject
{
    private TimeGraphOutsideType m_type;
    protected EffectBase effect;
    protected string nameValue;
    protected string titleValue;

    public abstract bool IsAllowedY { get; }

    /// <summary>
    /// The setters of Name, Title and Effect only store the value and raise no change notification.
    /// </summary>
    public string Name
    {
        get { return this.nameValue; }
        set
        {
            if (nameValue != value)
                nameValue = value;
        }
    }
    public string Title
    {
        get { return this.titleValue; }
        set
        {
            if (titleValue != value)
                titleValue = value;
        }
    }
    public EffectBase Effect
    {
        get => effect;
        set
        {
            // Compares by reference, so an equal but distinct effect object still replaces the
            // stored one.
            if (!ReferenceEquals(effect, value))
                effect = value;
        }
    }

    /// <summary>
    /// Virtual so subclasses can override it; the base only stores the value.
    /// </summary>
    public virtual TimeGraphOutsideType Type
    {
        get { return this.m_type; }
        set { this.m_type = value; }
    }

    public void Invalidate()
    {

    }
    public abstract bool LoadFromXml(XmlLoadFile p_file, XmlNode p_nElement);
    public abstract void SaveXml(XmlSaveFile p_file, XmlNode p_nSLSnapshots);

    public abstract TimeGraphEffect CreateCopy();

    public abstract double Interpolate(double p_yValue);
    public abstract void Interpolate(out double p_xo, out int p_nYMax, out bool p_bSignChanged, double p_yValue);
    public abstract double GetYValueFromActualValue(double p_actualValue);
    public abstract void ResetLayout();
    public abstract void Refresh();
    public abstract void SetStart(double p_yThreshHold);
    public abstract void SetEnd(double p_yThreshHold);

    public abstract TimeGraph GetGraph();
    public abstract double GetStartTime();
    public abstract double GetEndTime();
    public abstract double GetDuration();
    public abstract double GetMinValue();
    public abstract double GetMaxValue();
    public abstract double GetBaseLevel();
    public abstract double GetPeakLevel();
    public abstract double GetSpacing();

    public abstract void SetMinValue(double p_value);
    public abstract void SetMaxValue(double p_value);
    public abstract void SetBaseLevel(double p_value);
    public abstract void SetPeakLevel(double p_value);
    public abstract void SetSpacing(double p_value);
    public abstract void SetOffset(double p_value);

    public abstract Point GetStartPoint(int p_nZoomScale);
    public abstract Point GetEndPoint(int p_nZoomScale);
    public abstract Point GetControlPoint(int p_nZoomScale);

    public abstract bool IsPointSelected(int p_nZoomScale);

    public abstract void SetStartPoint(int p_nZoomScale, Point p_point);
    public abstract void SetEndPoint(int p_nZoomScale, Point p_point);
    public abstract void SetControlPoint(int p_nZoomScale, Point p_point);

    public abstract void SetPointSelected(int p_nZoomScale, bool p_value);

    /// <summary>
    /// ResetValues(), ClearValues and ClearAll each set name and title to empty strings and drop
    /// the effect; none of them changes Type.
    /// </summary>
    protected virtual void ResetValues()
    {
        this.nameValue = "";
        this.titleValue = "";
        this.effect = null;
    }

    /// <summary>
    /// Stores the values as given, so a null name or title is kept as null.
    /// </summary>
    protected virtual void ResetValues(string p_name, string p_title, EffectBase p_effect)
    {
        this.nameValue = p_name;
        this.titleValue = p_title;
        this.effect = p_effect;
    }

    protected virtual void ClearValues()
    {
        this.nameValue = "";
        this.titleValue = "";
        this.effect = null;
    }

    public virtual void ClearAll()
    {
        this.nameValue = "";
        this.titleValue = "";
        this.effect = null;
    }

    /// <summary>
    /// Copies only name and title; the effect reference and Type are not touched here.
    /// </summary>
    public virtual void CopyFrom(TimeGraphEffect p_source)
    {
        this.nameValue = p_source.nameValue;
        this.titleValue = p_source.titleValue;
    }

    /// <summary>
    /// Empty hook that subclasses can override to run after a copy from the given source.
    /// </summary>
    public virtual void AfterCopy(TimeGraphEffect p_source)
    {
    }
}
