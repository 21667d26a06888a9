/*
 * Shifts the dialog's Value by a delta parsed from text, and raises PropertyChanged notifications.
 */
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
    private void OnAdjustBrightness(string? parameter)
    {
        // Invariant culture makes "0.1" parse the same in every locale; null or unparsable input
        // leaves Value unchanged.
        if (double.TryParse(parameter, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var delta))
        {
            // Keeps the result within 0 to 1, so a Value of 0.95 plus 0.1 becomes 1.0.
            Value = Math.Clamp(Value + delta, 0.0, 1.0);
        }
    }

    // ── INotifyPropertyChanged ─────────────────────────────────────────────

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}
