/*
 * A numeric slider control that stores its value, bounds, default and step as long integers scaled
 * by Base, which is a power of ten set by DecimalPlaces. It exposes each of these as float, int
 * and raw scaled views. Styled properties bound in markup reach the CLR setters through static
 * class handlers, which switch eventsEnabled off so bound updates do not raise ValueChanged.
 * Buttons, the mouse wheel and pointer drags on the track change the scaled value. UpdateControls
 * then moves the thumb, rewrites its label and rebuilds the track gradient from the colors held in
 * the nested Context_ object, and ValueChanged reports through its Finished flag whether a change
 * is intermediate or complete.
 */
using System;
using System.Linq.Expressions;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using FenbeRa.Mathematics;
using ReactiveUI;

namespace FenbeRa.GUIUtils;

public partial class DALDARELColorizedSlider : UserControl
{
    /// <summary>
    /// While true, the Value and ValueInt setters return without doing anything; it is set during
    /// construction and around button and wheel steps.
    /// </summary>
    private bool isValueChanging;
    /// <summary>
    /// Number of fractional digits; Base is 10 raised to this, and every scaled field below counts
    /// in units of 1/Base.
    /// </summary>
    private int decimalPlaces;
    /// <summary>
    /// Current value in scaled units, e.g. 12.34 with two decimal places is stored as 1234.
    /// </summary>
    private long value;
    /// <summary>
    /// Step in scaled units; Increase and Decrease divide by it, so it must not be zero.
    /// </summary>
    private long step = 1;
    
    private long minValue;
    private long maxValue = 100;
    private long defaultValue;

    /// <summary>
    /// Horizontal distance from the thumb's left edge to the point where it was grabbed, kept so
    /// the thumb does not jump under the cursor while dragging.
    /// </summary>
    private double offsetX;
    
    /// <summary>
    /// Set by a left press on the track and cleared on release; drag moves are ignored while it is
    /// false.
    /// </summary>
    private bool thumbCaptured;
    
    /// <summary>
    /// Cleared around programmatic updates so setters change state and redraw without raising
    /// ValueChanged.
    /// </summary>
    private bool eventsEnabled = true;
    /// <summary>
    /// In percentage mode ValueText shows the raw scaled number, so with two decimal places a value
    /// of 0.5 is shown as 50.
    /// </summary>
    private bool usePercentage;

    /// <summary>
    /// Color reported for gradient slots that are not filled, and added when the gradient list is
    /// found empty.
    /// </summary>
    private static Color DefaultGradientColor = Colors.Gray;
    
    /// <summary>
    /// Bubbling routed event behind ValueChanged; handlers receive the nested EventArgs with its
    /// Finished flag.
    /// </summary>
    public static readonly RoutedEvent<EventArgs> ValueChangedEvent =
        RoutedEvent.Register<DALDARELColorizedSlider, EventArgs>(nameof(ValueChanged), RoutingStrategies.Bubble);

