/*
 * Provides a panel for a single device control that is looked up in the application's control
 * registry. The panel lets the user pick a device, switch the control on or off, and add, remove,
 * select or clear its triggers. Each handler takes the global write lock and routes its change
 * through ApplicationHost.ExecuteCommand instead of editing the model directly. Several handlers
 * then call UpdateControls on the last opened window, which rebinds the device list here.
 */
using LSS.Commands;
using LSS.GUI.Controls;
using LSS.Commands.Controls.Reactivos;
using LSS.Data.Controls;
using FenbeRa;
using FenbeRa.GUIUtils;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Collections;
using System;
using Avalonia.Input;


namespace LSS.GUI.Controls;

public partial class ReactivoUC : ChildWidget
{
    public ReactivoUC()
    {
        InitializeComponent(true);
    }

    public override LSSDialogWindow? DialogWindow => null;


    /// <summary>
    /// The control is fetched from the registry again on every read. The property is null when no
    /// ReactivoDevice is registered.
    /// </summary>
    public ReactivoDevice? Reactivo
    {
        get => ApplicationHost.GetInstance().Context.WEControls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
    }


    public AvaloniaList<string> ReactivoDevices
    {
        // The null-forgiving access throws when no device control is registered.
        get => Reactivo!.ReactivoDeviceTitles;
    }


    public override void UpdateControls()
    {
        // Rebinds the combobox to the current titles list, so titles changed by commands are shown
        // after a refresh.
        reactivoDeviceCombobox!.ItemsSource = ReactivoDevices;
    }


    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    { 
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            // The relative documentation path is resolved by GUIUtils.OpenUrl against the parent
            // window.
            const string url = "docs/externalcontrols/reactivo/index.html";

            GUIUtils.OpenUrl(url, ParentWindow);
        }
    }


    private void addReactivoCommandWindow_OnClick(object? sender, RoutedEventArgs args)
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            ControlRegistry controls = ApplicationHost.GetInstance().Context.WEControls;
            ReactivoDevice reactivo = controls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;

            // Adding and selecting run as one combined command. The default trigger holds 0, Less,
            // 127, true and a clone of the first supported command, so SupportedCommands must not
            // be empty. The selection index is the count read before the add, so with 3 triggers
            // it selects index 3.
            ApplicationHost.GetInstance().ExecuteCommand(
                new MultiCommand2(
                    new AddReactivoCommand(
                        new ReactivoTrigger(0,
                        ReactivoCondition.Less, 127, true, reactivo.SupportedCommands[0].Clone())),
                    new SelectReactivoCommand(reactivo.ReactivoCommands.Count, true),
                    true, "Add reactivo command"),
                ActionKind.None, true, false);
        }
    }


    private void removeReactivoCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            WindowContext windowContext = ApplicationHost.GetInstance().Context.LastOpenedWindow!.WindowContext!;

            var selectedReactivoCommandsIdxes = new List<int>();

            // Selected triggers are mapped back to their positions in the device's list, because
            // RemoveReactivoCommand works on indexes.
            foreach (ReactivoTrigger item in windowContext.SelectedReactivoCommands)
            {
                int reactivoCmdIdx = Reactivo!.ReactivoCommands.IndexOf(item);

                selectedReactivoCommandsIdxes.Add(reactivoCmdIdx);
            }

            // The selection is cleared before the removal within the same combined command, so no
            // selected index is left pointing at a removed trigger.
            ApplicationHost.GetInstance().ExecuteCommand(
                new MultiCommand2(
                    new SelectReactivoCommand(new List<int>(), true),
                    new RemoveReactivoCommand(selectedReactivoCommandsIdxes),
                    true, "Remove reactivo command"),
                ActionKind.None, true, false);
        }
    }


    private void selectAllReactivoCommands_OnClick(object? sender, RoutedEventArgs args)
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            var indexes = new List<int>();

            // Builds every index from 0 to Count-1, so 4 triggers give [0,1,2,3]. With no triggers
            // the list is empty.
            for (int i = 0; i < Reactivo!.ReactivoCommands.Count; ++i)
                indexes.Add(i);

            ApplicationHost.GetInstance().ExecuteCommand(
                new SelectReactivoCommand(indexes, true), ActionKind.None, true, false);
        }
    }


    private void reactivoDeviceCombobox_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e)
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            if (reactivoDeviceCombobox is null)
                return;

            int deviceIdx = reactivoDeviceCombobox.SelectedIndex;

            // SelectedIndex is -1 when nothing is selected.
            if (deviceIdx == -1)
                return;

            AvaloniaList<NetworkDevice> devices =
                Reactivo!.SupportedReactivoDevices;

            // The titles list and SupportedReactivoDevices are separate lists. An index past the
            // device list issues no command, but the window is still refreshed.
            if (deviceIdx < devices.Count)
            {
                // Picking the device that is already current issues no command.
                if (Reactivo.DeviceIndex == deviceIdx)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeReactivoDevice(deviceIdx), ActionKind.None, true, false);
            }

            ApplicationHost.GetInstance().Context.LastOpenedWindow!.UpdateControls();
        }
    }


    private void activateCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            // Checkbox changes raised while a command is running are ignored, so they don't start
            // a nested command.
            if (ApplicationHost.GetInstance().CommandIsProcessing)
                return;

            if (activateCheckbox is null)
                return;

            // The control is already active, so nothing is issued.
            if (Reactivo!.IsActive)
                return;

            ApplicationHost.GetInstance().ExecuteCommand(new ChangeReactivoActive(true), ActionKind.None, true, false);

            ApplicationHost.GetInstance().Context.LastOpenedWindow!.UpdateControls();
        }
    }


    private void activateCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            if (ApplicationHost.GetInstance().CommandIsProcessing)
                return;

            if (activateCheckbox is null)
                return;

            // The control is already inactive, so nothing is issued.
            if (!Reactivo!.IsActive)
                return;

            ApplicationHost.GetInstance().ExecuteCommand(new ChangeReactivoActive(false), ActionKind.None, true, false);

            ApplicationHost.GetInstance().Context.LastOpenedWindow!.UpdateControls();
        }
    }


    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        // A click on the panel clears the trigger selection, but only issues a command when
        // something is selected. Marking the event handled stops the click from going on to parent
        // controls.
        base.OnPointerPressed(e);

        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
        {
            WindowContext windowContext = ApplicationHost.GetInstance().Context.LastOpenedWindow.WindowContext;

            if (windowContext.SelectedReactivoCommands.Count > 0)
                ApplicationHost.GetInstance().ExecuteCommand(new SelectReactivoCommand(new List<int>(), true), ActionKind.None, true, false);

            e.Handled = true;
        }
    }
}
