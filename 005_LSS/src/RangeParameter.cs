/*
 * A show element that holds a numeric setting along with its range, step and decimal places. It
 * can also carry increment and decrement commands, caption, unit and tooltip text, string-keyed
 * options and rectangular regions. Each constructor first calls Init to set every field to its
 * default and then fills in its own group of values. Only the value constructor clamps the value;
 * the min and max setters store their values without re-clamping it. Duplicate2 and CopyFrom3 copy
 * the option and region entries into the target's own collections and clone the commands.
 */
using System.Collections.Generic;
using System.Drawing;

public sealed class RangeParameter : ShowElement
{
    private double _value;
    private CommandBase2? _increment_command;
    private CommandBase2? _decrement_command;
    private IntPair _appearance;
    private string _caption;
    private string _unit;
    private string _tooltip;
    /// <summary>
    /// MinValue and MaxValue as defaults mean the range is effectively unbounded until it is set.
    /// </summary>
    private double _minimum = double.MinValue;
    private double _maximum = double.MaxValue;
    private double _step = 1.0;
    private int _decimal_places = 1;
    private Dictionary<string, string> _options = new Dictionary<string, string>();
    private List<Rectangle> _regions = new List<Rectangle>();

    public RangeParameter()
    {
        InitDefaults();
    }

    public RangeParameter(Owner kind, string name, string title, double minimum, double maximum, double step, int decimal_places, double value)
    {
        Init(kind, name, title);
        _minimum = minimum;
        _maximum = maximum;
        _step = step;
        _decimal_places = decimal_places;
        _value = value;

        // Clamping example with minimum 0 and maximum 10: a value of 12 becomes 10, and a value of
        // -1 becomes 0.
        if (_value < minimum)
        {
            _value = minimum;
        }
        else if (_value > maximum)
        {
            _value = maximum;
        }
    }

    public RangeParameter(Owner kind, string name, string title, CommandBase2 increment_command, CommandBase2 decrement_command, string caption, string unit, string tooltip)
    {
        Init(kind, name, title);
        _increment_command = increment_command;
        _decrement_command = decrement_command;
        _caption = caption;
        _unit = unit;
        _tooltip = tooltip;
    }

    public RangeParameter(Owner kind, string name, string title, Dictionary<string, string> options)
    {
        Init(kind, name, title);

        // The entries are copied, so later changes to the caller's dictionary do not affect this
        // parameter.
        foreach (string key in options.Keys)
        {
            string option = options[key];
            _options.Add(key, option);
        }
    }

    public RangeParameter(Owner kind, string name, string title, Dictionary<int, string> options)
    {
        Init(kind, name, title);

        foreach (int key in options.Keys)
        {
            string option = options[key];
            // Integer keys are stored as their text, so key 5 becomes "5".
            _options.Add(string.Format("{0}", key), option);
        }
    }

    public RangeParameter(Owner kind, string name, string title, List<string> options)
    {
        Init(kind, name, title);

        int index = 0;

        foreach (string option in options)
        {
            // Keys are list positions: ["Low", "High"] becomes {"0": "Low", "1": "High"}.
            _options.Add(string.Format("{0}", index++), option);
        }
    }

    public void Reset()
    {
        // Unlike ResetState3, this keeps the increment and decrement commands. It also clears base
        // state last, through ClearState, instead of first through ClearAll.
        ResetValues();
    }

    private void InitDefaults()
    {
        // Only the parameterless constructor uses this; the other constructors go through Init,
        // which also sets kind, name and title.
        base.ResetState();
        _appearance = new IntPair();
        _minimum = double.MinValue;
        _maximum = double.MaxValue;
        _step = 1.0;
        _value = 0.0;
        _decimal_places = 1;
        _increment_command = null;
        _decrement_command = null;
        _caption = "";
        _unit = "";
        _tooltip = "";
    }

    private void Init(Owner kind, string name, string title)
    {
        SetState(kind, name, title);
        _appearance = new IntPair();
        _minimum = double.MinValue;
        _maximum = double.MaxValue;
        _step = 1.0;
        _value = 0.0;
        _decimal_places = 1;
        _increment_command = null;
        _decrement_command = null;
        _caption = "";
        _unit = "";
        _tooltip = "";
    }

    private void ResetValues()
    {
        _appearance = new IntPair();
        _options.Clear();
        _regions.Clear();
        Kind = default;
        Name = "";
        _minimum = double.MinValue;
        _maximum = double.MaxValue;
        _step = 1.0;
        _value = 0.0;
        _decimal_places = 1;
        _caption = "";
        _unit = "";
        _tooltip = "";
        ClearState();
    }

