/*
 * Docked panel that shows the color balance presets, applies the one the user picks and adds new
 * ones. A list selection takes the global write lock, returns early if the window is closing, a
 * command is running or a needed object is missing, and then passes the index to
 * SelectColorBalanceIndex. That method sends one combined command through the window context,
 * aimed at either the video element or the output strip. The add button also takes the lock, then
 * appends a preset with a generated name.
 */
using System;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using DynamicData;
using FenbeRa.SystemUtils;

namespace LSS.GUI.VideoScenes;

public partial class CBConfigurationUC : DockWidget
{
    /// <summary>
    /// Set by the pointer-pressed handler. Each press overwrites the previous one.
    /// </summary>
    private object pressedEventSender;
    private PointerPressedEventArgs pressedEventArg;

    public CBConfigurationUC()
    {
        InitializeComponent();
        UpdateControls();
    }

    /// <summary>
    /// The as-cast yields null when the parent is another window type, and the selection handler
    /// checks for that.
    /// </summary>
    public ColorBalanceWindow ColorBalanceWindow => ParentWindow as ColorBalanceWindow;
    public ColorBalanceWindowModel ColorBalanceWindowModel => ColorBalanceWindow.ColorBalanceWindowModel;

    public override void UpdateControls()
    {
    }

    private void configurationsListbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (WindowContext == null)
        {
            return;
        }

        using (LockManager.Instance.WriteLock())
        {
            if (ParentWindow.IsClosing || WindowContext.IsCommandProcessing())
            {
                return;
            }

            if (ColorBalanceWindow == null)
            {
                return;
            }

            if (configurationsListbox == null)
            {
                return;
            }

            // Only a selection that adds exactly one item is applied. A change that only removes
            // items adds none and is ignored.
            if (e.AddedItems.Count == 1)
            {
                SelectColorBalanceIndex(configurationsListbox.SelectedIndex);
            }
        }
    }

    public void SelectColorBalanceIndex(int index)
    {
        // VideoAdjustments takes precedence over OutputStrip. If it is null and the strip is
        // empty, no command is sent.
        if (ColorBalanceWindowModel.VideoAdjustments != null)
        {
            // Returns when the index is already selected, so no redundant command is sent.
            if (ColorBalanceWindowModel.VideoAdjustments.ColorBalanceIndex == index)
            {
                return;
            }

            WindowContext.ExecuteCommand(new MultiCommand2(
                new ColorBalanceCommand(ColorBalanceWindowModel.VideoElementAddr, index),
                new SetColorFadeAction((ColorBalancePreset.RgbColor)(-1)), // deliberately invalid,
                true, "Select color balance"), false);
        }
        else if (ColorBalanceWindowModel.OutputStrip != ColorBalanceRef.Empty())
        {
            // Source is checked before animation. If both are null, the command is sent without
            // the same-index check.
            if (ColorBalanceWindowModel.OutputStrip.source != null)
            {
                if (ColorBalanceWindowModel.OutputStrip.source.ColorBalanceIndex == index)
                {
                    return;
                }
            }
            else if (ColorBalanceWindowModel.OutputStrip.animation != null)
            {
                if (ColorBalanceWindowModel.OutputStrip.animation.ColorBalanceIndex == index)
                {
                    return;
                }
            }

            WindowContext.ExecuteCommand(new MultiCommand2(
                new ColorBalanceCommand(ColorBalanceWindowModel.OutputStripAddr, index),
                new SetColorFadeAction((ColorBalancePreset.RgbColor)(-1)), // deliberately invalid,
                true, "Select color balance"), false);
        }
    }

    private void configurationsListboxItem_OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        pressedEventSender = sender;
        pressedEventArg = e;
    }

    private void configurationsListboxItem_OnPointerMoved(object sender, PointerEventArgs e)
    {
    }

    private void addConfigurationButton_OnClick(object sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            InsertNewCB();
        }
    }

    public void InsertNewCB()
    {
        string configName = "";
        {
            // Tries "Color Balance 1", "Color Balance 2" and so on until a name is unused. With
            // only "Color Balance 2" present it picks 1, and with 1 and 2 present it picks 3.
            int i = 1;
            while (true)
            {
                configName = "Color Balance " + i;
                var found = false;
                foreach (ColorBalancePreset c in ColorBalanceWindowModel.ColorBalances.Items)
                {
                    if (c.Name == configName)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    break;
                }

                i++;
            }
        }

        // Passing Count as the insert position appends the preset at the end of the list.
        WindowContext.ExecuteCommand(
            new InsertColorBalanceAction(
                ColorBalanceWindowModel.ColorBalances,
                ColorBalanceWindowModel.ColorBalances.Items.Count,
                new ColorBalancePreset { Name = configName }), true);
    }

    /// <summary>
    /// The null-conditional lookups leave the fields null when there is no name scope.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
        selfUC = this.FindNameScope()?.Find<UserControl>("selfUC");
        configurationsListbox = this.FindNameScope()?.Find<ListBox>("configurationsListbox");
        addVideoElementButton = this.FindNameScope()?.Find<Button>("addVideoElementButton");
    }
}
