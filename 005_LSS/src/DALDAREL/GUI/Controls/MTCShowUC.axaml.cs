/*
 * Avalonia control that edits one MIDI timecode show entry, held in MTCShow, and turns each user
 * edit into an undoable-style command instead of changing the object directly. Every handler takes
 * the shared write lock from LockManager and returns early while a command is processing, so
 * refreshes made by a running command do not start a new one. It also returns early when the value
 * already matches the model. It then finds the show's position in the workspace's MTC.MTCShows
 * list and passes that index to a command run through ApplicationHost.ExecuteCommand. MTCShow must
 * be assigned before user input arrives, since most handlers dereference it with the
 * null-forgiving operator.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using LSS.Commands.Controls.MTCs;
using FenbeRa.SystemUtils;
using LSS.Data.Controls;
using Avalonia.Controls.Chrome;
using Avalonia.Controls.Shapes;
using FenbeRa.GUIUtils;

namespace LSS.GUI.Controls;

public partial class MTCShowUC : ChildWidget
{
    public MTCShowUC()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Backing field for MTCShow; the handlers read it to compare old values and to find the show's
    /// index in the workspace list.
    /// </summary>
    private MidiTimecodeSync? mtcShow;

    /// <summary>
    /// The property setter assigns inside the write lock, so a binding that changes the shown entry
    /// cannot interleave with a handler that holds the same lock.
    /// </summary>
    public static readonly DirectProperty<MTCShowUC, MidiTimecodeSync?> MTCShowProperty =
        AvaloniaProperty.RegisterDirect<MTCShowUC, MidiTimecodeSync?>("MTCShow",
            o => o.MTCShow,
            (o, v) =>
            {
                using (LockManager.Instance.WriteLock())
                {
                    o.MTCShow = v;
                }
            });
    public MidiTimecodeSync? MTCShow
    {
        get { return mtcShow; }
        // SetAndRaise stores the value and raises the change notification; the early return skips
        // the notification when the same instance is assigned again.
        set { if (mtcShow == value) return; SetAndRaise(MTCShowProperty, ref mtcShow, value); }
    }

    /// <summary>
    /// Left empty, so this override refreshes nothing.
    /// </summary>
    public override void UpdateControls()
    {
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The relative help path is passed with the parent window to GUIUtils.OpenUrl, which
            // handles the opening.
            var curUrl = "docs/externalcontrols/mtc/index.html";
            var window = ParentWindow;
            GUIUtils.OpenUrl(curUrl, window);
        }
    }

    /// <summary>
    /// Activates the show by switching its player source to MtcSynchronizer. It does nothing if the
    /// show is already active.
    /// </summary>
    private void activateCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            //ignore manual check after command was run
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            if (mtcShow!.IsActive == true)
            {
                return;
            }
            // Both actions go into one MultiCommand2, so the running show is stopped before the
            // source at idx is switched, all as a single executed command.
            ApplicationHost.GetInstance().ExecuteCommand
                (
                new MultiCommand2
                (
                new StopShowAction(0L, true),
                new SetPlayerSourceAction(idx, typeof(MtcSynchronizer), ""),
                true, ""
                ),
                ActionKind.None, true, false
                );
        }
    }

    /// <summary>
    /// Mirrors the checked handler. If the show is active, it stops the show and puts the player
    /// source at idx back to ClockSynchronizer; an inactive show is left alone.
    /// </summary>
    private void activateCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {

            //ignore manual check after command was run
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            if (mtcShow!.IsActive == false)
            {
                return;
            }
            ApplicationHost.GetInstance().ExecuteCommand
                (
                new MultiCommand2
                (
                new StopShowAction(0L, true),
                new SetPlayerSourceAction(idx, typeof(ClockSynchronizer), ""),
                true, ""
                ),
                ActionKind.None, true, false
                );
        }
    }

    private void deviceCombobox_OnSelected(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            // The combo box field can still be null if selection events fire before the control
            // tree is fully built, so the handler bails out in that case.
            if (deviceCombobox == null)
                return;
            if (deviceCombobox.SelectedItem is not string)
                return;
            // deviceIndex holds the selected device name as a string, not a number; it is compared
            // with DeviceName and passed to ChangeMTCDevice.
            var deviceIndex = deviceCombobox.SelectedItem as string;
            if (deviceIndex == MTCShow!.DeviceName)
                return;
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCDevice(idx, deviceIndex!), ActionKind.None, true, false);
        }
    }

    /// <summary>
    /// This is the only offset handler that checks mtcShow for null, and it does not check the
    /// parent window's state.
    /// </summary>
    private void timeoffsetHourNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            if (mtcShow == null)
                return;
            // The decimal from the NumericUpDown is cast to int, which truncates any fraction, so
            // 3.7 compares as 3.
            if (mtcShow.TimeOffset.Hour == (int)e.NewValue!.Value)
                return;
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            // The offset is cloned so the stored TimeOffset stays unchanged until the command
            // applies it. Only Hour is replaced: an offset of 01:02:03.004 with hour set to 5 is
            // sent as 05:02:03.004.
            var newOffset = mtcShow.TimeOffset.Clone();
            newOffset.Hour = (int)e.NewValue!.Value;
            ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCTimeOffset(idx, newOffset), ActionKind.None, true, false);
        }
    }

    private void timeoffsetMinuteNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Ignores value changes while the window is missing, hidden or closing, such as those
            // raised while the control is set up or torn down.
            if (ParentWindow == null || !ParentWindow.IsVisible || ParentWindow.IsClosing)
            {
                return;
            }
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            if (mtcShow!.TimeOffset.Minute == (int)e.NewValue!.Value)
                return;
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            // As with the hour, only Minute changes on the cloned offset; the hour, second and
            // millisecond are kept.
            var newOffset = mtcShow.TimeOffset.Clone();
            newOffset.Minute = (int)e.NewValue!.Value;
            ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCTimeOffset(idx, newOffset), ActionKind.None, true, false);
        }
    }

    private void timeoffsetSecondNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ParentWindow == null || !ParentWindow.IsVisible || ParentWindow.IsClosing)
            {
                return;
            }
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            if (mtcShow!.TimeOffset.Second == (int)e.NewValue!.Value)
                return;
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            // Only Second is replaced on the cloned offset before it is sent.
            var newOffset = mtcShow.TimeOffset.Clone();
            newOffset.Second = (int)e.NewValue!.Value;
            ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCTimeOffset(idx, newOffset), ActionKind.None, true, false);
        }
    }

    private void timeoffsetMilisecondNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ParentWindow == null || !ParentWindow.IsVisible || ParentWindow.IsClosing)
            {
                return;
            }
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            if (mtcShow!.TimeOffset.Milisecond == (int)e.NewValue!.Value)
                return;
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            // Only Milisecond is replaced on the cloned offset before it is sent.
            var newOffset = mtcShow.TimeOffset.Clone();
            newOffset.Milisecond = (int)e.NewValue!.Value;
            ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCTimeOffset(idx, newOffset), ActionKind.None, true, false);
        }
    }

    private void actionOnLostSignalCombobox_OnSelected(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            // Selection can be cleared, which leaves no ComboBoxItem; that case is ignored.
            var item = actionOnLostSignalCombobox.SelectedItem as ComboBoxItem;
            if (item == null)
            {
                return;
            }
            var name = item.Content as string;
            // The item's displayed text is mapped to the enum. Any text other than the three known
            // labels keeps the NoAction default.
            var action = MTCAutoStopAction.NoAction;
            if (name == "No Action")
                action = MTCAutoStopAction.NoAction;
            else if (name == "Pause Show")
                action = MTCAutoStopAction.Pause;
            else if (name == "Stop Show")
                action = MTCAutoStopAction.Stop;
            if (mtcShow!.AutoStopAction == action)
            {
                return;
            }
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            // Only the action changes; the current AutoStopDelay is sent along unchanged.
            ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCAutoStop(idx, action, mtcShow.AutoStopDelay), ActionKind.None, true, false);
        }
    }

    private void actionDelayNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ParentWindow == null || !ParentWindow.IsVisible || ParentWindow.IsClosing)
            {
                return;
            }
            if (ApplicationHost.GetInstance().CommandIsProcessing)
            {
                return;
            }
            var workspace = ApplicationHost.GetInstance().Context.Workspace;
            var control = workspace.WEControls.MTC;
            var idx = control.MTCShows.IndexOf(mtcShow!);
            int delay;
            // The control shows seconds and the model stores milliseconds, so 1.5 becomes 1500 and
            // 2.0004 rounds to 2000.
            delay = (int)Math.Round(((double)e.NewValue!.Value) * 1000);
            if (mtcShow!.AutoStopDelay == delay)
            {
                return;
            }
            // Only the delay changes; the current AutoStopAction is sent with it.
            ApplicationHost.GetInstance().ExecuteCommand(new ChangeMTCAutoStop(idx, mtcShow.AutoStopAction, delay), ActionKind.None, true, false);
        }
    }
}
