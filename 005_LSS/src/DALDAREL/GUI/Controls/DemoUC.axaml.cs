/*
 * An Avalonia control that edits one demo entry. Each edit handler takes the app-wide write lock
 * and returns early while a command is processing. It then compares the new input with the bound
 * demo and, only on a real change, sends a command to the application controller. The command
 * carries the demo's index in DemoControl.Demos. The demo itself arrives through the Demo direct
 * property, whose setter also runs under the write lock.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DALDAREL.Commands.Controls;
using DALDAREL.Commands.Controls.Demos;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using DALDAREL.Data.Controls;

namespace DALDAREL.GUI.Controls;

public partial class DemoUC : ChildWidget
{
    /// <summary>
    /// Starts null with the nullable warning suppressed; of the handlers, only the name handler
    /// checks it for null.
    /// </summary>
    private DemoItem demo = null!;

    /// <summary>
    /// Direct property so Demo can be bound from XAML; its setter assigns under the same write lock
    /// the handlers use.
    /// </summary>
    public static readonly DirectProperty<DemoUC, DemoItem> DemoProperty =
        AvaloniaProperty.RegisterDirect<DemoUC, DemoItem>(nameof(Demo), o => o.Demo, (o, v) =>
        {
            using (LockManager.Instance.WriteLock())
                o.Demo = v;
        });

    public DemoUC()
    {
        InitializeComponent();
    }

    public DemoItem Demo
    {
        get => demo;
        set
        {
            // Assigning the same item again raises no change notification.
            if (demo != value)
            {
                SetAndRaise(DemoProperty, ref demo, value);
            }
        }
    }

    /// <summary>
    /// Does nothing for this control.
    /// </summary>
    public override void UpdateControls()
    {
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Relative help path handed to GUIUtils.OpenUrl together with the parent window.
            const string url = "docs/externalcontrols/demo/index.html";

            var parentWindow = ParentWindow;

            GUIUtils.OpenUrl(url, parentWindow);
        }
    }

    private void nameTextbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // PropertyChanged fires for every textbox property; only Text changes count as edits.
        if (e.Property.Name != "Text") return;

        using (LockManager.Instance.WriteLock())
        {
            // Changes made while a command is processing are ignored, so updates during command
            // execution do not issue another command.
            if (ApplicationController.GetInstance().CommandIsProcessing) return;

            var modelText = nameTextbox.Text;

            // No command when no demo is bound or the text already equals the stored name.
            if (demo == null || modelText == demo.Name) return;

            var demoControl = AppContext.WEControls.DemoControl;

            // Commands address the demo by its position in DemoControl.Demos, not by reference.
            var demoIndex = demoControl.Demos.IndexOf(demo);

            ApplicationController.GetInstance().ExecuteCommand(new ChangeDemoName(demoIndex, modelText), ActionKind.None, true, false);
        }
    }

    private void selectionBankModeCombobox_OnSelected(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing) return;

            if (selectionBankModeCombobox == null) return;
            
            if (selectionBankModeCombobox.SelectedItem is not ComboBoxItem selectedComboBoxItem) return;
            
            var demoControl = AppContext.WEControls.DemoControl;

            var demoIndex = demoControl.Demos.IndexOf(demo);

            // A clone keeps the bound demo's Banks unchanged until the command applies it, and
            // lets the check below compare old and new selection.
            var banks = demo.Banks.Clone();
        
            // Maps the chosen item's text to a selection; text matching none of the three leaves
            // the clone's selection as it was, so the next check returns.
            if (selectedComboBoxItem.Content == "Current Bank")
            {
                banks.Selection = DemoBanksSelection.CURRENT_BANK;
            }
            else if(selectedComboBoxItem.Content == "All Banks")
            {
                banks.Selection = DemoBanksSelection.ALL_BANKS;
            }
            else if(selectedComboBoxItem.Content == "Selected Banks")
            {
                banks.Selection = DemoBanksSelection.SELECTED_BANKS;
            }

            if (demo.Banks.Selection == banks.Selection) return;
            
            ApplicationController.GetInstance().ExecuteCommand(new ChangeDemoBanks(demoIndex, banks), ActionKind.None, true, false);
        }
    }

    private void enableCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing) return;
        
            var demoControl = AppContext.WEControls.DemoControl;
            
            var demoIndex = demoControl.Demos.IndexOf(demo);

            // An already active demo needs no command, so checking the box again does nothing.
            if (demoControl.Demos[demoIndex].IsActive)
            {
                return;
            }
            
            ApplicationController.GetInstance().ExecuteCommand(new ActivateDemo(demoIndex, true), ActionKind.None, true, false);
        }
    }

    private void enableCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing) return;
        
            var demoControl = AppContext.WEControls.DemoControl;
            
            var demoIndex = demoControl.Demos.IndexOf(demo);

            // Mirror of the check handler: an already inactive demo issues no command.
            if (!demoControl.Demos[demoIndex].IsActive)
            {
                return;
            }
            
            ApplicationController.GetInstance().ExecuteCommand(new ActivateDemo(demoIndex, false), ActionKind.None, true, false);
        }
    }

    private void shortestDurationNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing) return;
        
            // The box holds seconds while the model stores whole milliseconds: 1.5 becomes
            // Math.Round(1500.0) = 1500, and 0.0004 rounds to 0.
            var modelDurationMin = (int)Math.Round((double)e.NewValue!.Value * 1000d);

            if (modelDurationMin == demo.DurationMin) return;
            
            var demoControl = AppContext.WEControls.DemoControl;
            
            var demoIndex = demoControl.Demos.IndexOf(demo);

            ApplicationController.GetInstance().ExecuteCommand(new ChangeDemoMinDuration(demoIndex, modelDurationMin), ActionKind.None, true, false);
        }
    }
    
    private void longestDurationNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing) return;

            // Same seconds-to-milliseconds conversion as the shortest duration, so 2.25 becomes
            // 2250.
            var modelDurationMax = (int)Math.Round((double)e.NewValue!.Value * 1000d);

            if (modelDurationMax == demo.DurationMax) return;
            
            var demoControl = AppContext.WEControls.DemoControl;
            
            var demoIndex = demoControl.Demos.IndexOf(demo);

            ApplicationController.GetInstance().ExecuteCommand(new ChangeDemoMaxDuration(demoIndex, modelDurationMax), ActionKind.None, true, false);
        }
    }

    private void countOfIgnoreNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing) return;
        
            // The count is a whole number; the cast from decimal truncates toward zero, so 3.7
            // becomes 3.
            var modelCountOfIgnored = (int)e.NewValue!.Value;

            if (modelCountOfIgnored == demo.DurationMin) return;
            
            var demoControl = AppContext.WEControls.DemoControl;
            
            var demoIndex = demoControl.Demos.IndexOf(demo);
            
            var value = (int)e.NewValue.Value;

            ApplicationController.GetInstance().ExecuteCommand(new ChangeDemoCountOfIgnored(demoIndex, value), ActionKind.None, true, false);
        }
    }
}
