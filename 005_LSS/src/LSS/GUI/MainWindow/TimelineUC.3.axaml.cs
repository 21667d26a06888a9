/*
 * Handles two kinds of context-menu clicks on the timeline: track-menu items, including confirmed
 * deletion of a track, and the show's playback-source menu (clock, music, MTC, opening a music
 * file, MTC settings). Timeline and workspace data are read and changed only inside LockManager
 * write locks, and each lock is released before any dialog is awaited and taken again afterwards.
 * Source changes go through ApplicationHost.ExecuteCommand as a MultiCommand2 that pairs a
 * StopShowAction with the action that follows it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.GUI.Core.EventsResultArgs;
using LSS.GUI.Core.Events.Interfaces;
using LSS.GUI.Core.Interfaces.Settings;
using LSS.GUI.Core.SignalsManager;
using LSS.GUI.MainWindow.Timelines.Interfaces;
using LSS.GUI.MainWindow.Timelines.PitchRendering.Data;
using LSS.Interfaces.Settings.Synchronizer;
using LSS.Settings.Synchronizer;
using LSS.Settings.Synchronizer.Intefaces;
using LSS.GUI.Support;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using System;
using Spectra;
using Avalonia.Platform;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using LSS.GUI.Timelines;
using LSS.Stage.Camera;
using FenbeRa.SystemUtils;
using LSS.GUI.MainWindow.MainWindowControl;
using LSS.GUI.MainWindow.Dispatching;
using NP.Utilities;
using LSS.GUI.Core;
using System.Drawing;
using LSS.StageVisualization3D;
using LSS.MIDIWriter;
using LSS.GUI.MainWindow.Timelines.MIDI;
using LSS.GUI.Server;
using LSS.MediaParsers;
using Avalonia.Input;
using Microsoft.Win32;
using LSS.Interfaces.Timelines;
using LSS.Commands.Results;
using LSS.Commands.Binding;
using LSS.Controls;
using LSS.GUI.Controls;
using LSS.Commands.Controls;
using LSS.Commands.Controls.Animation;
using LSS.GUI.MainWindow.Timelines.Actions;
using LSS.Commands.Controls.Animation.Audio;
using LSS.Actions;
using LSS.GUI.MainWindow.LaserAnimation;
using LSS.Commands.Controls.MTCs;
using LSS.Commands.Controls.Shows;

namespace LSS.GUI.MainWindow 
{
    public partial class TimelineUC : ChildWidget 
    {
        /// <summary>
        /// Ignores senders that are not MenuItems. "Delete Track" gets its own path that may ask
        /// for confirmation; every other item is dispatched by its extracted title.
        /// </summary>
        private async void ShowRightMouseMenu(object sender)
        {
            if (!(sender is MenuItem menuItem))
            {
                return;
            }

            // The menu item is matched by its visible header text, so renaming the header in the
            // menu would send deletion down the generic path.
            if(menuItem.Header.ToStr() == "Delete Track")
            {
                var hasAnimation = false;
                // The animation check runs under the lock, but the lock is released before the
                // confirmation dialog is awaited, so the UI thread does not hold it while waiting
                // for the user.
                using (LockManager.Instance.WriteLock())
                {
                    var selectedTrackIds = leftPanel.LastHighlightedLine;

                    // Guards the highlighted index against both ends: a negative value, or one
                    // equal to or above Lines.Count, counts as having no animations and falls
                    // through to deletion without a prompt.
                    if (selectedTrackIds >= 0
                        && selectedTrackIds < timeline.Lines.Count
                        && timeline.Lines[selectedTrackIds].animations.Count > 0)
                    {
                        hasAnimation = true;
                    }
                }

                if (hasAnimation)
                {
                    var confirmBox = MessageBoxManager.GetMessageBoxStandard(
                        new MessageBoxStandardParams
                        {
                            ContentTitle = "",
                            ContentMessage = "Do you want to delete the track that contains animations?",
                            ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                            Icon = MsBox.Avalonia.Enums.Icon.None,
                            WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                            WindowIcon = new WindowIcon(
                                AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
                        }
                        );

                    // The dialog is modal to ParentWindow, and its result is checked after the
                    // await, outside any lock.
                    var result = await confirmBox.ShowWindowDialogAsync(ParentWindow);

                    if (result == ButtonResult.Yes)
                    {
                        // LastHighlightedLine is read again after the dialog closes, so deletion
                        // uses the line highlighted at that moment, not the one that was checked
                        // for animations.
                        using (LockManager.Instance.WriteLock())
                        {
                            DeleteTrack(leftPanel.LastHighlightedLine);
                        }
                    }
                }
                else
                {
                    DeleteTrack(leftPanel.LastHighlightedLine);
                }
                
            }
            else
            {
                using (LockManager.Instance.WriteLock())
                {
                    // Any other track-menu item is handled under the write lock, keyed by the
                    // title taken from the item.
                    OnMenuItemTriggered(this.ExtractTitleFromMenuItem(menuItem));
                }
            }
        }

        /// <summary>
        /// Switches the current show's synchronization source, or opens a music file or the MTC
        /// settings, depending on which menu item raised the event.
        /// </summary>
        private async void ControlMenuItemTriggered(object sender)
        {
            if (!(sender is MenuItem))
            {
                return;
            }

            // Stays -1 only if the locked block below is skipped; every early return in that block
            // leaves the method entirely.
            int targetIdx = -1;

            using (LockManager.Instance.WriteLock())
            {
                if (this.timeline == null)
                {
                    return;
                }

                var tl = this.timeline.GetShow();

                if(tl == null)
                {
                    return;
                }

                var workspace = ApplicationHost.GetInstance().Context.Workspace;

                // The show's position in WEShows is what SetPlayerSourceAction receives; if the
                // show is not in the list, IndexOf yields -1 and that value is passed on.
                targetIdx = workspace.WEShows.IndexOf(tl);

                var nSyncr = tl.Synchronization;

                // Each of the three source items does nothing when its synchronizer type is
                // already selected. Otherwise it stops the show and then sets the new source type,
                // all inside this lock.
                if (sender == this.clockSourceMenuItem)
                {
                    if(nSyncr.SelectedSynchronizer.GetType() == typeof(ClockSynchronizer))
                    {
                        return;
                    }

                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new StopShowAction(0L, true),
                        new SetPlayerSourceAction(targetIdx, typeof(ClockSynchronizer), ""),
                        true, ""
                        ), ActionKind.None, true, false);
                    return;
                }
                else if (sender == this.musicSourceMenuItem)
                {
                    if (nSyncr.SelectedSynchronizer.GetType() == typeof(AudioSynchronizer))
                    {
                        return;
                    }

                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new StopShowAction(0L, true),
                        new SetPlayerSourceAction(targetIdx, typeof(AudioSynchronizer), ""),
                        true, ""
                        ), ActionKind.None, true, false);
                    return;
                }
                else if (sender == this.mtcSourceMenuItem)
                {
                    if (nSyncr.SelectedSynchronizer.GetType() == typeof(MtcSynchronizer))
                    {
                        return;
                    }

                    ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new StopShowAction(0L, true),
                        new SetPlayerSourceAction(targetIdx, typeof(MtcSynchronizer), ""),
                        true, ""
                        ), ActionKind.None, true, false);
                    return;
                }
            }

            // The file-open and MTC-settings branches run after the lock is released, because they
            // wait on dialogs; targetIdx keeps the value computed above.
            if (sender == this.openMusicFileSourceMenuItem)
            {
                var fileDialog = new OpenFileDialog();

                fileDialog.Title = "Open music file";
                fileDialog.Filters.Add(new FileDialogFilter()
                {
                    Name = "Files",
                    Extensions = { "wav", "mp3" }
                });

                // Show the file dialog
                var result = await fileDialog.ShowAsync(this.ParentWindow);

                // A cancelled dialog (null) or a multi-file result is ignored; exactly one chosen
                // file continues.
                if (result != null && result.Length == 1)
                {
                    var fileName = result[0];

                    var mp3ToWavConverter = new MP3ToWavConverter(this.ParentWindow);

                    // The chosen file goes through the converter, and an empty returned name is
                    // treated as no usable WAV, so no source change is issued.
                    var wavFileName = await mp3ToWavConverter.ConvertToWav(fileName);

                    if (wavFileName != "")
                    {
                        // The lock is taken again only for the command that stops the show and
                        // sets the audio source to the converted file.
                        using (LockManager.Instance.WriteLock())
                        {
                            ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                        new StopShowAction(0L, true),
                        new SetPlayerSourceAction(targetIdx, typeof(AudioSynchronizer), wavFileName),
                        true, ""
                        ), ActionKind.None, true, false);
                        }
                    }
                }
            }

            if (sender == this.openMTCSettingsMenuItem)
            {
                // The controls window is opened against the previously last-opened window before
                // the MTC group and this show's MTC entry are selected.
                var controlsWindow = new ControlsWindow();

                controlsWindow.OpenDialog(ApplicationHost.GetInstance().Context.PrevLastOpenedWindow, true);

                using (LockManager.Instance.WriteLock())
                {
                    if (this.timeline != null)
                    {
                        var tl = this.timeline.GetShow();

                        if (tl != null)
                        {
                            var workspace = ApplicationHost.GetInstance().Context.Workspace;

                            // The index is looked up again under a fresh lock rather than reusing
                            // targetIdx, so the selection uses the show's current position in
                            // WEShows.
                            targetIdx = workspace.WEShows.IndexOf(tl);

                            ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(
                            new SelectControl(typeof(MtcShowGroup)),
                            new SelectMTC(targetIdx),
                            true, ""
                            ), ActionKind.None, true, false);
                        }
                    }
                }
            }
        }
    }
}
