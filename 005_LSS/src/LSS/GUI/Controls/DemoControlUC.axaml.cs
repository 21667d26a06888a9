/*
 * Code-behind for a panel that adds, removes and selects demos. Each handler takes the global
 * write lock and returns early while a command is processing. It then builds a command and passes
 * it to the application controller instead of editing the demo list directly. Adding picks the
 * first unused "Demo N" name and selects it; removing first moves the selection to a neighbour.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.Commands;
using LSS.Commands.Controls.Demos;
using FenbeRa;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Controls;

public partial class DemoControlUC : ChildWidget
{
    public DemoControlUC() => InitializeComponent();

    public override void UpdateControls()
    {

    }

    private void addDemo_OnClick(object sender, RoutedEventArgs args)
    {
        // child windows are executed in the management thread
        using var writeLock = LockManager.Instance.WriteLock(); 

        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;

        var controls = ApplicationController.GetInstance().Context.WEControls;

        var demoControl = controls.DemoControl;
        
        string demoName = "";

        int demoIndex = 1;

        // Tries "Demo 1", "Demo 2" and so on, stopping at the first name no existing demo has;
        // e.g. with "Demo 1" and "Demo 3" present it settles on "Demo 2". Names are compared by
        // exact string equality.
        while (true)
        {
            demoName = $"Demo {demoIndex}";

            bool found = false;

            foreach (var demo in demoControl.Demos)
            {
                if (demo.Name == demoName)
                {
                    found = true;
                    break;
                }
            }

            if(!found)
                break;
            
            demoIndex++;
            
        }

        // The select index is the demo count read before AddDemo runs, i.e. the position just past
        // the last existing demo.
        var cmd = new CompositeCommand(new AddDemo(demoName), new SelectDemo(demoControl.Demos.Count), true,
            "Add " + demoName);

        ApplicationController.GetInstance().ExecuteCommand(
            cmd,
            ActionKind.None,
            true,
            false);
    }


    private void removeDemo_OnClick(object sender, RoutedEventArgs args)
    {
        // child windows are executed in the management thread
        using var writeLock = LockManager.Instance.WriteLock();
        
        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;
        
        // With no selected demo there is nothing to remove.
        if(this.WindowContext.SelDemo == null)
            return;
        
        var controls = ApplicationController.GetInstance().Context.WEControls;

        var demoControl = controls.DemoControl;
        
        int selDemoIndex = demoControl.Demos.IndexOf(this.WindowContext.SelDemo);

        int demoIndexToSelect = -1;

        // Selection moves to the previous demo, e.g. removing index 2 selects 1. Removing index 0
        // keeps index 0 when other demos exist; removing the only demo leaves -1.
        if (selDemoIndex > 0)
        {
            demoIndexToSelect = selDemoIndex - 1;
        }
        else if (demoControl.Demos.Count > 1)
        {
            demoIndexToSelect = selDemoIndex;
        }
        

        // The selection change is placed before the removal within one composite command.
        var cmd = new CompositeCommand(new SelectDemo(demoIndexToSelect), new RemoveDemo(selDemoIndex), true,
            "Remove demo");

        ApplicationController.GetInstance().ExecuteCommand(
            cmd,
            ActionKind.None,
            true,
            false);
    }

    private void demoControlsListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // child windows are executed in the management thread
        using var writeLock = LockManager.Instance.WriteLock();

        if (ApplicationController.GetInstance().CommandIsProcessing)
            return;
        
        // Only a single newly selected item issues a command; a deselection with no added items is
        // ignored.
        if(e.AddedItems.Count != 1)
            return;
        
        

        var demo = (DemoItem) e.AddedItems[0];

        // Re-selecting the demo that is already selected issues no command.
        if(this.WindowContext.SelDemo == demo)
            return;
        
        var controls = ApplicationController.GetInstance().Context.WEControls;

        var demoControl = controls.DemoControl;
        
        int selDemoIndex = demoControl.Demos.IndexOf(demo);

        var cmd = new SelectDemo(selDemoIndex);

        ApplicationController.GetInstance().ExecuteCommand(
            cmd,
            ActionKind.None,
            true,
            false);
    }
}
