using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace FenbeRa.GUIUtils;

public partial class RgbwaColorPickerDialog : Window, System.ComponentModel.INotifyPropertyChanged
{
    private void UpdateAdjustmentColors()
    {
        // Alpha applies only while the extra channel is enabled; otherwise swatches are fully
        // opaque.
        var baseA = EnableChannelA ? alpha : (byte)255;

        // Offsets are clamped, so near the ends neighbouring swatches can match; with _val 0.9, v3
        // and v4 are both 1.0.
        double v1 = Math.Clamp(_val - 0.25, 0.0, 1.0);
        double v2 = Math.Clamp(_val - 0.12, 0.0, 1.0);
        double v3 = Math.Clamp(_val + 0.12, 0.0, 1.0);
        double v4 = Math.Clamp(_val + 0.25, 0.0, 1.0);

        HsvToRgb(hue, saturation, v1, out byte r1, out byte g1, out byte b1);
        HsvToRgb(hue, saturation, v2, out byte r2, out byte g2, out byte b2);
        HsvToRgb(hue, saturation, v3, out byte r3, out byte g3, out byte b3);
        HsvToRgb(hue, saturation, v4, out byte r4, out byte g4, out byte b4);

        AdjustColor1 = Avalonia.Media.Color.FromArgb(baseA, r1, g1, b1);
        AdjustColor2 = Avalonia.Media.Color.FromArgb(baseA, r2, g2, b2);
        AdjustColor3 = Avalonia.Media.Color.FromArgb(baseA, r3, g3, b3);
        AdjustColor4 = Avalonia.Media.Color.FromArgb(baseA, r4, g4, b4);

        this.FindResource("CenterPreviewBrush");
        // The preview takes the stored red, green and blue, not the HSV fields.
        var centerColor = Avalonia.Media.Color.FromArgb(EnableChannelA ? alpha : (byte)255, red, green, blue);
        CenterPreviewBrush = new Avalonia.Media.SolidColorBrush(centerColor, 1.0);
    }

    /// <summary>
    /// Only brightness changes; alpha is carried over unchanged.
    /// </summary>
    private static Avalonia.Media.Color AdjustValue(Avalonia.Media.Color color, double delta)
    {
        RgbToHsv(color.R, color.G, color.B, out double hue, out double sat, out double val);
        val = Math.Clamp(val + delta, 0.0, 1.0);
        HsvToRgb(hue, sat, val, out byte r, out byte g, out byte b);
        return Avalonia.Media.Color.FromArgb(color.A, r, g, b);
    }

    private void OnAdjustBrightness(string? parameter)
    {
        // Parsing with the invariant culture reads "0.1" the same in every locale; a null or
        // unparsable parameter leaves Value unchanged.
        if (double.TryParse(parameter, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var delta))
        {
            Value = Math.Clamp(Value + delta, 0.0, 1.0);
        }
    }

    // ── INotifyPropertyChanged ─────────────────────────────────────────────

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}
