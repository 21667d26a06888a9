/*
 * Part of a window that lets the user pick a color: it declares a property-change event, and a
 * double tap on a palette button runs that button's bound command with its parameter.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Collections;
using Avalonia.Input;
using FenbeRa.ColorUtils;
using static FenbeRa.StringUtils;

namespace FenbeRa.GUIUtils;

public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
{
    #region Event
    public event PropertyChangedEventHandler? PropertyChanged;
    #endregion

    #region Functions

    #region Constructors

    public RgbwaColorPickerDialog()
    {
        InitializeComponent();
    }

    #endregion

    /// <summary>
    /// Taps from senders that are not buttons are ignored.
    /// </summary>
    private void PalettePatch_DoubleTapped(object? sender, TappedEventArgs e)
    {
        if (sender is Button button)
        {
            // Patches without a command or a parameter do nothing when double-tapped.
            if (button.Command != null && button.CommandParameter != null)
            {
                button.Command.Execute(button.CommandParameter);
            }
        }
    }
    #endregion
}
