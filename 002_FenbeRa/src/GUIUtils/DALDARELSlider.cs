/*
 * A numeric slider control that keeps its value, range, step and default as long integers scaled
 * by ten to the power of DecimalPlaces, so fractional values are handled as exact fixed-point
 * numbers. The inner slider is given these raw scaled numbers, and the double and int properties
 * divide or multiply by Base on the way out and in. User changes arrive through the slider's
 * property-changed, pointer-pressed and wheel handlers. Each handler updates the scaled value,
 * pushes Value and ValueText into the styled properties and raises the bubbling ValueChanged
 * event. Right-clicking resets the control to its default value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using System.Diagnostics.CodeAnalysis;

namespace FenbeRa.GUIUtils;

public partial class DALDARELSlider : UserControl
{
    private string title = string.Empty;
    /// <summary>
    /// Set while the constructor and the wheel handler run. The Value and ValueInt setters ignore
    /// assignments while it is true, so the class handlers fired by SetValue(ValueProperty, ...)
    /// cannot write back into the value being changed.
    /// </summary>
    private bool isValueChanging;
    private int decimalPlaces;
    /// <summary>
    /// One scaled unit, which is the smallest change at the current precision.
    /// </summary>
    private long step = 1;
    /// <summary>
    /// Value, range, default and step are all stored scaled by Base: with two decimal places, 12.34
    /// is held as 1234.
    /// </summary>
    private long value;
    /// <summary>
    /// The range starts as the full long range, so the control has no practical bounds until
    /// Minimum and Maximum are set.
    /// </summary>
    private long minValue = long.MinValue;
    private long maxValue = long.MaxValue;
    private long defaultValue;
    private Color leftBackgroundColor = new Color(255, 64, 64, 64);
    private Color rightBackgroundColor = new Color(255, 192, 192, 192);
    private IBrush color = Brushes.White;
    private IBrush textColor = Brushes.Black;
    private IBrush titleColor = Brushes.Black;

    public static readonly RoutedEvent<RoutedEventArgs> ValueChangedEvent = RoutedEvent.Register<DALDARELSlider, RoutedEventArgs>(nameof(ValueChanged), RoutingStrategies.Bubble);
    public static readonly StyledProperty<string> ValueTextProperty = AvaloniaProperty.Register<TextBlock, string>(nameof(ValueText));
    public static readonly StyledProperty<string> TitleProperty = AvaloniaProperty.Register<TextBlock, string>(nameof(Title));
    public static readonly AvaloniaProperty<double> ValueProperty = AvaloniaProperty.Register<DALDARELSlider, double>(nameof(Value));
    public static readonly AvaloniaProperty<int> ValueIntProperty = AvaloniaProperty.Register<DALDARELSlider, int>(nameof(ValueInt));
    public static readonly AvaloniaProperty<double> DefaultValueProperty = AvaloniaProperty.Register<DALDARELSlider, double>(nameof(DefaultValue));
    public static readonly AvaloniaProperty<int> DefaultValueIntProperty = AvaloniaProperty.Register<DALDARELSlider, int>(nameof(DefaultValueInt));

    public event EventHandler<RoutedEventArgs> ValueChanged
    {
        add { AddHandler(ValueChangedEvent, value); }
        remove { RemoveHandler(ValueChangedEvent, value); }
    }
    /// <summary>
    /// Class handler for ValueProperty. It copies the new double into Value, whose setter drops it
    /// when isValueChanging is set or when it rounds to the current scaled value.
    /// </summary>
    private static void OnValueChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender is DALDARELSlider daldarel)
        {
            daldarel.Value = (double)e.NewValue!;
        }
    }
    /// <summary>
    /// The int is treated as a whole value, not a scaled one: 5 becomes Value 5.0, stored as 500
    /// with two decimal places.
    /// </summary>
    private static void OnValueIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Sender is DALDARELSlider daldarel)
        {
            daldarel.Value = (int)e.NewValue!;
        }
    }
    public IBrush Color
    {
        get { return color; }
        set { color = value; }
    }
    public IBrush TextColor
    {
        get { return textColor; }
        set { textColor = value; }
    }
    public IBrush TitleColor
    {
        get { return titleColor; }
        set { titleColor = value; }
    }
    /// <summary>
    /// Returns the left colour, because there is no separate background field.
    /// </summary>
    public Color BackgroundColor { get => leftBackgroundColor; }
    public Color LeftBackgroundColor
    {
        get { return leftBackgroundColor; }
        set { leftBackgroundColor = value; }
    }
    public Color RightBackgroundColor
    {
        get { return rightBackgroundColor; }
        set { rightBackgroundColor = value; }
    }
    /// <summary>
    /// Builds the fixed-point text from the scaled long with integer arithmetic instead of a double
    /// division, so no rounding error can appear in the digits.
    /// </summary>
    public string ValueText
    {
        get
        {
            if (decimalPlaces == 0)
            {
                return value.ToString() ?? string.Empty;
            }
            else
            {
                long tempBase;
                long tempDecimal;
                string result;
                // Negative numbers are split on their absolute value so that a zero integer part
                // keeps its sign: value -5 with two places gives tempDecimal 5, integer part 0 and
                // the text -0.05.
                if (value < 0)
                {
                    tempBase = Base;
                    tempDecimal = (-value) % tempBase;
                    long positiveValue = (-value - tempDecimal) / tempBase;
                    result = "-" + positiveValue.ToString() + ".";
                    tempBase = Base;
                    for (int i = 0; i < decimalPlaces; i++)
                    {
                        // Extracts one fraction digit per pass, from the most significant down.
                        // For tempDecimal 34 and Base 100, the first pass gives (34 - 4) / 10 = 3
                        // and the second gives (4 - 0) / 1 = 4.
                        result += ((tempDecimal % tempBase - tempDecimal % (tempBase / 10)) / (tempBase / 10)).ToString();
                        tempBase /= 10;
                    }
                    return result;
                }
                else
                {
                    tempBase = Base;
                    tempDecimal = value % tempBase;
                    result = ((value - tempDecimal) / tempBase).ToString() + ".";
                    tempBase = Base;
                    for (int i = 0; i < decimalPlaces; i++)
                    {
                        result += ((tempDecimal % tempBase - tempDecimal % (tempBase / 10)) / (tempBase / 10)).ToString();
                        tempBase /= 10;
                    }
                    return result;
                }
            }
        }
    }
    public string Title
    {
        get { return title; }
        set { title = value; }
    }
    public double Value
    {
        // Divides the scaled long in double arithmetic, so 1234 with two decimal places reads as
        // 12.34.
        get { return ((double)value / Base); }
        set
        {
            if (isValueChanging) return;
            // Rounds to the nearest scaled unit with Math.Round's default midpoint rule, which
            // goes to even: 0.125 with two places becomes 12.5 and is stored as 12. Nothing here
            // clamps to Minimum or Maximum.
            long enteredValue = (long)Math.Round(value * Base);
            if (this.value == enteredValue) return;
            this.value = enteredValue;
            UpdateControls();
        }
    }
    public int ValueInt
    {
        // Integer division truncates toward zero, so 1299 with two decimal places reads as 12.
        get { return (int)value / (int)Base; }
        set
        {
            if (isValueChanging) return;
            // The int is multiplied by Base without rounding, so ValueInt 7 with one decimal place
            // is stored as 70.
            long enteredValue = (long)value * Base;
            if (this.value == enteredValue) return;
            this.value = enteredValue;
            UpdateControls();
        }
    }
    public double Minimum
    {
        get { return ((double)minValue / Base); }
        set
        {
            // Uses the same rounding as Value. Changing the range does not move the current value;
            // it only updates the inner slider's bounds.
            long enteredValue = (long)Math.Round(value * Base);
            if (minValue == enteredValue) return;
            minValue = enteredValue;
            UpdateControls();
        }
    }
    public int MinimumInt
    {
        get { return (int)minValue / (int)Base; }
        set
        {
            long enteredValue = (long)value * Base;
            if (minValue == enteredValue) return;
            minValue = enteredValue;
            UpdateControls();
        }
    }
    public double Maximum
    {
        get { return ((double)maxValue / Base); }
        set
        {
            long enteredValue = (long)Math.Round(value * Base);
            if (maxValue == enteredValue) return;
            maxValue = enteredValue;
            UpdateControls();
        }
    }
    public int MaximumInt
    {
        get { return (int)maxValue / (int)Base; }
        set
        {
            long enteredValue = (long)value * Base;
            if (maxValue == enteredValue) return;
            maxValue = enteredValue;
            UpdateControls();
        }
    }
    public double DefaultValue
    {
        get { return ((double)defaultValue / Base); }
        set
        {
            // The default is the value restored by a right-click.
            long enteredValue = (long)Math.Round(value * Base);
            if (defaultValue == enteredValue) return;
            defaultValue = enteredValue;
            UpdateControls();
        }
    }
    public int DefaultValueInt
    {
        get { return (int)defaultValue / (int)Base; }
        set
        {
            long enteredValue = (long)value * Base;
            if (defaultValue == enteredValue) return;
            defaultValue = enteredValue;
            UpdateControls();
        }
    }
    public long Base
    {
        get
        {
            // Ten to the power of DecimalPlaces, recomputed on each read: 0 places gives 1 and 3
            // places gives 1000.
            long result = 1;
            for (int i = 0; i < decimalPlaces; i++)
            {
                result *= 10;
            }
            return result;
        }
    }
    public int DecimalPlaces
    {
        get { return decimalPlaces; }
        set
        {
            if (decimalPlaces == value) return;
            // The old Base is read before decimalPlaces changes, so every stored long can be
            // rescaled by the ratio of the two bases and keep its meaning.
            long oldBase = Base;
            decimalPlaces = value;
            if (oldBase < Base)
            {
                // Going from 1 to 3 places multiplies by 100: 12.3, held as 123, becomes 12300 and
                // still reads 12.3.
                long scale = Base / oldBase;
                step *= scale;
                this.value *= scale;
                minValue *= scale;
                maxValue *= scale;
                defaultValue *= scale;
            }
            else
            {
                decimalPlaces = value;
                // Fewer places means division with truncation, so precision is lost: 12.34, held
                // as 1234, becomes 123 at one place and reads 12.3.
                long scale = oldBase / Base;
                step /= scale;
                this.value /= scale;
                minValue /= scale;
                maxValue /= scale;
                defaultValue /= scale;
            }
            UpdateControls();
        }
    }
    public double Step
    {
        get { return ((double)step / Base); }
        set
        {
            long enteredValue = (long)Math.Round(value * Base);
            if (step == enteredValue) return;
            step = enteredValue;
            UpdateControls();
        }
    }
    public int StepInt
    {
        get { return (int)step / (int)Base; }
        set
        {
            long enteredValue = (long)value * Base;
            if (step == enteredValue) return;
            step = enteredValue;
            UpdateControls();
        }
    }

    public DALDARELSlider()
    {
        // Registers class handlers that route ValueProperty and ValueIntProperty changes onto the
        // Value setter.
        ValueProperty.Changed.AddClassHandler<DALDARELSlider>(OnValueChanged);
        ValueIntProperty.Changed.AddClassHandler<DALDARELSlider>(OnValueIntChanged);
        // InitializeComponent must run before UpdateControls, which reads and writes the slider
        // field it creates. isValueChanging is held true around this first sync.
        this.InitializeComponent();
        isValueChanging = true;
        this.UpdateControls();
        isValueChanging = false;
    }
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        // Hooks the inner slider so its value changes and right-clicks reach this control.
        slider.PropertyChanged += slider_PropertyChanged;
        slider.PointerPressed += slider_PointerPressed;
    }
    private void slider_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // A right-click restores the default value, syncs the slider and styled properties and
        // raises ValueChanged. Nothing happens if the value already equals the default.
        if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            if (value == defaultValue) return;
            value = defaultValue;
            UpdateControls();
            SetValue(ValueProperty, Value);
            SetValue(ValueTextProperty, ValueText);
            RaiseEvent(new RoutedEventArgs { RoutedEvent = ValueChangedEvent });
            return;
        }
    }
    private void _thumb_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Performs the same reset to the default as slider_PointerPressed, for a right-click on
        // the thumb.
        if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            if (value == defaultValue) return;
            value = defaultValue;
            UpdateControls();
            SetValue(ValueProperty, Value);
            SetValue(ValueTextProperty, ValueText);
            RaiseEvent(new RoutedEventArgs { RoutedEvent = ValueChangedEvent });
        }
    }
    /// <summary>
    /// Pushes the scaled value, minimum and maximum into the inner slider, so the slider works in
    /// scaled units rather than displayed ones. Each is written only when it differs, and ValueText
    /// is refreshed only when the value changed.
    /// </summary>
    public void UpdateControls()
    {
        if (slider.Value != value)
        {
            slider.Value = value;
            SetValue(ValueTextProperty, ValueText);
        }
        if (slider.Minimum != minValue)
        {
            slider.Minimum = minValue;
        }
        if (slider.Maximum != maxValue)
        {
            slider.Maximum = maxValue;
        }
    }
    private void Increase()
    {
        // Moves up to the next multiple of step with integer division: value 7 and step 5 give 12
        // / 5 * 5 = 10. The result is then clamped to maxValue.
        long tempValue = (value + step) / step * step;
        if (maxValue < tempValue) tempValue = maxValue;
        // Returns without raising events when snapping or clamping leaves the value unchanged.
        if (tempValue == value) return;
        value = tempValue;
        UpdateControls();
        SetValue(ValueProperty, Value);
        SetValue(ValueTextProperty, ValueText);
        RaiseEvent(new RoutedEventArgs { RoutedEvent = ValueChangedEvent });
    }
    private void Decrease()
    {
        // Moves down with the same integer snapping: value 10 and step 5 give 5 / 5 * 5 = 5. The
        // result is then clamped to minValue.
        long tempValue = (value - step) / step * step;
        if (tempValue < minValue) tempValue = minValue;
        if (tempValue == value) return;
        value = tempValue;
        UpdateControls();
        SetValue(ValueProperty, Value);
        SetValue(ValueTextProperty, ValueText);
        RaiseEvent(new RoutedEventArgs { RoutedEvent = ValueChangedEvent });
    }
    private void slider_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property.Name == nameof(slider.Value))
        {
            // The slider reports a double in scaled units, and the cast truncates toward zero, so
            // 123.7 is stored as 123. The equality check returns early when UpdateControls has
            // just set the slider to this control's own value.
            long newValue = (long)(double)e.NewValue!;
            if (newValue == value) return;
            value = newValue;
            // The ValueText and Value styled properties are updated before the event is raised, so
            // ValueChanged handlers read current values.
            SetValue(ValueTextProperty, ValueText);
            SetValue(ValueProperty, Value);
            RaiseEvent(new RoutedEventArgs { RoutedEvent = ValueChangedEvent });
            return;
        }
    }
    private void slider_PointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        // Wheel down decreases and wheel up increases by one step; a zero vertical delta does
        // nothing. isValueChanging is set around each call so the Value setter, reached through
        // the ValueProperty class handler, ignores the echo.
        if (e.Delta.Y < 0)
        {
            isValueChanging = true;
            this.Decrease();
            isValueChanging = false;
            return;
        }
        else if (0 < e.Delta.Y)
        {
            isValueChanging = true;
            this.Increase();
            isValueChanging = false;
            return;
        }
    }
}
