/*
 * Dialog that edits one repeat value: the numeric box updates Repeat as it changes, OK closes
 * keeping it, and Cancel restores the value given at construction before closing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.Data.Scenes.StripScene;
using FenbeRa.GUIUtils;

namespace LSS.GUI.StripScenes;

public partial class RepeatForAllDialog : Window
{
    private float repeat;
    private StripAnimation stripAnimation;
    /// <summary>
    /// Value that Cancel restores.
    /// </summary>
    private float origRepeat;
    public RepeatForAllDialog()
    {
        ShowInTaskbar = false;
        Repeat = 0;
        origRepeat = 0;
        InitializeComponent();
    }

    public RepeatForAllDialog(StripAnimation stripAnimation, float repeat)
    {
        ShowInTaskbar = false;
        this.stripAnimation = stripAnimation;
        Repeat = repeat;
        origRepeat = repeat;
        InitializeComponent();
        // Set after InitializeComponent, since the numeric box exists only once the markup is
        // loaded.
        repeatNumericUpDown.Value = (decimal?) repeat;
    }

    public float Repeat
    {
        get => repeat;
        set => repeat = value;
    }

    private void repeatNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        // A cleared box gives null, so Repeat keeps its last value.
        if (e.NewValue.HasValue)
            Repeat = (float) e.NewValue.Value;
    }

    private void onOk_OnClick(object? sender, RoutedEventArgs args)
    {
        this.Close();
    }

    private void onCancel_OnClick(object? sender, RoutedEventArgs args)
    {
        Repeat = origRepeat;
        this.Close();
    }
}
