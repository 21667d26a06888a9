/*
 * A modal dialog for editing one number in a numeric up-down, set up by one of three constructors:
 * a plain 0–100 integer prompt, an explicit decimal range with a format string, or a range copied
 * from an LSSColorizedSlider. On OK, the value is written straight back to the slider or, with no
 * slider, raised through the int or double events along with the optional target object.
 * ShowDialogCentered opens it modally over its owner.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.GUIUtils;

namespace LSS.GUI.Tools;

public partial class EditNumberDialog : Window
{
    public delegate void IntValueConfirmedEventHandler(int value);

    public delegate void TargetIntValueConfirmedEventHandler(int value, object target);

    public delegate void DoubleValueConfirmedEventHandler(double value);

    public delegate void TargetDoubleValueConfirmedEventHandler(double value, object target);

    private LSSColorizedSlider slider;
    /// <summary>
    /// Handed back unchanged as the second argument of the Target* events.
    /// </summary>
    private object target;
    /// <summary>
    /// Picks the double or the int events in okButton_OnClick; only the first constructor leaves it
    /// false.
    /// </summary>
    private bool useDoubleValue;

    public EditNumberDialog(object target = null)
    {
        var value = 50;
        ShowInTaskbar = false;
        InitializeComponent();
        titleTextBlock.Content = "Value";
        valueNumberUpDown.Minimum = 0;
        valueNumberUpDown.Maximum = 100;
        valueNumberUpDown.Value = value;
        this.target = target;
    }

    public EditNumberDialog(string title, decimal value, decimal minimum, decimal maximum, string formatString,
        object target = null)
    {
        ShowInTaskbar = false;
        InitializeComponent();
        titleTextBlock.Content = title;
        valueNumberUpDown.FormatString = formatString;
        valueNumberUpDown.Minimum = minimum;
        valueNumberUpDown.Maximum = maximum;
        valueNumberUpDown.Value = value;
        this.target = target;
        useDoubleValue = true;
    }

    public EditNumberDialog(string title, LSSColorizedSlider slider, bool useDoubleValue, object target = null)
    {
        ShowInTaskbar = false;
        this.useDoubleValue = useDoubleValue;
        this.slider = slider;
        InitializeComponent();
        titleTextBlock.Content = title;
        if (slider.UsePercentage)
        {
            // Percentage sliders are edited as whole percents: a slider value of 0.25 shows as 25,
            // and okButton_OnClick divides by 100 to store it back.
            valueNumberUpDown.FormatString = "0";
            valueNumberUpDown.Minimum = (decimal)(slider.Minimum * 100f);
            valueNumberUpDown.Maximum = (decimal)(slider.Maximum * 100f);
            valueNumberUpDown.Value = (decimal)(slider.Value * 100f);
        }
        else if (slider.DecimalPlaces == 0)
        {
            valueNumberUpDown.FormatString = "0";
            valueNumberUpDown.Minimum = (decimal)slider.Minimum;
            valueNumberUpDown.Maximum = (decimal)slider.Maximum;
            valueNumberUpDown.Value = (decimal)slider.Value;
        }
        else
        {
            // One zero per decimal place, so DecimalPlaces 2 gives "0.00".
            var formatString = "0.";
            for (var i = 0; i < slider.DecimalPlaces; i++) formatString += "0";

            valueNumberUpDown.FormatString = formatString;
            valueNumberUpDown.Minimum = (decimal)slider.Minimum;
            valueNumberUpDown.Maximum = (decimal)slider.Maximum;
            valueNumberUpDown.Value = (decimal)slider.Value;
        }

        this.target = target;
        useDoubleValue = true;
    }

    public event IntValueConfirmedEventHandler IntValueConfirmed;

    public event TargetIntValueConfirmedEventHandler TargetIntValueConfirmed;

    public event DoubleValueConfirmedEventHandler DoubleValueConfirmed;

    public event TargetDoubleValueConfirmedEventHandler TargetDoubleValueConfirmed;

    public Task ShowDialogCentered(Window owner)
    {
        WindowStartupLocation = WindowStartupLocation.Manual;
        // Centering runs on Opened so that Bounds reflects the dialog's laid-out size; Manual
        // keeps the platform from choosing the position itself.
        Opened += (sender, e) => { CenterToOwner(owner); };
        return ShowDialog(owner);
    }

    private void CenterToOwner(Window owner)
    {
        // Bounds are in device-independent units while PointToScreen and Position use pixels, so
        // both sizes are scaled by the owner's factor: an 800×600 owner at 1.5 is 1200×900, a
        // 200×100 dialog is 300×150, giving x = owner left + 450.
        var scale = owner.RenderScaling;

        var ownerTopLeft = owner.PointToScreen(new Avalonia.Point(0, 0));

        var thisW = Bounds.Width * scale;
        var thisH = Bounds.Height * scale;

        var ownerW = owner.Bounds.Width * scale;
        var ownerH = owner.Bounds.Height * scale;

        var x = ownerTopLeft.X + (ownerW - thisW) / 2.0;
        var y = ownerTopLeft.Y + (ownerH - thisH) / 2.0;

        // Clamp to the screen's working area to prevent off-screen placement
        var screen = owner.Screens.ScreenFromWindow(owner) ?? owner.Screens.Primary;
        if (screen != null)
        {
            var wa = screen.WorkingArea;
            x = Math.Clamp(x, wa.X, wa.X + wa.Width - thisW);
            y = Math.Clamp(y, wa.Y, wa.Y + wa.Height - thisH);
        }

        Position = new Avalonia.PixelPoint((int)Math.Round(x), (int)Math.Round(y));
    }

    private void okButton_OnClick(object sender, RoutedEventArgs args)
    {
        // A cleared field leaves Value null; the dialog then closes without changing the slider or
        // raising any event.
        if (valueNumberUpDown.Value != null)
        {
            // With a slider, the value goes directly into it and no events fire, whatever
            // useDoubleValue holds.
            if (slider != null)
            {
                if (slider.UsePercentage)
                    slider.Value = (float)valueNumberUpDown.Value / 100.0f;
                else
                    slider.Value = (float)valueNumberUpDown.Value;
            }
            else if (useDoubleValue)
            {
                if (DoubleValueConfirmed != null)
                    DoubleValueConfirmed((double)valueNumberUpDown.Value);

                if (TargetDoubleValueConfirmed != null)
                    TargetDoubleValueConfirmed((double)valueNumberUpDown.Value, target);
            }
            else
            {
                // The decimal-to-int cast truncates toward zero, so 7.9 becomes 7.
                if (IntValueConfirmed != null)
                    IntValueConfirmed((int)valueNumberUpDown.Value);

                if (TargetIntValueConfirmed != null)
                    TargetIntValueConfirmed((int)valueNumberUpDown.Value, target);
            }
        }

        Close();
    }

    private void cancelButton_OnClick(object sender, RoutedEventArgs args)
    {
        // Closes without touching the slider or raising events.
        Close();
    }
}
