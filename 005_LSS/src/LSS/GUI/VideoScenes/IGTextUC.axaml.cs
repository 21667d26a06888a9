/*
 * Connects the controls of a text-generator editor (text box, duration and size spinners,
 * animation-type and font-family combo boxes, style checkboxes, colour picker and antialiasing
 * checkbox) to the IGText item bound to this control. Every handler returns early when the bound
 * image is not an IGText. Otherwise it takes the shared write lock, compares the control's value
 * with the model and, only if they differ, sends a command for IGIndex through
 * WindowContext.ExecuteCommand. Font edits copy the current FontSettings, change one field and
 * send the whole copy. UpdateFont then sets the text box's display font to suit the characters
 * being typed.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;
using LSS.GUI.VideoScenes;
using FenbeRa;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes;

public partial class IGTextUC : IGUC
{
    public IGTextUC()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Names IGText as the generator type this control edits. The IGText property below is a cast
    /// of Image that yields null for any other type, which is why each handler tests it first.
    /// </summary>
    public override Type AcceptedIGType => typeof(IGText);

    public IGText? IGText => Image as IGText;

    /// <summary>
    /// Resolves the display font for the text already held by the generator as soon as it is bound.
    /// </summary>
    protected override void OnIGInit()
    {
        UpdateFont();
    }

    public void UpdateFont()
    {
        // Chooses a family that can show the script of the current text, using "Arial" and the
        // application's font family list as inputs to FontFallback.
        var selectedFontFamily = FontFallback.ResolveScriptFamily(IGText.TextToRender, "Arial", ApplicationController.GetInstance().Context.FontFamilies);
        // A null result leaves the text box on whatever font it already had.
        if (selectedFontFamily != null)
        {
            textBox.FontFamily = selectedFontFamily.Value.AvaloniaFontFamily;
        }
    }

    private void textBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        // PropertyChanged fires for every Avalonia property of the text box, so everything except
        // Text is ignored here.
        if (e.Property.Name != nameof(textBox.Text))
        {
            return;
        }

        // The write lock is held across both the read of the model and the command that changes
        // it, so no other holder of the lock can slip in between the two.
        using (LockManager.Instance.WriteLock())
        {
            // Matching text means the model already has this value, so no command is queued; the
            // font is still re-resolved for the text now on screen.
            if (textBox.Text == IGText.TextToRender)
            {
                //already up to date
                UpdateFont();
                return;
            }

            //update rendered text
            WindowContext.ExecuteCommand(new SetTextContentAction(IGIndex, textBox.Text), false);

            //update used font
            UpdateFont();
        }
    }

    private void durationNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        if (e.NewValue == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // The spinner is in seconds and the model in milliseconds. For example, 2.5 becomes
            // 2500, and 1.2344 becomes 1234.4, which rounds to 1234.
            long newDurationMs =
                (long)Math.Round((double)e.NewValue.Value * 1000);

            // Skipping equal values stops a spinner refresh from the model from adding a duplicate
            // command.
            if (Image.DurationMs == newDurationMs)
            {
                return;
            }

            WindowContext.ExecuteCommand(new SetDurationCommand(IGIndex, newDurationMs), false);
        }
    }

    private void sizeNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        if (e.NewValue == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // The spinner shows a percentage and the model stores a fraction: 150 becomes 1.5 and
            // 100 becomes 1.0. The check below uses exact float equality.
            float newDrawSize = (float)e.NewValue.Value / 100;

            if (IGText.DrawSize == newDrawSize)
            {
                return;
            }

            WindowContext.ExecuteCommand(new SetDrawSizeCommand(IGIndex, newDrawSize), false);
        }
    }

    private void typeComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // The combo box's item order must match the declaration order of TextAnimationType,
            // because the selected index is cast directly to the enum.
            IGText.TextAnimationType newType = (IGText.TextAnimationType)typeComboBox.SelectedIndex;

            if (IGText.TextType == newType)
            {
                return;
            }
            
            WindowContext.ExecuteCommand(new SetTextTypeCommand(IGIndex, newType), true);
        }
    }

    private void fontFamilyComboBox_OnFontFamilySelected(object? sender, SelectionChangedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            //update font family on selection
            IGTextFontFamily? newFontFamily = fontFamilyComboBox.SelectedItem as IGTextFontFamily?;
            IGTextFontFamily currentFontFamily = IGText.Font.Family;
            // Picking the family already in use sends no command and only refreshes the text box
            // font.
            if (newFontFamily != null && currentFontFamily == newFontFamily)
            {
                UpdateFont();
                return;
            }

            // The new family is set on a clone, which is passed to SetFontCommand, rather than
            // written into IGText.Font directly.
            FontSettings newFont = IGText.Font.Clone();
            newFont.Family = newFontFamily.Value;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, newFont), true);

            UpdateFont();
        }
    }

    /// <summary>
    /// Each Checked/Unchecked pair below follows the same pattern: return if the flag already has
    /// the target value, otherwise send a cloned FontSettings with only that flag changed.
    /// </summary>
    private void boldCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Already bold means the checkbox is only mirroring the model, so no command is sent.
            if (IGText.Font.IsBold)
            {
                return;
            }

            FontSettings font = IGText.Font.Clone();
            font.IsBold = true;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, font), true);
        }
    }

    private void boldCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Already not bold means there is nothing to clear.
            if (!IGText.Font.IsBold)
            {
                return;
            }

            FontSettings font = IGText.Font.Clone();
            font.IsBold = false;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, font), true);
        }
    }

    private void italicCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // This guard keeps a model-driven checkbox update from adding a duplicate italic
            // command.
            if (IGText.Font.IsItalic)
            {
                return;
            }

            FontSettings font = IGText.Font.Clone();
            font.IsItalic = true;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, font), true);
        }
    }

    private void italicCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Italic is already off, so there is nothing to send.
            if (!IGText.Font.IsItalic)
            {
                return;
            }

            FontSettings font = IGText.Font.Clone();
            font.IsItalic = false;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, font), true);
        }
    }

    private void strikeoutCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Strikeout is already set, so nothing changes.
            if (IGText.Font.IsStrikeout)
            {
                return;
            }

            FontSettings font = IGText.Font.Clone();
            font.IsStrikeout = true;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, font), true);
        }
    }

    private void strikeoutCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Strikeout is already cleared, so no command is sent.
            if (!IGText.Font.IsStrikeout)
            {
                return;
            }

            FontSettings font = IGText.Font.Clone();
            font.IsStrikeout = false;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, font), true);
        }
    }

    private void underlineCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Underline is already on in the model.
            if (IGText.Font.IsUnderline)
            {
                return;
            }

            FontSettings font = IGText.Font.Clone();
            font.IsUnderline = true;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, font), true);
        }
    }

    private void underlineCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Underline is already off in the model.
            if (!IGText.Font.IsUnderline)
            {
                return;
            }

            FontSettings font = IGText.Font.Clone();
            font.IsUnderline = false;
            WindowContext.ExecuteCommand(new SetFontCommand(IGIndex, font), true);
        }
    }

    private void colorPickerButton_ColorChanged(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            //update color only if it differs from original one
            ColorRGBW colorRGBW = colorPickerButton.ColorRGBW;
            // The colour command is sent only when the picker's value differs from the stored
            // TextColorRGBW.
            if (IGText.TextColorRGBW == colorRGBW)
            {
                return;
            }

            WindowContext.ExecuteCommand(new SetTextColorCommand(IGIndex, colorRGBW), false);
        }
    }

    private void colorPickerButton_DiscardChanges(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Undo reverts the most recent command and RemoveLastCommand then drops it, so a
            // discarded colour leaves no entry behind. The order matters: undo must run while that
            // command is still the last one.
            WindowContext.Undo();
            WindowContext.RemoveLastCommand();
        }
    }

    private void antialiasingCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Antialiasing is already on, so no command is sent.
            if (IGText.Antialiasing)
            {
                return;
            }

            WindowContext.ExecuteCommand(new SetAntialiasingCommand(IGIndex, true), true);
        }
    }

    private void antialiasingCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        if (IGText == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            // Antialiasing is already off, so unchecking sends nothing.
            if (!IGText.Antialiasing)
            {
                return;
            }

            WindowContext.ExecuteCommand(new SetAntialiasingCommand(IGIndex, false), true);
        }
    }
}
