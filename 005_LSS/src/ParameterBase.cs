global using Owner = ParameterKind;
using System.Drawing;
using System.Numerics;
using Avalonia.Controls;
using FenbeRa;

/// <summary>
///     Parameter base.
/// </summary>
public sealed class ParameterBase : ShowElement
{
    /// <summary>
    ///     Enabled flag.
    /// </summary>
    private bool _enabled;

    /// <summary>
    ///     Constructor.
    /// </summary>
    public ParameterBase()
        : base()
    {
        Initialize();
    }
    /// <summary>
    ///     Constructor.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="enabled">Enabled flag.</param>
    public ParameterBase(string name, bool enabled)
    {
        Initialize(Owner.None, name, "");
        // This must come after Initialize, which clears the flag; in the other order the parameter
        // would always end up disabled.
        _enabled = enabled;
    }

    /// <summary>
    ///     Reset.
    /// </summary>
    public void Reset()
    {
        ResetInternal();
    }
    /// <summary>
    ///     Initialize.
    /// </summary>
    private void Initialize()
    {
        // Base.
        base.ResetState();
        _enabled = false;
    }
    /// <summary>
    ///     Initialize.
    /// </summary>
    private void Initialize(Owner type, string sender, string destination)
    {
        // Base.
        SetState(type, sender, destination);
        _enabled = false;
    }
    /// <summary>
    ///     Reset flag and state.
    /// </summary>
    private void ResetInternal()
    {
        _enabled = false;
        ClearState();
    }
    /// <summary>
    ///     Deactivate.
    /// </summary>
    public void Deactivate()
    {
        ClearAll();
        _enabled = false;
    }
    /// <summary>
    ///     Clone.
    /// </summary>
    /// <returns>Result.</returns>
    public ShowElement Clone()
    {
        ParameterBase result = new ParameterBase();
        // The clone gets the base state and the enabled flag, so it reports the same range, step
        // and percentage.
        result.CopyFrom2(this);
        return result;
    }
    /// <summary>
    ///     Full copy.
    /// </summary>
    /// <param name="param">Source.</param>
    public void CopyFrom2(ShowElement param)
    {
        // The base state is copied first. The cast below then throws InvalidCastException for any
        // param that is not a ParameterBase, leaving the base state already copied.
        CopyFrom(param);
        // Copy flag.
        ParameterBase j = (ParameterBase)param;
        _enabled = j._enabled;
    }
    /// <summary>
    ///     Minimum value.
    /// </summary>
    /// <returns>Result.</returns>
    public double MinValue()
    {
        return 0.0;
    }
    /// <summary>
    ///     Maximum value.
    /// </summary>
    /// <returns>Result.</returns>
    public double MaxValue()
    {
        // The range is 0 to 1 while enabled and collapses to 0 to 0 when disabled. StepSize and
        // Percentage follow the same flag.
        if (this._enabled)
            return 1.0;
        return 0.0;
    }
    /// <summary>
    ///     Step size.
    /// </summary>
    /// <returns>Result.</returns>
    public double StepSize()
    {
        // The float literal widens to about 0.0099999998, not exactly 0.01, so step sizes should
        // be compared with a tolerance.
        if (_enabled) return 0.010f;
        return 0.0;
    }
    /// <summary>
    ///     Default value.
    /// </summary>
    /// <returns>Result.</returns>
    public double DefaultValue()
    {
        return 0.0;
    }
    /// <summary>
    ///     Percentage.
    /// </summary>
    /// <returns>Result.</returns>
    public int Percentage()
    {
        if (_enabled)
            return 100;
        return 0;
    }
    /// <summary>
    ///     Enabled flag.
    /// </summary>
    /// <returns>Result.</returns>
    public bool IsEnabled2()
    {
        return this._enabled;
    }
    /// <summary>
    ///     Curve.
    /// </summary>
    /// <returns>Result.</returns>
    public CommandBase2 Curve()
    {
        // Curve, Envelope, Options and Regions always return null, and callers must handle that.
        return null;
    }
    /// <summary>
    ///     Envelope.
    /// </summary>
    /// <returns>Result.</returns>
    public CommandBase2 Envelope()
    {
        return null;
    }
    /// <summary>
    ///     Label.
    /// </summary>
    /// <returns>Result.</returns>
    public string Label()
    {
        return "";
    }
    /// <summary>
    ///     Description.
    /// </summary>
    /// <returns>Result.</returns>
    public string Description()
    {
        return "";
    }
    /// <summary>
    ///     Category.
    /// </summary>
    /// <returns>Result.</returns>
    public string Category()
    {
        return "";
    }
    /// <summary>
    ///     Options.
    /// </summary>
    /// <returns>Result.</returns>
    public System.Collections.Generic.Dictionary<string, string> Options()
    {
        return null;
    }
    /// <summary>
    ///     Regions.
    /// </summary>
    /// <returns>Result.</returns>
    public System.Collections.Generic.List<System.Drawing.Rectangle> Regions()
    {
        return null;
    }
    /// <summary>
    ///     Minimum value.
    /// </summary>
    /// <param name="lt">Value.</param>
    public void SetMinValue(double lt)
    {
    }
    /// <summary>
    ///     Step size.
    /// </summary>
    /// <param name="wd">Value.</param>
    public void SetStepSize(double wd)
    {
    }
    /// <summary>
    ///     Default value.
    /// </summary>
    /// <param name="tp">Value.</param>
    public void SetDefaultValue(double tp)
    {
    }
    /// <summary>
    ///     Curve.
    /// </summary>
    /// <param name="v">Value.</param>
    public void SetCurve(CommandBase2 v)
    {
    }
    /// <summary>
    ///     Envelope.
    /// </summary>
    /// <param name="value">Value.</param>
    public void SetEnvelope(CommandBase2 value)
    {
    }
    /// <summary>
    ///     Label.
    /// </summary>
    /// <param name="kb">Value.</param>
    public void SetLabel(string kb)
    {
    }
    /// <summary>
    ///     Description.
    /// </summary>
    /// <param name="v2">Value.</param>
    public void SetDescription(string v2)
    {
    }
    /// <summary>
    ///     Category.
    /// </summary>
    /// <param name="container">Value.</param>
    public void SetCategory2(string container)
    {
    }
    /// <summary>
    ///     Options.
    /// </summary>
    /// <param name="dict">Value.</param>
    public void SetOptions(System.Collections.Generic.Dictionary<string, string> dict)
    {
    }
    /// <summary>
    ///     Regions.
    /// </summary>
    /// <param name="_list">Value.</param>
    public void SetRegions(System.Numerics.Vector<System.Drawing.Rectangle> _list)
    {
    }
}