    /// <summary>
    /// CLR event wrapper over the routed event, so handlers can be attached with += or through the
    /// routed-event system.
    /// </summary>
    public event EventHandler<EventArgs> ValueChanged
    {
        add => AddHandler(ValueChangedEvent, value);
        remove => RemoveHandler(ValueChangedEvent, value);
    }
    /// <summary>
    /// Class handler for ValueProperty: it passes the new bound value to the CLR setter with events
    /// switched off, so a binding update does not raise ValueChanged.
    /// </summary>
    private static void OnValueChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        // The sender is the slider whose styled property changed; the new value is cast to the
        // property's type before it enters the CLR setter.
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.Value = (float)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnValueIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        // The int setter multiplies by Base, so a bound 7 at two decimal places becomes 700 scaled
        // units.
        slider.ValueInt = (int)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    /// <summary>
    /// The raw scaled number is passed straight through, so the bound source must use the same
    /// scale as the control's DecimalPlaces.
    /// </summary>
    private static void OnValueBaseChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.ValueBase = (long)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnMinimumChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.Minimum = (float)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnMinimumIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.MinimumInt = (int)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnMinimumBaseChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.MinimumBase = (long)e.NewValue;
        slider.eventsEnabled = true;
    }

    private static void OnMaximumChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.Maximum = (float)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnMaximumIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.MaximumInt = (int)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnMaximumBaseChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.MaximumBase = (long)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnStepChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        // A bound step goes through the float setter and is rounded to scaled units like Value.
        slider.Step = (float)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnStepIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.StepInt = (int)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    private static void OnStepBaseChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.StepBase = (long)e.NewValue;
        slider.eventsEnabled = true;
    }
    
    
    /// <summary>
    /// Styled properties are registered OneWay, so changes flow from a binding source into the
    /// control; the CLR setters below write only to fields and do not update these properties.
    /// </summary>
    public static readonly AvaloniaProperty<float> ValueProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, float>(nameof(Value), defaultBindingMode:BindingMode.OneWay);
    public static readonly AvaloniaProperty<int> ValueIntProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, int>(nameof(ValueInt), defaultBindingMode:BindingMode.OneWay);
    public static readonly AvaloniaProperty<long> ValueBaseProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, long>(nameof(ValueBase), defaultBindingMode:BindingMode.OneWay);
    
    public static readonly AvaloniaProperty<float> MinimumProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, float>(nameof(Minimum), defaultBindingMode:BindingMode.OneWay);
    public static readonly AvaloniaProperty<int> MinimumIntProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, int>(nameof(MinimumInt), defaultBindingMode:BindingMode.OneWay);
    public static readonly AvaloniaProperty<long> MinimumBaseProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, long>(nameof(MinimumBase), defaultBindingMode:BindingMode.OneWay);
    
    public static readonly AvaloniaProperty<float> MaximumProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, float>(nameof(Maximum), defaultBindingMode:BindingMode.OneWay);
    public static readonly AvaloniaProperty<int> MaximumIntProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, int>(nameof(MaximumInt), defaultBindingMode:BindingMode.OneWay);
    public static readonly AvaloniaProperty<long> MaximumBaseProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, long>(nameof(MaximumBase), defaultBindingMode:BindingMode.OneWay);
    
    public static readonly AvaloniaProperty<float> StepProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, float>(nameof(Step), defaultBindingMode:BindingMode.OneWay);
    public static readonly AvaloniaProperty<int> StepIntProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, int>(nameof(StepInt), defaultBindingMode:BindingMode.OneWay);
    public static readonly AvaloniaProperty<long> StepBaseProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, long>(nameof(StepBase), defaultBindingMode:BindingMode.OneWay);
    
    public static readonly AvaloniaProperty<bool> UsePercentageProperty =
        AvaloniaProperty.Register<DALDARELColorizedSlider, bool>(nameof(UsePercentage), defaultBindingMode:BindingMode.OneWay);
    /// <summary>
    /// If the UsePercentage setter assigned the field, decimalPlaces is already 2 and this
    /// DecimalPlaces assignment changes nothing. It rescales the stored values only when that
    /// setter returned early because the field already matched.
    /// </summary>
    private static void OnUsePercentageChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var slider = e.Sender as DALDARELColorizedSlider;
        slider!.eventsEnabled = false;
        slider.UsePercentage = (bool)e.NewValue;
        if (slider.UsePercentage)
        {
            slider.DecimalPlaces = 2;
        }
        slider.eventsEnabled = true;
    }

    /// <summary>
    /// Formats the scaled value as a fixed-point string using integer arithmetic only, and pads the
    /// fraction with leading zeros.
    /// </summary>
    public string ValueText
    {
        get
        {
            // Percentage mode and zero decimal places both return the scaled integer unchanged.
            if (usePercentage)
            {
                return value.ToString() ?? String.Empty;
            }
            if (decimalPlaces == 0)
            {
                return value.ToString() ?? String.Empty;
            }

            var basePlaces = Base;
            // Works on the magnitude so that % and / give non-negative digits; the sign is added
            // as a prefix separately.
            var absoluteValue = value < 0 ? -value : value;
            var fraction = absoluteValue % basePlaces;
            // Integer part: for -1234 with two places, absoluteValue 1234 and fraction 34 give
            // "-12.".
            var text = (value < 0 ? "-" : String.Empty) + ((absoluteValue - fraction) / basePlaces).ToString() + ".";
            var divisor = basePlaces;
            for (var i = 0; i < decimalPlaces; i++)
            {
                // Takes one fraction digit per pass, starting from the most significant. With
                // fraction 34 and divisor 100 it yields (34 - 4) / 10 = 3, then with divisor 10 it
                // yields (4 - 0) / 1 = 4, giving "-12.34". A fraction of 5 gives "0.05".
                text += ((fraction % divisor - fraction % (divisor / 10)) / (divisor / 10)).ToString();
                divisor /= 10;
            }
            return text;
        }
    }

    public float Value
    {
        // Float view: divides the scaled field by Base, so 1234 at two places reads as 12.34.
        get => value / (float)Base;
        set
        {
            // Ignored while a button or wheel step is running, so a ValueChanged handler that
            // writes Value back cannot replace the stepped result.
            if (isValueChanging)
            {
                return;
            }
            var basePlaces = Base;
            
            // Here "value" is the incoming float and "this.value" is the field: 0.126 at two
            // decimal places gives round(12.6) = 13. The result is not clamped to Minimum or
            // Maximum.
            var newValue = (long)MathF.Round(value * basePlaces);
            // An unchanged scaled value neither redraws nor raises the event.
            if (this.value == newValue)
            {
                return;
            }
            
            this.value = newValue;
            UpdateControls();
            if (eventsEnabled)
            {
                // A programmatic set counts as a finished change.
                RaiseEvent(new EventArgs(true)
                {
                    RoutedEvent = ValueChangedEvent,
                });
            }
        }
    }
    
    public int ValueInt
    {
        // Integer view; integer division truncates toward zero, so 1299 scaled units at two places
        // read as 12.
        get => (int)value / (int)Base;
        set
        {
            if (isValueChanging)
            {
                return;
            }
            var basePlaces = (int)Base;
            
            // Multiplies the whole number by Base, e.g. 7 at two places stores 700; the cast to
            // long comes first, so the product is formed in 64 bits.
            var newValue = (long)value * basePlaces;
            if (this.value == newValue)
            {
                return;
            }
            
            this.value = newValue;
            UpdateControls();
            if (eventsEnabled)
            {
                RaiseEvent(new EventArgs(true)
                {
                    RoutedEvent = ValueChangedEvent,
                });
            }
        }
    }
    
    /// <summary>
    /// Raw scaled access; unlike Value and ValueInt it is not blocked by isValueChanging, and the
    /// pointer handlers set the value through it.
    /// </summary>
    public long ValueBase
    {
        get => value;
        set
        {
            if (this.value == value)
            {
                return;
            }
            
            this.value = value;
            UpdateControls();
            if (eventsEnabled)
            {
                RaiseEvent(new EventArgs(true)
                {
                    RoutedEvent = ValueChangedEvent,
                });
            }
        }
    }

    /// <summary>
    /// Lower bound as float. Like the other bound setters, it redraws but does not move the current
    /// value into the new range.
    /// </summary>
    public float Minimum
    {
        get => minValue / (float)Base;
        set
        {
            var basePlaces = Base;
            
            // Rounds to scaled units the same way as Value, e.g. 2.5 with one decimal place stores
            // 25.
            var newMinimum = (long)MathF.Round(value * basePlaces);
            if (minValue == newMinimum)
            {
                return;
            }

            minValue = newMinimum;
            UpdateControls();
        }
    }

    /// <summary>
    /// The integer views of the bounds read with truncating division and write by multiplying by
    /// Base.
    /// </summary>
    public int MinimumInt
    {
        get => (int)minValue / (int)Base;
        set
        {
            var basePlaces = (int)Base;
            
            var newMinimum = (long)value * basePlaces;
            if (minValue == newMinimum)
            {
                return;
            }

            minValue = newMinimum;
            UpdateControls();
        }
    }

    /// <summary>
    /// Raw scaled lower bound; the pointer handlers subtract it from MaximumBase to get the span
    /// the track covers.
    /// </summary>
    public long MinimumBase
    {
        get => minValue;
        set
        {
            if (minValue == value)
            {
                return;
            }
            
            minValue = value;
            UpdateControls();
        }
    }

    /// <summary>
    /// Upper bound as float; Increase clamps to it, and together with Minimum it sets the thumb
    /// position scale.
    /// </summary>
    public float Maximum
    {
        get => maxValue / (float)Base;
        set
        {
            var basePlaces = Base;
            
            var newMaximum = (long)MathF.Round(value * basePlaces);
            if (maxValue == newMaximum)
            {
                return;
            }

            maxValue = newMaximum;
            UpdateControls();
        }
    }

    public int MaximumInt
    {
        get => (int)maxValue / (int)Base;
        set
        {
            var basePlaces = (int)Base;
            
            var newMaximum = (long)value * basePlaces;
            if (maxValue == newMaximum)
            {
                return;
            }

            maxValue = newMaximum;
            UpdateControls();
        }
    }

    public long MaximumBase
    {
        get => maxValue;
        set
        {
            if (maxValue == value)
            {
                return;
            }
            
            maxValue = value;
            UpdateControls();
        }
    }

    /// <summary>
    /// Default value in scaled units; it is rescaled with the other scaled fields when
    /// DecimalPlaces changes.
    /// </summary>
    public float DefaultValue
    {
        get => defaultValue / (float)Base;
        set
        {
            var basePlaces = Base;
            
            var newDefaultValue = (long)MathF.Round(value * basePlaces);
            if (defaultValue == newDefaultValue)
            {
                return;
            }

            defaultValue = newDefaultValue;
            UpdateControls();
        }
    }

    public int DefaultValueInt
    {
        get => (int)defaultValue / (int)Base;
        set
        {
            var basePlaces = (int)Base;
            
            var newMaximum = (long)value * basePlaces;
            if (defaultValue == newMaximum)
            {
                return;
            }

            defaultValue = newMaximum;
            UpdateControls();
        }
    }

    public long DefaultValueBase
    {
        get => defaultValue;
        set
        {
            if (defaultValue == value)
            {
                return;
            }
            
            defaultValue = value;
            UpdateControls();
        }
    }

    /// <summary>
    /// Computed on every read as 10 raised to decimalPlaces, e.g. 3 places give 1000; a zero or
    /// negative count gives 1.
    /// </summary>
    public long Base
    {
        get
        {
            long tempBase = 1;
            for (var i = 0; i < decimalPlaces; i++)
            {
                tempBase *= 10;
            }
            return tempBase;
        }
    }

    /// <summary>
    /// Gradient slots 1 to 13 map to indices 0 to 12 of Context.GradientColors; a slot past the end
    /// of the list reads as DefaultGradientColor.
    /// </summary>
    public Color GradientColor1
    {
        get => Context.GradientColors.Count < 1 ? DefaultGradientColor : Context.GradientColors[0];
        set
        {
            // Pads the list with the new color until the slot exists. Setting GradientColor3 on an
            // empty list therefore adds three copies of that color before the assignment, and the
            // gradient gets three stops.
            while (Context.GradientColors.Count < 1)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[0] = value;
            UpdateControls();
        }
    }
    public Color GradientColor2
    {
        get => Context.GradientColors.Count < 2 ? DefaultGradientColor : Context.GradientColors[1];
        set
        {
            while (Context.GradientColors.Count < 2)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[1] = value;
            UpdateControls();
        }
    }
    public Color GradientColor3
    {
        get => Context.GradientColors.Count < 3 ? DefaultGradientColor : Context.GradientColors[2];
        set
        {
            while (Context.GradientColors.Count < 3)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[2] = value;
            UpdateControls();
        }
    }
    public Color GradientColor4
    {
        get => Context.GradientColors.Count < 4 ? DefaultGradientColor : Context.GradientColors[3];
        set
        {
            while (Context.GradientColors.Count < 4)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[3] = value;
            UpdateControls();
        }
    }
    public Color GradientColor5
    {
        get => Context.GradientColors.Count < 5 ? DefaultGradientColor : Context.GradientColors[4];
        set
        {
            while (Context.GradientColors.Count < 5)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[4] = value;
            UpdateControls();
        }
    }
    public Color GradientColor6
    {
        get => Context.GradientColors.Count < 6 ? DefaultGradientColor : Context.GradientColors[5];
        set
        {
            while (Context.GradientColors.Count < 6)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[5] = value;
            UpdateControls();
        }
    }
    public Color GradientColor7
    {
        get => Context.GradientColors.Count < 7 ? DefaultGradientColor : Context.GradientColors[6];
        set
        {
            while (Context.GradientColors.Count < 7)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[6] = value;
            UpdateControls();
        }
    }
    public Color GradientColor8
    {
        get => Context.GradientColors.Count < 8 ? DefaultGradientColor : Context.GradientColors[7];
        set
        {
            while (Context.GradientColors.Count < 8)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[7] = value;
            UpdateControls();
        }
    }
    public Color GradientColor9
    {
        get => Context.GradientColors.Count < 9 ? DefaultGradientColor : Context.GradientColors[8];
        set
        {
            while (Context.GradientColors.Count < 9)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[8] = value;
            UpdateControls();
        }
    }
    public Color GradientColor10
    {
        get => Context.GradientColors.Count < 10 ? DefaultGradientColor : Context.GradientColors[9];
        set
        {
            while (Context.GradientColors.Count < 10)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[9] = value;
            UpdateControls();
        }
    }
    public Color GradientColor11
    {
        get => Context.GradientColors.Count < 11 ? DefaultGradientColor : Context.GradientColors[10];
        set
        {
            while (Context.GradientColors.Count < 11)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[10] = value;
            UpdateControls();
        }
    }
    public Color GradientColor12
    {
        get => Context.GradientColors.Count < 12 ? DefaultGradientColor : Context.GradientColors[11];
        set
        {
            while (Context.GradientColors.Count < 12)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[11] = value;
            UpdateControls();
        }
    }
    public Color GradientColor13
    {
        get => Context.GradientColors.Count < 13 ? DefaultGradientColor : Context.GradientColors[12];
        set
        {
            while (Context.GradientColors.Count < 13)
            {
                Context.GradientColors.Add(value);
            }
            Context.GradientColors[12] = value;
            UpdateControls();
        }
    }
    
    /// <summary>
    /// Changing the number of decimal places rescales every stored scaled quantity so that their
    /// float values stay the same where the new scale allows.
    /// </summary>
    public int DecimalPlaces
    {
        get => decimalPlaces;
        set
        {
            if (decimalPlaces == value)
            {
                return;
            }
            
            // Base is read before and after the field changes, and the ratio between the two
            // scales the fields.
            var lastBase = Base;
            decimalPlaces = value;
            if (lastBase < Base)
            {
                // Going from 0 to 2 places multiplies by 100, so value 5 becomes 500 and still
                // reads as 5.00.
                var multiplier = Base / lastBase;
                step *= multiplier;
                this.value *= multiplier;
                minValue *= multiplier;
                maxValue *= multiplier;
                defaultValue *= multiplier;
            }
            else
            {
                decimalPlaces = value;
                // Going from 2 to 0 places divides by 100 with truncation toward zero, so 1299
                // becomes 12 and the fraction is dropped; a step below 100 scaled units becomes 0.
                var multiplier = lastBase / Base;
                step /= multiplier;
                this.value /= multiplier;
                minValue /= multiplier;
                maxValue /= multiplier;
                defaultValue /= multiplier;
            }
            UpdateControls();
        }
    }

    /// <summary>
    /// Step as float, rounded to scaled units like Value: 0.05 at two places stores 5.
    /// </summary>
    public float Step
    {
        get => step / (float)Base;
        set
        {
            var basePlaces = Base;
            
            var newStep = (long)MathF.Round(value * basePlaces);
            if (step == newStep)
            {
                return;
            }

            step = newStep;
            UpdateControls();
        }
    }

    public int StepInt
    {
        get => (int)step / (int)Base;
        set
        {
            var basePlaces = (int)Base;
            
            var newStep = (long)value * basePlaces;
            if (step == newStep)
            {
                return;
            }

            step = newStep;
            UpdateControls();
        }
    }

    public long StepBase
    {
        get => step;
        set
        {
            if (step == value)
            {
                return;
            }
            
            step = value;
            UpdateControls();
        }
    }

    /// <summary>
    /// Turning the mode on or off sets decimalPlaces to 2 directly, without the rescaling that
    /// DecimalPlaces does, so the stored scaled numbers keep their raw values and are read under
    /// the new Base.
    /// </summary>
    public bool UsePercentage
    {
        get => usePercentage;
        set
        {
            if (usePercentage == value)
            {
                return;
            }

            usePercentage = value;
            decimalPlaces = 2;
            UpdateControls();
        }
    }
    
    /// <summary>
    /// Registers the static property-changed class handlers, creates the Context_ that holds the
    /// gradient colors, then resets the range to 0 to 100 with no decimal places.
    /// </summary>
    public DALDARELColorizedSlider()
    {
        ValueProperty.Changed.AddClassHandler<Control>(OnValueChanged);
        ValueIntProperty.Changed.AddClassHandler<Control>(OnValueIntChanged);
        ValueBaseProperty.Changed.AddClassHandler<Control>(OnValueBaseChanged);
        
        MinimumProperty.Changed.AddClassHandler<Control>(OnMinimumChanged);
        MinimumIntProperty.Changed.AddClassHandler<Control>(OnMinimumIntChanged);
        MinimumBaseProperty.Changed.AddClassHandler<Control>(OnMinimumBaseChanged);
        
        MaximumProperty.Changed.AddClassHandler<Control>(OnMaximumChanged);
        MaximumIntProperty.Changed.AddClassHandler<Control>(OnMaximumIntChanged);
        MaximumBaseProperty.Changed.AddClassHandler<Control>(OnMaximumBaseChanged);
        
        StepProperty.Changed.AddClassHandler<Control>(OnStepChanged);
        StepIntProperty.Changed.AddClassHandler<Control>(OnStepIntChanged);
        StepBaseProperty.Changed.AddClassHandler<Control>(OnStepBaseChanged);
        
        UsePercentageProperty.Changed.AddClassHandler<Control>(OnUsePercentageChanged);

        // Context must exist before UpdateControls runs, because UpdateControls and the color
        // properties read Context.GradientColors.
        Context = new Context_(this);

        InitializeComponent();
        
        decimalPlaces = 0;
        minValue = 0;
        maxValue = 100;
        value = 0;
        
        // Value and ValueInt writes are ignored until the constructor finishes.
        isValueChanging = true;
        InitializeComponent();
        UpdateControls();
        // Moves the thumb again whenever the control's bounds change, because its left offset
        // depends on the track width.
        this.GetObservable(BoundsProperty).Subscribe(value =>
        {
            UpdateThumbPosition();
        });
        isValueChanging = false;
    }

    /// <summary>
    /// Holds the gradient colors and the IsDisabled and InsertEnabled flags, which are raised
    /// through ReactiveUI.
    /// </summary>
    private Context_ Context { get; }

    /// <summary>
    /// Redraws from the fields: thumb position, thumb label, then the track gradient; every setter
    /// that changes state ends with this call.
    /// </summary>
    public void UpdateControls()
    {
        
        UpdateThumbPosition();
        
        thumbTextblock.Text = ValueText;
        
        // Requires the track's Background to be a LinearGradientBrush; its stops are replaced on
        // each call.
        var gradient = track.Background as LinearGradientBrush;
        gradient!.GradientStops.Clear();
        for (var i = 0; i < Context.GradientColors.Count; i++)
        {
            var color = Context.GradientColors[i];
            // Stops are spread evenly from offset 0 to 1: three colors sit at 0, 0.5 and 1.
            gradient.GradientStops.Add(new GradientStop(color, (float)i / (Context.GradientColors.Count - 1)));
        }

        // An empty color list gets two default colors, but no stops are added for them until the
        // next UpdateControls call.
        if (gradient.GradientStops.Count == 0)
        {
            Context.GradientColors.Add(DefaultGradientColor);
            Context.GradientColors.Add(DefaultGradientColor);
        }
    }

    /// <summary>
    /// Places the thumb's left edge at Value / (Maximum - Minimum) of the width left after the
    /// thumb. A track 220 wide with a 20-wide thumb, range 0 to 100 and Value 25 gives 200 * 25 /
    /// 100 = 50.
    /// </summary>
    public void UpdateThumbPosition()
    {
        // Skipped when the range is empty, which avoids dividing by zero.
        if (maxValue != minValue)
        {
            Canvas.SetLeft(thumb, (trackArea.Bounds.Width - thumb.Width) * Value / (Maximum - Minimum));
        }
    }

    /// <summary>
    /// The button handlers step through Increase or Decrease with isValueChanging set, so Value or
    /// ValueInt writes from ValueChanged handlers are dropped during the step.
    /// </summary>
    private void upButton_OnClick(object? sender, RoutedEventArgs args)
    {
        isValueChanging = true;
        Increase();
        isValueChanging = false;
    }

    private void downButton_OnClick(object? sender, RoutedEventArgs args)
    {
        isValueChanging = true;
        Decrease();
        isValueChanging = false;
    }

    /// <summary>
    /// Moves up to the next multiple of step, then clamps to maxValue.
    /// </summary>
    private void Increase()
    {
        // Adding step and then truncating to a multiple snaps values that are off the grid: with
        // step 5, 7 becomes 10 and 10 becomes 15. Division truncates toward zero, so a negative
        // value such as -7 becomes 0.
        var newValue = (value + step) / step * step;
        if (maxValue < newValue)
        {
            newValue = maxValue;
        }

        // When already at the bound, nothing is redrawn and no event is raised.
        if (newValue == value)
        {
            return;
        }
        
        value = newValue;
        UpdateControls();
        if (eventsEnabled)
        {
            RaiseEvent(new EventArgs(true)
            {
                RoutedEvent = ValueChangedEvent,
            });
        }
    }
    
    /// <summary>
    /// Moves down to a multiple of step, then clamps to minValue.
    /// </summary>
    private void Decrease()
    {
        // With step 5, 12 gives 7 / 5 * 5 = 5, and 10 also gives 5.
        var newValue = (value - step) / step * step;
        if (newValue < minValue)
        {
            newValue = minValue;
        }

        if (newValue == value)
        {
            return;
        }
        
        value = newValue;
        UpdateControls();
        if (eventsEnabled)
        {
            RaiseEvent(new EventArgs(true)
            {
                RoutedEvent = ValueChangedEvent,
            });
        }
    }
    
    /// <summary>
    /// Parses text into the value field, clamped to the range, and returns true only when the
    /// stored value changed. It neither redraws nor raises ValueChanged, so a caller has to do
    /// both.
    /// </summary>
    private bool SetValueFromText(string text)
    {
        if (decimalPlaces != 0)
        {
            float f32Value = 0;
            // With decimal places, parses a float using the current culture and rounds to scaled
            // units: "1.237" at two places gives 124.
            if (float.TryParse(text, out f32Value))
            {
                var basePlaces = Base;
                var newValue = (long)MathF.Round(f32Value * basePlaces);
                if (newValue < minValue)
                {
                    newValue = minValue;
                }
                if (maxValue < newValue)
                {
                    newValue = maxValue;
                }
                if (value == newValue)
                {
                    return false;
                }
                
                value = newValue;
                return true;
            }
        }
        else
        {
            int s32Value = 0;
            // With no decimal places only whole numbers parse; "1.5" fails and the method returns
            // false.
            if (int.TryParse(text, out s32Value))
            {
                var basePlaces = (int)Base;
                var newValue = (long)s32Value * basePlaces;
                if (newValue < minValue)
                {
                    newValue = minValue;
                }
                if (maxValue < newValue)
                {
                    newValue = maxValue;
                }
                if (value == newValue)
                {
                    return false;
                }
                
                value = newValue;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A left press either grabs the thumb where it is, or first jumps the value to the clicked
    /// point and then starts a drag.
    /// </summary>
    private void trackArea_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(trackArea).Properties.IsLeftButtonPressed)
        {
            return;
        }

        var mousePosInTrack = e.GetPosition(trackArea);

        if (!IsMouseOverThumb(mousePosInTrack))
        {
            // Centres the thumb on the cursor: with track 220, thumb 20 and x 110, the fraction is
            // (110 - 10) / 200 = 0.5.
            var percentage = (mousePosInTrack.X - thumb.Bounds.Width / 2) / (trackArea.Bounds.Width - thumb.Bounds.Width);
            MathUtils.PutToRange(ref percentage, 0, 1);
            // Silences ValueBase's own event, so that a single event is raised below with Finished
            // false.
            eventsEnabled = false;
            // Multiplies the fraction by the scaled range width: 0.5 of a 0 to 100 range gives 50.
            ValueBase = (long)Math.Round(percentage * (MaximumBase - MinimumBase));
            eventsEnabled = true;
            UpdateControls();
            
            // eventsEnabled was set back to true just above, so this event is raised and marks an
            // unfinished change.
            if (eventsEnabled)
            {
                RaiseEvent(new EventArgs(false)
                {
                    RoutedEvent = ValueChangedEvent,
                });
            }
        }
        
        thumbCaptured = true;
        // The offset is taken after the jump has moved the thumb, so the drag keeps the cursor at
        // the same spot on the thumb.
        offsetX = mousePosInTrack.X - Canvas.GetLeft(thumb);
    }

    /// <summary>
    /// A drag step needs the left button held and a capture from PointerPressed.
    /// </summary>
    private void trackArea_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (!e.GetCurrentPoint(trackArea).Properties.IsLeftButtonPressed)
        {
            return;
        }
        if (!thumbCaptured)
        {
            return;
        }
        
        var mousePosInTrack = e.GetPosition(trackArea);

        // Subtracting offsetX gives where the thumb's left edge should be, as a fraction of the
        // free track width, clamped to 0..1.
        var percentage = (mousePosInTrack.X - offsetX) / (trackArea.Bounds.Width - thumb.Bounds.Width);
        if (percentage < 0)
        {
            percentage = 0;
        }
        MathUtils.PutToRange(ref percentage, 0, 1);
        eventsEnabled = false;
        ValueBase = (long)Math.Round(percentage * (MaximumBase - MinimumBase));
        eventsEnabled = true;
        UpdateControls();
        
        if (eventsEnabled)
        {
            // Intermediate drag positions report Finished false.
            RaiseEvent(new EventArgs(false)
            {
                RoutedEvent = ValueChangedEvent,
            });
        }
    }

    /// <summary>
    /// Release sets the final position; unlike PointerMoved it does not check the left button,
    /// because that button is no longer pressed on release.
    /// </summary>
    private void trackArea_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (!thumbCaptured)
        {
            return;
        }

        var mousePosInTrack = e.GetPosition(trackArea);
        
        var percentage = (mousePosInTrack.X - offsetX) / (trackArea.Bounds.Width - thumb.Bounds.Width);
        if (percentage < 0)
        {
            percentage = 0;
        }
        MathUtils.PutToRange(ref percentage, 0, 1);
        eventsEnabled = false;
        ValueBase = (long)Math.Round(percentage * (MaximumBase - MinimumBase));
        eventsEnabled = true;
        UpdateControls();
        
        if (eventsEnabled)
        {
            // The release reports Finished true, closing the series of Finished false events from
            // the drag.
            RaiseEvent(new EventArgs(true)
            {
                RoutedEvent = ValueChangedEvent,
            });
        }
        
        // Clearing the capture stops later moves from dragging until there is a new press.
        offsetX = 0;
        thumbCaptured = false;
    }

    /// <summary>
    /// Hit test in track coordinates against the thumb's Canvas position and its Width and Height.
    /// </summary>
    private bool IsMouseOverThumb(Point mousePosition)
    {
        var left = Canvas.GetLeft(thumb);
        var top = Canvas.GetTop(thumb);
        return
            left <= mousePosition.X && mousePosition.X <= left + thumb.Width &&
            top <= mousePosition.Y && mousePosition.Y <= top + thumb.Height
        ;
    }

    private void track_PointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        // Scrolling down steps down and scrolling up steps up; a zero vertical delta does nothing.
        if (e.Delta.Y < 0)
        {
            isValueChanging = true;
            Decrease();
            isValueChanging = false;
        }
        else if (0 < e.Delta.Y)
        {
            isValueChanging = true;
            Increase();
            isValueChanging = false;
        }
    }

    /// <summary>
    /// ReactiveUI object that holds the gradient color list and two computed flags, and raises
    /// PropertyChanged for each flag when its source changes.
    /// </summary>
    private class Context_ : ReactiveObject
    {
        private DALDARELColorizedSlider slider;
        /// <summary>
        /// Shared backing list for GradientColor1 to GradientColor13 and for the stops built in
        /// UpdateControls.
        /// </summary>
        private AvaloniaList<Color> gradientColors = new();
        
        public Context_(DALDARELColorizedSlider slider)
        {
            this.slider = slider;
            
            // Builds the expression x => x.slider.IsEnabled through reflection; each change of it
            // raises PropertyChanged for IsDisabled.
            var param1 = Expression.Parameter(typeof(Context_), "x");
            this.WhenAnyValue(Expression.Lambda<Func<Context_, bool>>(
                Expression.Property(
                    Expression.Field(param1, typeof(Context_).GetField("slider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)),
                    typeof(InputElement).GetMethod("get_IsEnabled", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)),
                param1
            )).Subscribe(x => this.RaisePropertyChanged(nameof(IsDisabled)));
            // Builds x => x.GradientColors.Count the same way, raising PropertyChanged for
            // InsertEnabled whenever the number of colors changes.
            var param2 = Expression.Parameter(typeof(Context_), "x");
            this.WhenAnyValue(Expression.Lambda<Func<Context_, int>>(
                Expression.Property(
                    Expression.Property(
                        param2,
                        typeof(Context_).GetMethod("get_GradientColors", new System.Type[]{})),
                    typeof(AvaloniaList<Color>).GetMethod("get_Count", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)),
                param2
            )).Subscribe(x => this.RaisePropertyChanged(nameof(InsertEnabled)));
        }

        public AvaloniaList<Color> GradientColors => gradientColors;

        /// <summary>
        /// True while the list holds fewer than three gradient colors.
        /// </summary>
        public bool InsertEnabled => gradientColors.Count < 3;

        public bool IsDisabled => !slider.IsEnabled;
    }

    /// <summary>
    /// Routed event arguments for ValueChanged: Finished is false for drag moves and press jumps,
    /// and true for setter, button, wheel and release changes.
    /// </summary>
    public class EventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The parameterless form reports an unfinished change.
        /// </summary>
        public EventArgs()
        {
            Finished = false;
        }

        public EventArgs(bool finished)
        {
            Finished = finished;
        }

        public bool Finished { get; }
    }
}
