/*
 * Edits one MtcShowSettings entry shown by this child widget, turning each UI change into a
 * command run through ApplicationController instead of writing the settings directly. Every
 * handler takes the global write lock and returns early while a command is processing or when the
 * new value equals the stored one. Otherwise it finds the position of mtcShow in the workspace's
 * MTC show list and passes that index to the command. MTCShow must be assigned before the handlers
 * fire, because they read mtcShow without a null check.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;

using LSS.Commands;
using FenbeRa.GUIUtils;
using LSS.Commands.Controls.MTCs;
using LSS.Data.Controls;


using System;
using Avalonia;
namespace LSS.GUI.Controls
{
    public partial class MTCShowUC : ChildWidget
    {
        #region fields
        /// <summary>
        /// Backing field for MTCShow; the handlers read its current values and look up its index in
        /// the workspace's MTC show list.
        /// </summary>
        MtcShowSettings mtcShow;
        #endregion fields

        #region properties

        /// <summary>
        /// Registered as a direct property that binds one-way by default; the setter used by
        /// bindings assigns MTCShow inside the global write lock.
        /// </summary>
        public static readonly DirectProperty<MTCShowUC, MtcShowSettings> MTCShowProperty =
            AvaloniaProperty.RegisterDirect<MTCShowUC, MtcShowSettings>(
                nameof(MTCShow),
                o => o.MTCShow,
                (o, v) =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        o.MTCShow = v;
                    }
                },
                null,
                Avalonia.Data.BindingMode.OneWay,
                false);

        public MtcShowSettings MTCShow
        {
            get => mtcShow;
            set
            {
                // Returning here when the value compares equal with == means assigning the same
                // settings again raises no change notification.
                if (mtcShow == value)
                    return;
                // SetAndRaise stores the value in mtcShow and raises the property change for
                // MTCShowProperty.
                SetAndRaise(MTCShowProperty, ref mtcShow, value);
            }
        }
        #endregion properties
        /// <summary>
        /// InitializeComponent builds the controls declared in the matching markup, which the
        /// handlers below refer to by name.
        /// </summary>
        public MTCShowUC()
        {
            InitializeComponent();
            
        }

        #region overrides

        /// <summary>
        /// No controls are refreshed here; this override leaves the widget's displayed values as
        /// they are.
        /// </summary>
        public override void UpdateControls()
        {
            
        }
        #endregion overrides

        #region UIEventHandlers

        void helpButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                // The relative help path is passed unchanged, together with the parent window, to
                // GUIUtils.OpenUrl.
                var url = $"docs/externalcontrols/mtc/index.html";

                DALDARELWindow myWindow = ParentWindow;
                GUIUtils.OpenUrl(url, myWindow);
            }
        }

        void activateCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // While a command is running, checkbox changes do not start another command.
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                // The index identifies which show the command affects, because the actions take a
                // position rather than the settings object.
                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);
                // Nothing is sent when the show is already active, so re-checking an active show
                // does not stop playback.
                if (mtcShow.IsActive == true)
                    return;

                // Runs a stop-show action and then switches this show's player source to
                // MidiTimecodeSynchronizer, both wrapped in one CompositeCommand.
                ApplicationController.GetInstance().ExecuteCommand
                (new CompositeCommand
                    (new StopShowAction(0L, true), 
                     new SetPlayerSourceAction(mtcShowIndex, typeof(MidiTimecodeSynchronizer), ""),
                     true, ""),
                 ActionKind.None, true, false);
            }
        }

        void activateCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {

                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);
                // Unchecking a show that is already inactive sends no command.
                if (mtcShow.IsActive == false)
                    return;

                // Mirrors the checked handler, stopping the show and switching the player source
                // back to ClockSynchronizer.
                ApplicationController.GetInstance().ExecuteCommand
                    (new CompositeCommand
                    (new StopShowAction(0L, true),
                     new SetPlayerSourceAction(mtcShowIndex, typeof(ClockSynchronizer), ""), 
                     true, ""),
                    ActionKind.None, true, false);
            }
        }

        void deviceCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (deviceCombobox == null)
                    return;

                // The pattern also rejects a null selection, because null does not match string.
                if (deviceCombobox.SelectedItem is not string)
                    return;

                string deviceName = deviceCombobox.SelectedItem as string;
                // Reselecting the device already stored sends no ChangeMTCDevice command.
                if (deviceName == MTCShow.DeviceName)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);

                ApplicationController.GetInstance().ExecuteCommand
                    (new ChangeMTCDevice(mtcShowIndex, deviceName),
                    ActionKind.None, true, false);
            }
        }

        void timeoffsetHourNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // An empty spin box gives a null NewValue, and no command is sent for it.
                if (e.NewValue == null)
                    return;

                var currentTimeOffset = mtcShow.TimeOffset;
                // NewValue is cast to int, which drops the fraction, so 2.7 counts as hour 2 both
                // here and in the new offset.
                if (currentTimeOffset.Hour == (int)e.NewValue.Value)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);

                // The hour is set on the object returned by Clone rather than on
                // mtcShow.TimeOffset, and that whole offset goes to ChangeMTCTimeOffset with the
                // other fields as they were.
                var newTimeOffset = mtcShow.TimeOffset.Clone();
                newTimeOffset.Hour = (int)e.NewValue.Value;

                ApplicationController.GetInstance().ExecuteCommand
                    (new ChangeMTCTimeOffset(mtcShowIndex, newTimeOffset),
                    ActionKind.None, true, false);
            }

        }

        void timeoffsetMinuteNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Changes arriving while the parent window is missing, hidden or closing are
                // ignored and send no command.
                if (ParentWindow == null || !ParentWindow.IsVisible || ParentWindow.IsClosing)
                    return;

                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (e.NewValue == null)
                    return;

                var currentTimeOffset = mtcShow.TimeOffset;
                if (currentTimeOffset.Minute == (int)e.NewValue.Value)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);

                var newTimeOffset = mtcShow.TimeOffset.Clone();
                // Only the minute field differs from the stored offset, so the hour, second and
                // millisecond values are passed on unchanged.
                newTimeOffset.Minute = (int)e.NewValue.Value;

                ApplicationController.GetInstance().ExecuteCommand
                    (new ChangeMTCTimeOffset(mtcShowIndex, newTimeOffset),
                    ActionKind.None, true, false);
            }
        }

        void timeoffsetSecondNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ParentWindow == null || !ParentWindow.IsVisible || ParentWindow.IsClosing)
                    return;

                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (e.NewValue == null)
                    return;

                var currentTimeOffset = mtcShow.TimeOffset;
                if (currentTimeOffset.Second == (int)e.NewValue.Value)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);

                var newTimeOffset = mtcShow.TimeOffset.Clone();
                // Same flow as the minute handler, with the second field replaced.
                newTimeOffset.Second = (int)e.NewValue.Value;

                ApplicationController.GetInstance().ExecuteCommand
                    (new ChangeMTCTimeOffset(mtcShowIndex, newTimeOffset),
                    ActionKind.None, true, false);
            }
        }

        void timeoffsetMilisecondNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ParentWindow == null || !ParentWindow.IsVisible || ParentWindow.IsClosing)
                    return;

                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                if (e.NewValue == null)
                    return;

                var currentTimeOffset = mtcShow.TimeOffset;
                if (currentTimeOffset.Milisecond == (int)e.NewValue.Value)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);

                var newTimeOffset = mtcShow.TimeOffset.Clone();
                // Same flow as the minute handler, with the Milisecond field replaced.
                newTimeOffset.Milisecond = (int)e.NewValue.Value;

                ApplicationController.GetInstance().ExecuteCommand
                    (new ChangeMTCTimeOffset(mtcShowIndex, newTimeOffset),
                    ActionKind.None, true, false);
            }
        }

        void actionOnLostSignalCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // A selection that is not a ComboBoxItem, null included, leaves the settings
                // unchanged.
                var selectedItem = actionOnLostSignalCombobox.SelectedItem as ComboBoxItem;
                if (selectedItem == null)
                    return;

                var actionStr = selectedItem.Content as string;
                MTCAutoStopAction action = MTCAutoStopAction.NoAction;
                // The display text selects the enum value, so "Pause Show" gives
                // MTCAutoStopAction.Pause. Any other text, or non-string Content, keeps the
                // NoAction default.
                if (actionStr == "No Action")
                    action = MTCAutoStopAction.NoAction;
                else if (actionStr == "Pause Show")
                    action = MTCAutoStopAction.Pause;
                else if (actionStr == "Stop Show")
                    action = MTCAutoStopAction.Stop;

                // Picking the action already stored sends no command.
                if (mtcShow.AutoStopAction == action)
                    return;

                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);

                // The current AutoStopDelay is passed unchanged, so this command changes only the
                // action.
                ApplicationController.GetInstance().ExecuteCommand
                    (new ChangeMTCAutoStop(mtcShowIndex, action, mtcShow.AutoStopDelay),
                    ActionKind.None, true, false);
            }
        }

        void actionDelayNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ParentWindow == null || !ParentWindow.IsVisible || ParentWindow.IsClosing)
                    return;

                if (ApplicationController.GetInstance().CommandIsProcessing)
                    return;

                // The index is looked up before the null check on NewValue; an empty value still
                // returns before any command is sent.
                var workspace = ApplicationController.GetInstance().Context.Workspace;
                var mtc = workspace.WEControls.MTC;

                int mtcShowIndex = mtc.MTCShows.IndexOf(mtcShow);

                if (e.NewValue == null)
                    return;
                // The spin box value is in seconds and is stored as milliseconds, with Math.Round
                // using banker's rounding. For example, 1.5 becomes 1500, 0.0004 becomes 0, and
                // 0.0005 gives 0.5, which also rounds to 0.
                var newDelay = (int)Math.Round((double)e.NewValue.Value * 1000);

                // A delay equal to the stored milliseconds sends no command, even if the displayed
                // seconds differed before rounding.
                if (mtcShow.AutoStopDelay == newDelay)
                    return;

                // The stored AutoStopAction is kept and only the delay changes, widened to long
                // for ChangeMTCAutoStop.
                ApplicationController.GetInstance().ExecuteCommand
                    (new ChangeMTCAutoStop(mtcShowIndex, mtcShow.AutoStopAction, (long)newDelay),
                    ActionKind.None, true, false);
            }
        }

        #endregion UIEventHandlers
    }
}
