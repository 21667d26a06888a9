/*
 * Decides whether to offer a newer release in a modal dialog. It fetches update information, then
 * reads the installed version, the last-shown date and the last-shown server version under the
 * shared read lock. It shows NewVersionWindow over this window only when three things hold: the
 * server version is ahead, the prompt is due again, and the last opened window is a MainWindow.
 * Any exception along the way is logged rather than rethrown.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using LSS;
using LSS.Audio.Waves.SoundRecorders.NAudioRecorders;
using LSS.GUI;
using LSS.GUI.Avasys;
using LSS.GUI.Jerks;
using LSS.GUI.MainWindow;
using LSS.GUI.Others;
using LSS.GUI.Reports;
using LSS.GUI.SettingsEditor;
using LSS.GUI.TextEditors;
using LSS.GUIUtils.Tools.FormResources;
using LSS.GUIUtils.Win32;
using LSS.SubProcesses.Ffmpeg;
using LSS.Twig;
using LSS4.LSSletClient;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using Newtonsoft.Json.Linq;
using Spectra;
using System;
using System.Reactive;
using LSS.GUIUtils.Tools;
using static System.Net.Mime.MediaTypeNames;
using static Spectra.SpectraImpl;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Tmds.DBus.Protocol;
using LSS.Tasks.TaskNames.Recorder;
using System.Collections.Immutable;
using LSS.Tasks.TaskNames.Update;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using LSS.WebServer;
using System.Net.Http;
using LSS.GUIUtils;
using LSS.ParameterDefinations;
using LSS.Tasks.TaskNames;
using FenbeRa.Notifications;
using LSS.Third_Party;
using NAudio.Wave;
using Avalonia.Controls.ApplicationLifetimes;
using LSS.GUI.Responsibilities;
using FenbeRa.SystemUtils;
using System.IO.Compression;
using LSS.Tasks.TaskNames.Export;
using System.Threading.Channels;
using LSS.GUI.Avasys.SkiaSharpGraphics;
using LSS.GUI.Avasys.SkiaSharpGraphics.FrameRenderers;
using LSS.Stations;
using static LSS.Recorder;
using static SkiaSharp.HarfBuzz.SKShaper;
using SkiaSharp;
using Timer = System.Timers.Timer;
using LSS.Responsibilities;
using LSS.GUI.SettingsEditor.AdvancedTools.VisualElements;
using Egorozh.ColorPicker;
using NP.Ava.Visuals;
using LSS.GUI.TextEditors.Translations;
using LSS.Execution;
using Avalonia.Rendering.SceneGraph;
using NP.Ava.Visuals.Behaviors;
using NP.Utilities;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using LSS.GUI.Others.Documentation;
using FenbeRa.Constants;
using Ionic.Zlib;
using static LSS.SubProcesses.Ffmpeg.FfmpegUtils.FFMEG;
using Avalonia.Skia;
using Avalonia.Metadata;
using Window = Avalonia.Controls.Window;
using Color = Avalonia.Media.Color;
using LSS.GUI.Workspace.Previews;
using NP.Ava.UniDock;
using Avalonia.Media.Transformation;
using Avalonia.Media.Immutable;
using SkiaSharp.HarfBuzz;
using Avalonia.Automation;
using Melanchall.DryWetMidi.Core;
using static LSS.GUIUtils.MPInputOutputDevicesPanel;
using Expression = System.Linq.Expressions.Expression;
using MusicPlayerReactive;
using Avalonia.Styling;
using System.Reactive.Subjects;
using MusicPlayerReactive.Indicators;
using LSS.Tasks.TaskNames.RFont;
using LSS.Audio.Waves.SoundPlayers;
using LSS.Audio.Waves.SoundRecorders;
using NAudio.CoreAudioApi;

namespace LSS.GUI.MainWindow
{
    public partial class MainWindow : LSSWindow
    {
        //////// Check for new version ////////
        #region Check for new version
        private async void CheckForNewVersionAsync()
        {
            // The method is async void, so no caller awaits it; this try is what keeps a failed
            // check or dialog from escaping as an unhandled exception.
            try
            {
                // A null result means there is nothing to offer, and the check ends without
                // touching any shared state.
                var info = await VersionChecker.CheckForUpdateAsync();
                if (info == null)
                    return;

                // These locals take copies of the shared values inside the lock, so the
                // comparisons below run after the lock is released.
                bool shouldShow = false;
                string currentVersion = "";
                DateTime? lastShown = null;
                string lastServerVersion = "";

                // Only reads happen here, so a read lock is enough and writers are blocked just
                // for these three assignments.
                using (LockManager.Instance.ReadLock())
                {
                    currentVersion = this.AppContext.Info.ProductVersion;
                    lastShown = ApplicationHost.GetInstance().Context.LastNewVersionWindowShownDate;
                    lastServerVersion = ApplicationHost.GetInstance().Context.LastShownServerVersion;
                }

                // Check if the current version is older than the server version
                if (VersionChecker.CompareVersions(currentVersion, info.GetText()) >= 0)
                    return;

                // Check if user has dismissed this version recently (within 30 days)
                if (!lastShown.HasValue)
                {
                    shouldShow = true;
                }
                else
                {
                    // DateTime.Now is compared with the stored date, so both are expected to be
                    // local times.
                    var timeSinceLastShown = DateTime.Now - lastShown.Value;
                    // Worked example: shown 10 days ago for the same server text gives no dialog;
                    // shown 31 days ago gives one; a different server text gives one whatever the
                    // date.
                    if (timeSinceLastShown > TimeSpan.FromDays(30) || lastServerVersion != info.GetText())
                    {
                        shouldShow = true;
                    }
                }

                if (!shouldShow)
                    return;

                LSSWindow lastOpenedWindow;
                // The last opened window is read under its own short lock, after the cheaper
                // version and date checks have already passed.
                using (LockManager.Instance.ReadLock())
                {
                    lastOpenedWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
                }

                // Only show the dialog if this is the main window
                if (lastOpenedWindow == null || lastOpenedWindow.GetType() != typeof(MainWindow))
                    return;

                // The version text and its label are set before the window is shown, so it opens
                // already filled in.
                var newVersionWindow = new NewVersionWindow();
                newVersionWindow.SetVersionInfo(info.GetText(), info.GetLabel());
                // ShowDialog is modal with this window as owner, and the method finishes only
                // after the user closes it.
                await newVersionWindow.ShowDialog(this);
            }
            catch (Exception ex)
            {
                // Silently fail - don't break the app if version check fails
                EZLogger.Error($"CheckForNewVersionAsync error: {ex.Message}");
            }
        }
        #endregion
    }
}
