/*
 * Abstract base for one channel of a time graph. Derived classes supply the curve itself, its
 * value at a time in seconds, its minimum, maximum, step, offset, scale and length settings,
 * per-index point, handle and anchor access, and XML load and save. The base keeps only a name, a
 * title, an optional Effect and an outside mode that defaults to ForceLine, and offers reset,
 * clear and copy helpers over them. The global alias lets code use TimeGraphEffect for this same
 * type, and the one-line members near the end forward under other names to abstract or virtual
 * members.
 */
global using TimeGraphEffect = TimeGraphChannel;
using LSS.Data.Timelines;
using FenbeRa.Xml;
using Avalonia;
using ReactiveUI;
using System.Xml;

public abstract class TimeGraphChannel : ReactiveObject
{
    protected string
        name = "";

    protected string
        title = "";

    protected Effect?
        effect;

    public abstract bool IsAllowedY { get; }

    /// <summary>
    /// Read and written by the virtual Type property; a derived class that overrides Type may
    /// ignore this field.
    /// </summary>
    TimeGraphOutsideType _graphOroutsideMode = TimeGraphOutsideType.ForceLine;

    public abstract bool LoadXml(XmlLoadFile fs, XmlNode xNode);
    public abstract void SaveXml(XmlSaveFile fs, XmlNode xNode);

    public abstract TimeGraphChannel Clone();

    public abstract double GetValueAt(double x_sec);

    /// <summary>
    /// This overload reports an ease code and an ease flag for x_sec in addition to the value.
    /// </summary>
    public abstract void GetValueAt(
        out double value,
        out int iEaseCode,
        out bool bEaseGreen,
        double x_sec);

    public abstract double GetDisplayValue(double x_sec);

    public abstract void Reset();

    public abstract void Invalidate();

    public abstract void SetOffset(double value);

    public abstract void SetScale(double value);

    public abstract TimeGraphCurve CreateSnapshot();

    public abstract double GetMinimum();

    public abstract double GetMaximum();

    public abstract double GetStep();

    public abstract double GetOffset();

    public abstract double GetScale();

    public abstract double GetCenter();

    public abstract double GetRange();

    public abstract double GetLength();

    public abstract void SetMinimum(double value);

    public abstract void SetMaximum(double value);

    public abstract void SetStep(double value);

    public abstract void SetCenter(double value);

    public abstract void SetRange(double value);

    public abstract void SetLength(double value);

    public abstract Point GetPoint(int index);

    public abstract Point GetHandle(int index);

    public abstract Point GetAnchor(int index);

    public abstract bool IsSelected(int index);

    public abstract void SetPoint(int index, Point newPos);

    public abstract void SetHandle(int index, Point newPos);

    public abstract void SetAnchor(int index, Point newPos);

    public abstract void SetSelected(int index, bool note);

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            // Assigns only when the value differs; this setter raises no change notification, even
            // though the class derives from ReactiveObject.
            if (name == value)
                return;
            name = value;
        }
    }

    public string Title
    {
        get
        {
            return title;
        }
        set
        {
            if (title == value)
                return;
            title = value;
        }
    }

    public Effect? Effect
    {
        get
        {
            return effect;
        }
        set
        {
            if (effect == value)
                return;
            effect = value;
        }
    }

    public virtual TimeGraphOutsideType Type
    {
        get { return _graphOroutsideMode; }
        set { _graphOroutsideMode = value; }
    }

    public void MarkDirty()
    {
    }

    /// <summary>
    /// ResetState(), ClearState and ClearAll all set name and title to empty and effect to null,
    /// and only ClearAll is public. The ResetState overload below sets all three fields from its
    /// arguments instead.
    /// </summary>
    protected virtual void ResetState()
    {
        name = "";
        title = "";
        effect = null;
    }

    protected virtual void ResetState(string sName, string sTitle, Effect? effect)
    {
        this.name = sName;
        this.title = sTitle;
        this.effect = effect;
    }

    protected virtual void ClearState()
    {
        name = "";
        title = "";
        effect = null;
    }

    public virtual void ClearAll()
    {
        name = "";
        title = "";
        effect = null;
    }

    /// <summary>
    /// Copies name and title only. The effect stays as it was, and points are left to derived
    /// overrides or to SyncGraphPointsWith.
    /// </summary>
    public virtual void CopyFrom(TimeGraphChannel src)
    {
        name = src.name;
        title = src.title;
    }

    /// <summary>
    /// Reached through CopyPointsFrom; the base holds no points, so there is nothing to sync here.
    /// </summary>
    public virtual void SyncGraphPointsWith(TimeGraphChannel pSrc)
    {
        // do nothing in the base class
        // Each derived class can count to use it or ignore it.
    }

    // Names the TimeGraphEffect callers use (joined from src/TimeGraphEffect.cs).
    public TimeGraphCurve GetGraph() => CreateSnapshot();
    /// <summary>
    /// These forwarders add no behaviour of their own, so overriding Clone, SetPoint, GetValueAt,
    /// LoadXml, SyncGraphPointsWith or CopyFrom changes them too. __n3edaed5d3d0783891a8645a7
    /// returns GetValueAt(x_sec), and __nd496c0d3b0269c6eaca56868 returns LoadXml's result.
    /// </summary>
    public TimeGraphChannel CreateCopy() => Clone();
    public void SetStartPoint(int index, Point point) => SetPoint(index, point);
    public double __n3edaed5d3d0783891a8645a7(double x_sec) => GetValueAt(x_sec);
    public bool __nd496c0d3b0269c6eaca56868(XmlLoadFile fs, XmlNode xNode) => LoadXml(fs, xNode);
    public virtual void CopyPointsFrom(TimeGraphChannel src) => SyncGraphPointsWith(src);
    // The paste command's name for CopyFrom (a curve copies its points too).
    public void ReplaceWith(TimeGraphChannel src) => CopyFrom(src);

    /// <summary>A graph holds no resource of its own; Effect calls this as it drops its old graphs.</summary>
    public virtual void Dispose()
    {
    }
}