    public void ResetState3()
    {
        ClearAll();
        _appearance = new IntPair();
        _options.Clear();
        _regions.Clear();
        Kind = default;
        Name = "";
        _minimum = double.MinValue;
        _maximum = double.MaxValue;
        _step = 1.0;
        _value = 0.0;
        _decimal_places = 1;
        _increment_command = null;
        _decrement_command = null;
        _caption = "";
        _unit = "";
        _tooltip = "";
    }

    public ShowElement Duplicate2()
    {
        RangeParameter copy = new RangeParameter();
        // The fresh instance starts from InitDefaults, and CopyFrom3 then overwrites every field
        // it copies.
        copy.CopyFrom3(this);
        return copy;
    }

    public void CopyFrom3(ShowElement source)
    {
        CopyFrom(source);

        // A source that is not a RangeParameter throws InvalidCastException at this cast, after
        // the base CopyFrom has already run.
        RangeParameter other = (RangeParameter)source;

        // Clearing first makes the copy replace the existing entries instead of merging with them.
        _options.Clear();

        foreach (string key in other._options.Keys)
        {
            string option = other._options[key];
            _options.Add(key, option);
        }

        _regions.Clear();

        foreach (Rectangle region in other._regions)
        {
            _regions.Add(region);
        }

        Kind = other.Kind;
        Name = other.Name;
        _appearance = other._appearance;
        _minimum = other._minimum;
        _maximum = other._maximum;
        _step = other._step;
        _value = other._value;
        _decimal_places = other._decimal_places;
        // Commands are cloned, so the copy gets its own command objects rather than sharing them
        // with the source.
        _increment_command = other._increment_command != null ? other._increment_command.Clone() : null;
        _decrement_command = other._decrement_command != null ? other._decrement_command.Clone() : null;
        _caption = other._caption;
        _unit = other._unit;
        _tooltip = other._tooltip;
    }

    public void SetAppearance(IntPair appearance)
    {
        _appearance = appearance;
    }

    public void SetIncrementCommand(CommandBase2 command)
    {
        _increment_command = command;
    }

    public void SetDecrementCommand(CommandBase2 command)
    {
        _decrement_command = command;
    }

    /// <summary>
    /// Equal values return early. A new minimum or maximum does not move _value back into range.
    /// </summary>
    public void SetMinimum(double minimum)
    {
        if (_minimum == minimum)
            return;

        _minimum = minimum;
    }

    public void SetMaximum(double maximum)
    {
        if (_maximum == maximum)
            return;

        _maximum = maximum;
    }

    public void SetStep(double step)
    {
        if (_step == step)
            return;

        _step = step;
    }

    public void SetCaption(string caption)
    {
        if (_caption == caption)
            return;

        _caption = caption;
    }

    public void SetUnit(string unit)
    {
        if (_unit == unit)
            return;

        _unit = unit;
    }

    public void SetTooltip(string tooltip)
    {
        if (_tooltip == tooltip)
            return;

        _tooltip = tooltip;
    }

    public void SetOptions(Dictionary<string, string> options)
    {
        _options.Clear();

        foreach (string key in options.Keys)
        {
            string option = options[key];
            _options.Add(key, option);
        }
    }

    public void SetRegions(List<Rectangle> regions)
    {
        _regions.Clear();

        foreach (Rectangle region in regions)
        {
            _regions.Add(region);
        }
    }

    public IntPair GetAppearance()
    {
        return _appearance;
    }

    public Dictionary<string, string> GetOptions()
    {
        // The internal dictionary itself is returned, so changes made by the caller change this
        // parameter.
        return _options;
    }

    public List<Rectangle> GetRegions()
    {
        return _regions;
    }

    public double GetMinimum()
    {
        return _minimum;
    }

    public double GetMaximum()
    {
        return _maximum;
    }

    public double GetStep()
    {
        return _step;
    }

    public double GetValue()
    {
        return _value;
    }

    public int GetDecimalPlaces()
    {
        return _decimal_places;
    }

    public bool IsReadOnly()
    {
        // Always false, whatever the range or commands are.
        return false;
    }

    public CommandBase2? GetIncrementCommand()
    {
        return _increment_command;
    }

    public CommandBase2? GetDecrementCommand()
    {
        return _decrement_command;
    }

    public string GetCaption()
    {
        return _caption;
    }

    public string GetUnit()
    {
        return _unit;
    }

    public string GetTooltip()
    {
        return _tooltip;
    }
}
