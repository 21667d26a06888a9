/*
 * Handles the timeline's two context menus: one for track rows and one for choosing what drives a
 * show's playback. Track deletion checks the highlighted row under the write lock and asks the
 * user to confirm only when that track holds animations; other track items are routed by their
 * extracted title to OnMenuItemTriggered. A source change is sent as a composite command that
 * stops the show and then sets the player source, run through the application controller while the
 * write lock is held. Dialogs are awaited with the lock released, and the lock is taken again
 * before anything is changed afterwards.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using LSS.Commands.Controls;
using LSS.Commands.Controls.MTCs;
using LSS.GUI.Controls;
using LSS.GUI.Timelines;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using NP.Ava.UniDock;
using NP.Utilities;
using ReactiveUI;
using Bounds = Avalonia.Rect;

namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
        protected async void OnTrackItemMenuClicked(object? sender, RoutedEventArgs e)
        {
            if (sender is not MenuItem menuItem)
            {
                return;
            }

            // The header must equal "Delete Track" exactly; any other header goes to the generic
            // dispatch at the bottom.
            if (ObjUtils.ToStr(menuItem.Header) == "Delete Track")
            {
                bool hasAnimations = false;

                // The lock covers only this read and is released before the confirmation dialog is
                // awaited.
                using (var l = LockManager.Instance.WriteLock())
                {
                    int line = leftPanel.LastHighlightedLine;
                    // A negative or too-large line counts as having no animations, so it falls to
                    // the branch that deletes with no prompt.
                    if (0 <= line && line < timeline.Tracks.Count && timeline.Tracks[line].Animations.Count != 0)
                    {
                        hasAnimations = true;
                    }
                }

                if (hasAnimations)
                {
                    var msgParams = new MessageBoxStandardParams
                    {
                        ContentTitle = "",
                        ContentMessage = "Do you want to delete the track that contains animations?",
                        ButtonDefinitions = ButtonEnum.YesNo,
                        Icon = Icon.None,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
                    };

                    var box = MessageBoxManager.GetMessageBoxStandard(msgParams);
                    var result = await box.ShowWindowDialogAsync(ParentWindow);
                    if (result == ButtonResult.Yes)
                    {
                        using (var m = LockManager.Instance.WriteLock())
                        {
                            // The highlighted line is read again here, after the dialog closes,
                            // rather than reusing the value checked above.
                            DeleteTrack(leftPanel.LastHighlightedLine);
                        }
                    }
                }
                else
                {
                    // Tracks with no animations are deleted at once, with no confirmation.
                    DeleteTrack(leftPanel.LastHighlightedLine);
                }
            }
            else
            {
                using (var l = LockManager.Instance.WriteLock())
                {
                    // The title pulled from the menu item decides which action OnMenuItemTriggered
                    // runs, all under the write lock.
                    OnMenuItemTriggered(ExtractTitleFromMenuItem(menuItem));
                }
            }
        }

        // The name the code-built view (src/DALDAREL/GUI/MainWindow/TimelineUC.2.axaml.cs) hooks the
        // five player-source menu items to.
        private void playerSourceContextMenuItem_Click(object? sender, RoutedEventArgs e) => OnMusicSourceMenuItemClicked(sender, e);

        protected async void OnMusicSourceMenuItemClicked(object? sender, RoutedEventArgs e)
        {
            MenuItem? menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            // Starts at -1 and is set from the workspace show list inside the lock; the open-file
            // branch reuses this value after that lock is released.
            int showIdx = -1;

            using (var l = LockManager.Instance.WriteLock())
            {
                if (timeline == null)
                {
                    return;
                }

                var ws = timeline.Show;
                if (ws == null)
                {
                    return;
                }

                var context = ApplicationController.GetInstance().Context;
                var workspace = context.Workspace;

                // This index is what SetPlayerSourceAction uses to find the show.
                showIdx = workspace.WEShows.IndexOf(ws);

                var sync = ws.Synchronization;

                if (sender == clockSourceMenuItem)
                {
                    // Choosing the source that is already active returns before any command is
                    // built, so the show is not stopped.
                    if (sync.SelectedSynchronizer.GetType() == typeof(ClockSynchronizer))
                    {
                        return;
                    }

                    // The stop runs before the source change inside one composite command; the
                    // empty string passes no file path.
                    var localClockCmd = new CompositeCommand(
                        new StopShowAction(0L, true),
                        new SetPlayerSourceAction(showIdx, typeof(ClockSynchronizer), ""),
                        true,
                        "");

                    ApplicationController.GetInstance().ExecuteCommand(
                        localClockCmd, ActionKind.None, true, false);
                    return;
                }
                else if (sender == musicSourceMenuItem)
                {
                    // Same early return as the clock case, for music.
                    if (sync.SelectedSynchronizer.GetType() == typeof(MusicSynchronizer))
                    {
                        return;
                    }

                    var musicSourceCmd = new CompositeCommand(
                        new StopShowAction(0L, true),
                        new SetPlayerSourceAction(showIdx, typeof(MusicSynchronizer), ""),
                        true,
                        "");

                    ApplicationController.GetInstance().ExecuteCommand(
                        musicSourceCmd, ActionKind.None, true, false);
                    return;
                }
                else if (sender == mtcSourceMenuItem)
                {
                    // Same early return for MIDI timecode.
                    if (sync.SelectedSynchronizer.GetType() == typeof(MidiTimecodeSynchronizer))
                    {
                        return;
                    }

                    var mtcCmd = new CompositeCommand(
                        new StopShowAction(0L, true),
                        new SetPlayerSourceAction(showIdx, typeof(MidiTimecodeSynchronizer), ""),
                        true,
                        "");

                    ApplicationController.GetInstance().ExecuteCommand(
                        mtcCmd, ActionKind.None, true, false);
                    return;
                }
            }

            // Only these two dialog branches reach here, since each source branch above returns
            // while still inside the lock.
            if (sender == openMusicFileSourceMenuItem)
            {
                // Create an open file dialog
                OpenFileDialog dialog = new OpenFileDialog();

                // Set the title
                dialog.Title = "Open music file";

                dialog.Filters.Add(new FileDialogFilter
                {
                    Name = "Files",
                    Extensions = { "wav", "mp3" }
                });
                // Show the dialog and handle the result
                string[]? result = await dialog.ShowAsync(ParentWindow);
                // Only a single chosen file is used; a cancelled dialog (null) or several files do
                // nothing.
                if (result != null && result.Length == 1)
                {
                    var localResult = result[0];


                    var converter = new MP3ToWavConverter(ParentWindow);

                    // The chosen file goes through MP3ToWavConverter, and the path it returns, not
                    // the original one, becomes the music source; an empty result skips the
                    // command.
                    var outResult = await converter.ConvertToWav(localResult);
                    if (outResult != "")
                    {
                        using (var m = LockManager.Instance.WriteLock())
                        {
                            // Unlike the music menu item, this runs even when music is already the
                            // source, so picking a file always stops the show and loads the new
                            // path.
                            var openMusicCmd = new CompositeCommand(
                                new StopShowAction(0L, true),
                                new SetPlayerSourceAction(showIdx, typeof(MusicSynchronizer), outResult),
                                true,
                                "");

                            ApplicationController.GetInstance().ExecuteCommand(
                                openMusicCmd, ActionKind.None, true, false);
                        }
                    }
                }
            }
            else if (sender == openMTCSettingsMenuItem)
            {
                var mtcWindow = new ControlsWindow();

                // OpenDialog is not awaited; the selection commands below are issued right after
                // it returns.
                mtcWindow.OpenDialog(
                    ApplicationController.GetInstance().Context.PrevLastOpenedWindow, true);

                using (var ml = LockManager.Instance.WriteLock())
                {
                    // The show and its index are read again under a fresh lock; if the show is
                    // gone, no selection is made.
                    var ws2 = timeline.Show;
                    if (ws2 == null)
                    {
                        return;
                    }

                    var workspace2 = ApplicationController.GetInstance().Context.Workspace;

                    showIdx = workspace2.WEShows.IndexOf(ws2);

                    var selectControlCmd = new SelectControl(
                        typeof(MtcShowCollection)
                    );

                    var selectMtcCmd = new SelectMTC(
                        showIdx
                    );

                    // Selecting the MTC show collection first and then the entry at this show's
                    // index makes the opened controls window point at this show's MTC settings.
                    var cmd = new CompositeCommand(
                        selectControlCmd,
                        selectMtcCmd,
                        true,
                        ""
                    );

                    ApplicationController.GetInstance().ExecuteCommand(
                        cmd, ActionKind.None, true, false);
                }
            }
        }
    }
}
