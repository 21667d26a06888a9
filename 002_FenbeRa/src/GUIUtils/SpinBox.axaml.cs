/*
 * Provides a numeric up-down input that stores its number as a scaled long, meaning the shown
 * value times 10 to the power DecimalPlaces. It exposes that number, plus its minimum, maximum,
 * step and default, through float, int and raw long views. Values set on the registered Avalonia
 * properties reach the private fields through static class handlers that call the matching CLR
 * setters. Each setter rescales the value, stores it and calls UpdateControls, which rewrites the
 * text box from ValueText. User input comes from key releases, the up and down buttons, the mouse
 * wheel and the context menu, and each path raises the bubbling ValueChanged event. The key,
 * button and wheel paths raise it only when the stored number actually changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace FenbeRa.GUIUtils; 


public partial class SpinBox : UserControl
{
	/// <summary>
	/// While true, the Value and ValueInt setters return without storing, which also drops writes
	/// that the class handlers forward from ValueProperty and ValueIntProperty; the other setters
	/// ignore it.
	/// </summary>
	bool isValueChanging;

	/// <summary>
	/// Registers the forwarding class handlers, loads the markup, fills the text box once and
	/// starts watching Bounds for layout.
	/// </summary>
	public SpinBox()
	{
		// Each handler copies a registered property's new value into the field through the CLR
		// setter; nothing copies field changes back into these properties, so
		// GetValue(ValueProperty) can differ from Value after user input.
		ValueProperty.Changed.AddClassHandler<SpinBox>(OnValueChanged);
		ValueIntProperty.Changed.AddClassHandler<SpinBox>(OnValueIntChanged);
		ValueBaseProperty.Changed.AddClassHandler<SpinBox>(OnValueBaseChanged);
		MinimumProperty.Changed.AddClassHandler<SpinBox>(OnMinimumChanged);
		MinimumIntProperty.Changed.AddClassHandler<SpinBox>(OnMinimumIntChanged);
		MinimumBaseProperty.Changed.AddClassHandler<SpinBox>(OnMinimumBaseChanged);
		MaximumProperty.Changed.AddClassHandler<SpinBox>(OnMaximumChanged);
		MaximumIntProperty.Changed.AddClassHandler<SpinBox>(OnMaximumIntChanged);
		MaximumBaseProperty.Changed.AddClassHandler<SpinBox>(OnMaximumBaseChanged);
		StepProperty.Changed.AddClassHandler<SpinBox>(OnStepChanged);
		StepIntProperty.Changed.AddClassHandler<SpinBox>(OnStepIntChanged);
		StepBaseProperty.Changed.AddClassHandler<SpinBox>(OnStepBaseChanged);

		// Must run before UpdateControls, which writes to textBox and dereferences it with the
		// null-forgiving operator.
		this.InitializeComponent();

		isValueChanging = true; 

		this.UpdateControls();

		this.PropertyChanged += SpinBox_PropertyChanged;

		isValueChanging = false;
	}

	/// <summary>
	/// Raised by the key, button, wheel and context menu paths; the CLR setters never raise it, so
	/// programmatic changes only refresh the text.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> ValueChangedEvent = RoutedEvent.Register<SpinBox, RoutedEventArgs>(nameof(ValueChanged), RoutingStrategies.Bubble);

	public event EventHandler<RoutedEventArgs> ValueChanged
	{
		add => AddHandler(ValueChangedEvent, value);
		remove => RemoveHandler(ValueChangedEvent, value);
	}

	/// <summary>
	/// Each quantity has three registered views: float (raw divided by Base), int (raw
	/// integer-divided by Base) and long (the raw stored number).
	/// </summary>
	public static readonly AvaloniaProperty<float> ValueProperty = AvaloniaProperty.Register<SpinBox, float>(nameof(Value));
	public static readonly AvaloniaProperty<int> ValueIntProperty = AvaloniaProperty.Register<SpinBox, int>(nameof(ValueInt));
	public static readonly AvaloniaProperty<long> ValueBaseProperty = AvaloniaProperty.Register<SpinBox, long>(nameof(ValueBase));

	public static readonly AvaloniaProperty<float> MinimumProperty = AvaloniaProperty.Register<SpinBox, float>(nameof(Minimum));
	public static readonly AvaloniaProperty<int> MinimumIntProperty = AvaloniaProperty.Register<SpinBox, int>(nameof(MinimumInt));
	public static readonly AvaloniaProperty<long> MinimumBaseProperty = AvaloniaProperty.Register<SpinBox, long>(nameof(MinimumBase));
	public static readonly AvaloniaProperty<float> MaximumProperty = AvaloniaProperty.Register<SpinBox, float>(nameof(Maximum));
	public static readonly AvaloniaProperty<int> MaximumIntProperty = AvaloniaProperty.Register<SpinBox, int>(nameof(MaximumInt));
	public static readonly AvaloniaProperty<long> MaximumBaseProperty = AvaloniaProperty.Register<SpinBox, long>(nameof(MaximumBase));

	public static readonly AvaloniaProperty<float> StepProperty = AvaloniaProperty.Register<SpinBox, float>(nameof(Step));
	public static readonly AvaloniaProperty<int> StepIntProperty = AvaloniaProperty.Register<SpinBox, int>(nameof(StepInt));
	public static readonly AvaloniaProperty<long> StepBaseProperty = AvaloniaProperty.Register<SpinBox, long>(nameof(StepBase));

	/// <summary>
	/// All twelve handlers share this shape: unbox the new value to the property's own type and
	/// pass it to the CLR setter, which applies the scaling and refreshes the text.
	/// </summary>
	static void OnValueChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.Value = (float)e.NewValue!;
	}
	static void OnValueIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.ValueInt = (int)e.NewValue!;
	}
	static void OnValueBaseChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.ValueBase = (long)e.NewValue!;
	}
	static void OnMinimumChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.Minimum = (float)e.NewValue!;
	}
	static void OnMinimumIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.MinimumInt = (int)e.NewValue!;
	}
	static void OnMinimumBaseChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.MinimumBase = (long)e.NewValue!;
	}
	static void OnMaximumChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.Maximum = (float)e.NewValue!;
	}
	static void OnMaximumIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.MaximumInt = (int)e.NewValue!;
	}
	static void OnMaximumBaseChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.MaximumBase = (long)e.NewValue!;
	}
	static void OnStepChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.Step = (float)e.NewValue!;
	}
	static void OnStepIntChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.StepInt = (int)e.NewValue!;
	}
	static void OnStepBaseChanged(Control element, AvaloniaPropertyChangedEventArgs e)
	{
		SpinBox v = (e.Sender as SpinBox)!;
		v.StepBase = (long)e.NewValue!;
	}

	/// <summary>
	/// Formats the raw number as fixed-point text with exactly DecimalPlaces digits after a dot,
	/// using integer arithmetic only.
	/// </summary>
	public string ValueText
	{
		get
		{
			if (decimalPlaces == 0)
			{
				return value.ToString() ?? string.Empty;
			}

			else if (0 <= value)
			{

				long numerator = this.Base;

				// With DecimalPlaces 2 (Base 100) and value 1234: remainder 34 and integer part
				// 12, giving "12.".
				long remainder = value % numerator;
				string text = ((value - remainder) / numerator).ToString() + ".";


				long denominator = this.Base;
				for (int i = 0; i < decimalPlaces; i++)
				{
					// Extracts one fractional digit per pass from the top: for remainder 34 the
					// first pass gives (34 - 4) / 10 = 3 and the second (4 - 0) / 1 = 4, so the
					// text ends "12.34".
					text += (((remainder % denominator) - (remainder % (denominator / 10))) / (denominator / 10)).ToString();
					denominator /= 10;
				}
				return text;
			}
			else
			{
				// Negative numbers are formatted from their magnitude with a leading minus, so
				// value -5 with Base 100 yields "-0.05" and the sign survives a zero integer part.
				long numerator = this.Base;

				long remainder = -value % numerator;
				string text = "-" + ((((-value) - remainder) / numerator)).ToString() + ".";


				long denominator = numerator;
				for (int i = 0; i < decimalPlaces; i++)
				{
					text += (((remainder % denominator) - (remainder % (denominator / 10))) / (denominator / 10)).ToString();
					denominator /= 10;
				}
				return text;
			}
		}
	}

	/// <summary>
	/// Raw stored number in units of 1/Base; every view of the value reads and writes this field.
	/// </summary>
	long value = 0;
	public float Value
	{
		get => (float)value / (float)this.Base;
		set
		{
			if (isValueChanging)
				return;

			var numerator = this.Base;
			// Rounds to the nearest unit: with DecimalPlaces 2, setting 1.5 stores 150.
			var newValue = (long)MathF.Round(value * numerator);
			if (this.value == newValue)
				return;

			this.value = newValue;
			this.UpdateControls();
		}
	}

	public int ValueInt
	{
		// Both sides are cast to int before dividing, so the fraction is truncated toward zero:
		// raw 150 with Base 100 reads as 1.
		get => (int)value / (int)this.Base;
		set
		{
			if (isValueChanging)
				return;

			var numerator = (int)this.Base;
			// Multiplies in long: ValueInt 3 with Base 100 stores 300.
			var newValue = (long)value * numerator;
			if (this.value == newValue)
				return;

			this.value = newValue;
			this.UpdateControls();
		}
	}
	/// <summary>
	/// Writes the raw number directly, with no scaling and no check of isValueChanging.
	/// </summary>
	public long ValueBase
	{
		get => value;
		set
		{
			if (this.value == value)
				return;

			this.value = value;
			this.UpdateControls();
		}
	}

	/// <summary>
	/// long.MinValue stands for no lower bound; only Decrease and text entry clamp against it, so
	/// setting a minimum does not move the current value.
	/// </summary>
	long minValue = long.MinValue;
	public float Minimum
	{
		get => (float)minValue / (float)this.Base;
		set
		{
			var numerator = this.Base;
			var newValue = (long)MathF.Round(value * numerator);
			if (minValue == newValue)
				return;

			minValue = newValue;
			this.UpdateControls();
		}
	}

	public int MinimumInt
	{
		get => (int)minValue / (int)this.Base;
		set
		{
			var numerator = (int)this.Base;
			var newValue = (long)value * numerator;
			if (minValue == newValue)
				return;

			minValue = newValue;
			this.UpdateControls();
		}
	}
	public long MinimumBase
	{
		get => minValue;
		set
		{
			if (minValue == value)
				return;

			minValue = value;
			this.UpdateControls();
		}
	}

	/// <summary>
	/// long.MaxValue stands for no upper bound; only Increase and text entry clamp against it.
	/// </summary>
	long maxValue = long.MaxValue;
	public float Maximum
	{
		get => (float)maxValue / (float)this.Base;
		set
		{
			var numerator = (float)this.Base;
			var newValue = (long)MathF.Round(value * numerator);
			if (maxValue == newValue)
				return;

			maxValue = newValue;
			this.UpdateControls();
		}
	}

	public int MaximumInt
	{
		get => (int)maxValue / (int)this.Base;
		set
		{
			var numerator = (int)this.Base;
			var newValue = (long)value * numerator;
			if (maxValue == newValue)
				return;

			maxValue = newValue;
			this.UpdateControls();
		}
	}
	public long MaximumBase
	{
		get => maxValue;
		set
		{
			if (maxValue == value)
				return;

			maxValue = value;
			this.UpdateControls();
		}
	}

	/// <summary>
	/// Raw number restored by the context menu; unlike the others it has no registered Avalonia
	/// property, only these CLR views.
	/// </summary>
	long defaultValue = 0;
	public float DefaultValue
	{
		get => (float)defaultValue / (float)this.Base;
		set
		{
			var numerator = this.Base;
			var newValue = (long)MathF.Round(value * numerator);
			if (defaultValue == newValue)
				return;

			defaultValue = newValue;
			this.UpdateControls();
		}
	}

	public int DefaultValueInt
	{
		get => (int)defaultValue / (int)this.Base;
		set
		{
			var numerator = (int)this.Base;
			var newValue = (long)value * numerator;
			if (defaultValue == newValue)
				return;

			defaultValue = newValue;
			this.UpdateControls();
		}
	}
	public long DefaultValueBase
	{
		get => defaultValue;
		set
		{
			if (defaultValue == value)
				return;

			defaultValue = value;
			this.UpdateControls();
		}
	}

	/// <summary>
	/// Scale factor 10^decimalPlaces, recomputed on every read: 0 places gives 1, 3 gives 1000, and
	/// a negative count also gives 1; 10^18 is the largest power of ten a long holds.
	/// </summary>
	public long Base
	{
		get
		{
			long value = 1;

			for (int i = 0; i < decimalPlaces; i++)
			{
				value *= 10;
			}

			return value;
		}
	}

	private int decimalPlaces = 0;
	/// <summary>
	/// Changing the place count rescales every stored raw number by the ratio of old to new Base,
	/// so the shown quantities stay the same where the new precision allows.
	/// </summary>
	public int DecimalPlaces
	{
		get => decimalPlaces;
		set
		{
			if (decimalPlaces == value)
				return;

			var prevBase = this.Base;
			decimalPlaces = value;

			if (prevBase < this.Base)
			{
				// Going from 1 to 3 places gives ratio 100, turning raw 15 (1.5) into 1500; the
				// no-bound extremes are kept as they are instead of being multiplied.
				var ratio = this.Base / prevBase;

				step *= ratio;
				this.value *= ratio;
				maxValue = maxValue == long.MaxValue ? maxValue : maxValue * ratio;
				minValue = minValue == long.MinValue ? minValue : minValue * ratio;
				defaultValue *= ratio;
			}
			else
			{
				this.decimalPlaces = value;

				// Going down divides with truncation toward zero, so digits below the new unit are
				// lost: from 1 to 0 places, raw 17 (1.7) becomes 1. The bound fields are divided
				// here too.
				var ratio = prevBase / this.Base;

				step /= ratio;
				this.value /= ratio;
				maxValue /= ratio;
				minValue /= ratio;
				defaultValue /= ratio;
			}

			this.UpdateControls();
		}
	}

	/// <summary>
	/// Raw step size; Increase and Decrease use it both as the increment and as the divisor that
	/// snaps to its multiples.
	/// </summary>
	long step = 1;
	public float Step
	{
		get => (float)step / (float)this.Base;
		set
		{
			var numerator = this.Base;
			var newValue = (long)MathF.Round(value * numerator);
			if (step == newValue)
				return;

			step = newValue;
			this.UpdateControls();
		}
	}

	public int StepInt
	{
		get => (int)step / (int)this.Base;
		set
		{
			var numerator = (int)this.Base;
			var newValue = (long)value * numerator;
			if (step == newValue)
				return;

			step = newValue;
			this.UpdateControls();
		}
	}
	public long StepBase
	{
		get => step;
		set
		{
			if (step == value)
				return;

			step = value;
			this.UpdateControls();
		}
	}

	/// <summary>
	/// Private layout sizes, recomputed whenever Bounds changes.
	/// </summary>
	static readonly StyledProperty<double> ButtonUpDownWidthProperty
		= AvaloniaProperty.Register<SpinBox, double>(nameof(ButtonUpDownWidth));
	double ButtonUpDownWidth
	{
		get => GetValue<double>(ButtonUpDownWidthProperty);
		set => SetValue(ButtonUpDownWidthProperty, value);
	}
	static readonly StyledProperty<double> TextboxWidthProperty
		= AvaloniaProperty.Register<SpinBox, double>(nameof(TextboxWidth));
	double TextboxWidth
	{
		get => GetValue(TextboxWidthProperty);
		set => SetValue(TextboxWidthProperty, value);
	}
	static readonly StyledProperty<double> ButtonUpDownHeightProperty
		= AvaloniaProperty.Register<SpinBox, double>(nameof(ButtonUpDownHeight));
	double ButtonUpDownHeight
	{
		get => GetValue(ButtonUpDownHeightProperty);
		set => SetValue(ButtonUpDownHeightProperty, value);
	}
	static readonly StyledProperty<double> ImageSizeProperty
		= AvaloniaProperty.Register<SpinBox, double>(nameof(ImageSize));
	double ImageSize
	{
		get => GetValue(ImageSizeProperty);
		set => SetValue(ImageSizeProperty, value);
	}

	private void SpinBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.Property == BoundsProperty)
		{
			double width = this.Bounds.Width;
			double height = this.Bounds.Height;

			// With a height of 30: button width 24, button height 15, image size 10, and the text
			// box gets the total width minus 24.
			this.ButtonUpDownWidth = (int)((float)height * 0.8f);
			this.ButtonUpDownHeight = height / 2.0;
			this.TextboxWidth = width - this.ButtonUpDownWidth;
			this.ImageSize = height / 3.0;

			this.upButton!.Height = height / 2.0;
			this.downButton!.Height = height / 2.0;
		}

	}

	/// <summary>
	/// Resets the number to the default, refreshes the text, raises ValueChanged even if the number
	/// was already the default, and moves focus back to the text box.
	/// </summary>
	private void contextMenu_GotFocus(object? sender, GotFocusEventArgs e)
	{
		this.isValueChanging = true;
		this.value = this.defaultValue;
		this.UpdateControls();
		this.RaiseEvent(new RoutedEventArgs() { RoutedEvent = SpinBox.ValueChangedEvent });
		this.isValueChanging = false;
		this.textBox!.Focus();
	}

	/// <summary>
	/// Only writes the text; it never reads the text back or clamps the value.
	/// </summary>
	public void UpdateControls()
	{
		this.textBox!.Text = this.ValueText;
	}

	/// <summary>
	/// Rewrites the text from the stored number when editing ends, replacing text that failed to
	/// parse or whose value was clamped while typing.
	/// </summary>
	private void textBox_LostFocus(object? sender, RoutedEventArgs e)
	{
		this.isValueChanging = true;
		this.UpdateControls();
		this.isValueChanging = false;
	}

	/// <summary>
	/// Parses on every key release so the stored number follows the typing; the text stays as typed
	/// until focus is lost.
	/// </summary>
	private void textBox_KeyUp(object? sender, KeyEventArgs e)
	{
		this.isValueChanging = true;
		if (this.SetValueFromText(this.textBox!.Text!))
		{
			this.RaiseEvent(new RoutedEventArgs() { RoutedEvent = SpinBox.ValueChangedEvent });
		}
		this.isValueChanging = false;
	}

	private void upButton_OnClick(object? sender, RoutedEventArgs args)
	{
		this.isValueChanging = true;
		this.Increase();
		this.isValueChanging = false;
	}
	private void downButton_OnClick(object? sender, RoutedEventArgs args)
	{
		this.isValueChanging = true;
		this.Decrease();
		this.isValueChanging = false;
	}

	private void Increase()
	{
		// Steps up to the next multiple of step, truncating toward zero: with step 5, 7 gives 12 /
		// 5 * 5 = 10, 10 gives 15, and -7 gives 0.
		var newValue = (this.value + step) / step * step;
		if (maxValue < newValue)
			newValue = maxValue;
		// No event when the number is unchanged, for example when already at the maximum.
		if (newValue == this.value)
			return;

		this.value = newValue;
		this.UpdateControls();
		this.RaiseEvent(new RoutedEventArgs() { RoutedEvent = SpinBox.ValueChangedEvent });
	}
	private void Decrease()
	{
		// Steps down the same way: with step 5, 12 gives 7 / 5 * 5 = 5, 7 gives 0, and -3 gives -8
		// / 5 * 5 = -5.
		var newValue = (this.value - step) / step * step;
		if (newValue < minValue)
			newValue = minValue;
		if (newValue == this.value)
			return;

		this.value = newValue;
		this.UpdateControls();
		this.RaiseEvent(new RoutedEventArgs() { RoutedEvent = SpinBox.ValueChangedEvent });
	}

	/// <summary>
	/// Returns true only when parsing succeeds and the clamped result differs from the stored
	/// number; on a parse failure the stored number is left unchanged.
	/// </summary>
	private bool SetValueFromText(string text)
	{
		if (decimalPlaces != 0)
		{
			float fvalue = 0;
			// Parses with float.TryParse's current-culture rules, then rounds to the nearest unit:
			// "1.5" with 2 places stores 150.
			if (float.TryParse(text, out fvalue))
			{
				long numerator = this.Base;
				var nvalue = (long)MathF.Round(fvalue * numerator);

				if (nvalue < this.minValue)
					nvalue = this.minValue;
				if (this.maxValue < nvalue)
					nvalue = this.maxValue;

				if (this.value == nvalue)
					return false;
				this.value = nvalue;
				return true;
			}
		}
		else
		{
			// With no decimal places Base is 1, so the parsed integer is stored as is; text with a
			// fraction fails int.TryParse here and changes nothing.
			int fvalue = 0;
			if (int.TryParse(text, out fvalue))
			{
				long numerator = (int)this.Base;
				var nvalue = (long)fvalue * (long)numerator;

				if (nvalue < this.minValue)
					nvalue = this.minValue;
				if (this.maxValue < nvalue)
					nvalue = this.maxValue;

				if (this.value == nvalue)
					return false;
				this.value = nvalue;
				return true;
			}
		}
		return false;
	}

	private void textBox_PointerWheelChanged(object? sender, PointerWheelEventArgs e)
	{
		// Scrolling down steps down and scrolling up steps up, one step per event whatever the
		// delta size; a zero vertical delta does nothing.
		if (e.Delta.Y < 0)
		{
			this.isValueChanging = true;
			this.Decrease();
			this.isValueChanging = false;
		}
		else if (0 < e.Delta.Y)
		{
			this.isValueChanging = true;
			this.Increase();
			this.isValueChanging = false;
		}

	}
}
