/*
 * Describes one parameter for editing: a numeric range with minimum, maximum, scale, step count
 * and start position; or a pair of edit commands with caption, tooltip and units; or a list of
 * named entries, plus screen regions and an IntPair of options. Each constructor first calls
 * Initialize, which resets every own field except the entries and regions, then sets only the
 * fields of its variant. Reset and ResetToDefaults both clear the collections and the base title
 * and kind but differ in what else they touch. CloneItem builds an empty instance and fills it
 * through CopyFrom2.
 */
global using RangeParameter = ValueRangeMapping;
using System.Collections.Generic;
using System.Drawing;

public sealed class ValueRangeMapping : PropertyDefinition
{
    private double position;
    private IEditCommand primaryAction;
    private IEditCommand secondaryAction;
    private IntPair options;
    private string caption;
    private string tooltip;
    private string units;
    /// <summary>
    /// The default range is the whole double range, so clamping does nothing until limits are set.
    /// </summary>
    private double minimum = double.MinValue;
    private double maximum = double.MaxValue;
    private double scale = 1.0;
    private int steps = 1;
    private Dictionary<string, string> entries = new Dictionary<string, string>();
    private List<Rectangle> regions = new List<Rectangle>();

    public ValueRangeMapping()
    {
        InitDefaults();
    }

    public ValueRangeMapping(ParameterKind propertyKind,
                             string propertyTitle,
                             string description,
                             double minimum,
                             double maximum,
                             double scale,
                             int steps,
                             double position)
    {
        Initialize(propertyKind, propertyTitle, description);
        this.minimum = minimum;
        this.maximum = maximum;
        this.scale = scale;
        this.steps = steps;
        this.position = position;

        // Clamps the start position into the range: with minimum 0 and maximum 10, a position of
        // -5 becomes 0 and 12 becomes 10. The lower bound is checked first and returns, so when
        // minimum is greater than maximum the position can end above maximum.
        if (this.position < minimum)
        {
            this.position = minimum;
            return;
        }

        if (maximum < this.position)
        {
            this.position = maximum;
        }
    }

    public ValueRangeMapping(ParameterKind propertyKind,
                             string propertyTitle,
                             string description,
                             IEditCommand primaryAction,
                             IEditCommand secondaryAction,
                             string caption,
                             string tooltip,
                             string units)
    {
        Initialize(propertyKind, propertyTitle, description);
        this.primaryAction = primaryAction;
        this.secondaryAction = secondaryAction;
        this.caption = caption;
        this.tooltip = tooltip;
        this.units = units;
    }

    public ValueRangeMapping(ParameterKind propertyKind,
                             string propertyTitle,
                             string description,
                             Dictionary<string, string> values)
    {
        Initialize(propertyKind, propertyTitle, description);

        // Copies the pairs, so later changes to the caller's dictionary do not reach this object.
        foreach (string key in values.Keys)
        {
            entries.Add(key, values[key]);
        }
    }

    public ValueRangeMapping(ParameterKind propertyKind,
                             string propertyTitle,
                             string description,
                             Dictionary<int, string> values)
    {
        Initialize(propertyKind, propertyTitle, description);

        foreach (int key in values.Keys)
        {
            // Integer keys are stored as their decimal text, e.g. 3 becomes "3".
            entries.Add(key.ToString(), values[key]);
        }
    }

    public ValueRangeMapping(ParameterKind propertyKind,
                             string propertyTitle,
                             string description,
                             List<string> values)
    {
        Initialize(propertyKind, propertyTitle, description);

        int index = 0;

        foreach (string value in values)
        {
            // Keys are the zero-based positions as text: the list ["Off", "On"] gives "0" to "Off"
            // and "1" to "On". Duplicate values are allowed because the keys always differ.
            entries.Add((index++).ToString(), value);
        }
    }

    public void Reset()
    {
        ResetValues();
    }

    private void InitDefaults()
    {
        // Unlike Initialize, this resets the base state through ResetState instead of setting
        // kind, title and description.
        base.ResetState();
        options = new IntPair();
        minimum = double.MinValue;
        maximum = double.MaxValue;
        scale = 1.0;
        position = 0.0;
        steps = 1;
        primaryAction = null;
        secondaryAction = null;
        caption = "";
        tooltip = "";
        units = "";
    }

    private void Initialize(ParameterKind propertyKind,
                            string propertyTitle,
                            string description)
    {
        SetValues(propertyKind, propertyTitle, description);
        options = new IntPair();
        minimum = double.MinValue;
        maximum = double.MaxValue;
        scale = 1.0;
        position = 0.0;
        steps = 1;
        primaryAction = null;
        secondaryAction = null;
        caption = "";
        tooltip = "";
        units = "";
    }

    /// <summary>
    /// Keeps the primary and secondary actions and clears the base state through ClearState;
    /// ResetToDefaults is the variant that drops the actions.
    /// </summary>
    private void ResetValues()
    {
        options = new IntPair();
        entries.Clear();
        regions.Clear();
        kind = default(ParameterKind);
        title = "";
        minimum = double.MinValue;
        maximum = double.MaxValue;
        scale = 1.0;
        position = 0.0;
        steps = 1;
        caption = "";
        tooltip = "";
        units = "";
        ClearState();
    }

    public void ResetToDefaults()
    {
        // Here the base fields are reset through ResetFields, and the two actions are set to null.
        ResetFields();
        options = new IntPair();
        entries.Clear();
        regions.Clear();
        kind = default(ParameterKind);
        title = "";
        minimum = double.MinValue;
        maximum = double.MaxValue;
        scale = 1.0;
        position = 0.0;
        steps = 1;

        if (primaryAction != null)
        {
            primaryAction = null;
        }

        if (secondaryAction != null)
        {
            secondaryAction = null;
        }

        caption = "";
        tooltip = "";
        units = "";
    }

    public PropertyDefinition CloneItem()
    {
        ValueRangeMapping newItem = new ValueRangeMapping();

        newItem.CopyFrom2(this);
        return newItem;
    }

    /// <summary>
    /// Runs the base CopyFrom first and then overwrites kind and title from the source again. The
    /// cast throws for a source of another PropertyDefinition type.
    /// </summary>
    public void CopyFrom2(PropertyDefinition from)
    {
        CopyFrom(from);

        ValueRangeMapping source = (ValueRangeMapping) from;

        entries.Clear();

        foreach (string key in source.entries.Keys)
        {
            entries.Add(key, source.entries[key]);
        }

        regions.Clear();

        foreach (Rectangle region in source.regions)
        {
            // Rectangle is a struct, so each region is added as a value and the two lists do not
            // share entries.
            regions.Add(region);
        }

        kind = source.kind;
        title = source.title;
        // The options value is assigned directly, not cloned.
        options = source.options;
        minimum = source.minimum;
        maximum = source.maximum;
        scale = source.scale;
        position = source.position;
        steps = source.steps;
        // The actions are cloned, so the copy and the source do not share the same command
        // objects.
        primaryAction = source.primaryAction?.Clone();
        secondaryAction = source.secondaryAction?.Clone();
        caption = source.caption;
        tooltip = source.tooltip;
        units = source.units;
    }

    public void SetOptions(IntPair value)
    {
        options = value;
    }

    public void SetPrimaryAction(IEditCommand value)
    {
        primaryAction = value;
    }

    public void SetSecondaryAction(IEditCommand value)
    {
        secondaryAction = value;
    }

    /// <summary>
    /// None of the setters raise any notification, so the equality check only skips an assignment
    /// that changes nothing.
    /// </summary>
    public void SetMinimum(double value)
    {
        if (minimum == value)
        {
            return;
        }

        minimum = value;
    }

    public void SetMaximum(double value)
    {
        if (maximum == value)
        {
            return;
        }

        maximum = value;
    }

    public void SetScale(double value)
    {
        if (scale == value)
        {
            return;
        }

        scale = value;
    }

    public void SetCaption(string value)
    {
        if (caption == value)
        {
            return;
        }

        caption = value;
    }

    public void SetTooltip2(string value)
    {
        if (tooltip == value)
        {
            return;
        }

        tooltip = value;
    }

    public void SetUnits(string value)
    {
        if (units == value)
        {
            return;
        }

        units = value;
    }

    /// <summary>
    /// Replaces the entries with a copy of the given pairs; a null argument throws, after the old
    /// entries were already cleared.
    /// </summary>
    public void SetEntries(Dictionary<string, string> values)
    {
        entries.Clear();

        foreach (string key in values.Keys)
        {
            entries.Add(key, values[key]);
        }
    }

    public void SetRegions(List<Rectangle> values)
    {
        regions.Clear();

        foreach (Rectangle region in values)
        {
            regions.Add(region);
        }
    }

    public IntPair GetOptions()
    {
        return options;
    }

    /// <summary>
    /// Returns the live dictionary, so changes made by the caller change this definition; the same
    /// holds for GetRegions.
    /// </summary>
    public Dictionary<string, string> GetEntries()
    {
        return entries;
    }

    public List<Rectangle> GetRegions()
    {
        return regions;
    }

    public double GetMinimum()
    {
        return minimum;
    }

    public double GetMaximum()
    {
        return maximum;
    }

    public double GetScale()
    {
        return scale;
    }

    public double GetPosition()
    {
        return position;
    }

    public int GetSteps()
    {
        return steps;
    }

    /// <summary>
    /// Always false; nothing in this class can lock a definition.
    /// </summary>
    public bool IsLocked()
    {
        return false;
    }

    public IEditCommand GetPrimaryAction()
    {
        return primaryAction;
    }

    public IEditCommand GetSecondaryAction()
    {
        return secondaryAction;
    }

    public string GetCaption()
    {
        return caption;
    }

    public string GetTooltip2()
    {
        return tooltip;
    }

    public string GetUnits()
    {
        return units;
    }
}

/// <summary>
/// The kind of a property a definition or a value range stands for; the code names only None
/// (a definition not set yet).
/// </summary>
public enum ParameterKind
{
    None
}
