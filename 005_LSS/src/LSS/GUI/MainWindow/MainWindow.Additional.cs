/*
 * Handles closing the main window and exporting the workspace or the selected bank. Shared
 * application state is read and changed only inside LockManager write-lock blocks, and dialogs are
 * awaited outside those blocks. When changes are flagged or an imported workspace path is set,
 * closing asks whether to save and then saves through SaveWorkspaceAction and SaveSettingsAction
 * or through Save and SaveAs. The exports pick a target path with a SaveFileDialog and pass the
 * work to the task machine through AccessThreadSafeApi.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using LSS;
using LSS.GUI;
using LSS.GUI.MainWindow;
using LSS.GUI.Others;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using Newtonsoft.Json.Linq;
using Spectra;
using System;
using System.Reactive;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Tmds.DBus.Protocol;
using System.Collections.Immutable;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using NAudio.Wave;
using Avalonia.Controls.ApplicationLifetimes;
using FenbeRa.SystemUtils;
using System.IO.Compression;
using System.Threading.Channels;
using static SkiaSharp.HarfBuzz.SKShaper;
using SkiaSharp;
using Timer = System.Timers.Timer;
using Egorozh.ColorPicker;
using NP.Ava.Visuals;
using Avalonia.Rendering.SceneGraph;
using NP.Ava.Visuals.Behaviors;
using NP.Utilities;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using Ionic.Zlib;
using Avalonia.Skia;
using Avalonia.Metadata;
using Window = Avalonia.Controls.Window;
using Color = Avalonia.Media.Color;
using NP.Ava.UniDock;
using Avalonia.Media.Transformation;
using Avalonia.Media.Immutable;
using SkiaSharp.HarfBuzz;
using Avalonia.Automation;
using Melanchall.DryWetMidi.Core;
using Expression = System.Linq.Expressions.Expression;
using Avalonia.Styling;
using System.Reactive.Subjects;


namespace LSS.GUI.MainWindow;

public partial class MainWindow : LSSWindow
{
    #region Window Lifecycle
    /// <summary>
    /// Returns true when the window may close and false to keep it open; No closes without saving,
    /// Cancel keeps it open, and any other button result, including None, lets it close.
    /// </summary>
    async private Task<bool> AskApprovalForWindowClosingAsync()
    {
        bool changesToSave = false;
        using (LockManager.Instance.WriteLock())
        {
            // The temporary top panel is hidden before the question dialog appears.
            this.HideTemporaryTopPanel();

            // A non-empty ImportedWorkspacePath counts as unsaved work even when ChangesDetected
            // is false.
            changesToSave = WindowContext.ChangesDetected || AppContext.Paths.ImportedWorkspacePath != "";
        }

        if (!changesToSave)
            return true;

        var result = await ShowQuestionDialogToSave();
        if (result == ButtonResult.Yes)
        {
            String workspacePath = "";
            using (LockManager.Instance.WriteLock())
            {
                workspacePath = ApplicationHost.GetInstance().Context.Paths.WorkspacePath;
            }

            // An empty workspace path means the workspace has no file yet, so SaveAs picks one; if
            // SaveAs reports false, closing is called off.
            if (workspacePath == "")
            {
                bool saved = await SaveAs();
                if (!saved)
                    return false;
            }
            else
            {
                using (LockManager.Instance.WriteLock())
                {
                    // Both commands run in order under one write lock, and the flag is then
                    // cleared so a later close attempt does not ask again.
                    ApplicationHost.GetInstance().ExecuteCommand(new SaveWorkspaceAction(workspacePath, false), ActionKind.None, true, false);
                    ApplicationHost.GetInstance().ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);
                    this.WindowContext.ChangesDetected = false;
                }
            }

            return true;
        }

        if (result == ButtonResult.Cancel)
            return false;

        return true;
    }

    /// <summary>
    /// Differs from the normal close path in three ways: None counts as Cancel, Yes goes through
    /// Save without checking its outcome, and AppState.StopSession runs on every path that allows
    /// closing.
    /// </summary>
    async private Task<bool> AskApprovalForEmergentWindowClosingAsync()
    {
        bool changesToSave = false;
        using (LockManager.Instance.WriteLock())
        {
            changesToSave = WindowContext.ChangesDetected || AppContext.Paths.ImportedWorkspacePath != "";
        }

        if (changesToSave)
        {
            var result = await ShowQuestionDialogToSave();
            if (result == ButtonResult.Yes)
            {
                await Save();
            }
            else if (result == ButtonResult.Cancel || result == ButtonResult.None)
                return false;
        }

        AppState.StopSession();
        return true;
    }
    #endregion

    #region Workspace creation and import
    /// <summary>
    /// Returns false when the dialog ends without a path, and true once the exporter has been
    /// handed to the task machine.
    /// </summary>
    async internal Task<bool> ExportWorkspaceAsync()
    {
        string askedFileName = "";

        using (LockManager.Instance.WriteLock())
        {
            // The initial name drops the folder and extension, so a workspace at C:\ws\song.ls4 is
            // offered as "song".
            askedFileName = System.IO.Path.GetFileNameWithoutExtension(this.AppContext.Paths.WorkspacePath);

            this.HideTemporaryTopPanel();
        }

        var dialog = new SaveFileDialog();
        dialog.Title = "Export workspace";
        dialog.InitialFileName = askedFileName;
        dialog.Filters.Add(new FileDialogFilter() { Name = "Files", Extensions = { "ls4" } });

        // The guard is created only on Windows and disposed in finally, so it is released even if
        // ShowAsync throws.
        Win32WinDMinimizeOwnerGuard? guard = null;
        if (OperatingSystem.IsWindows())
        {
            guard = new Win32WinDMinimizeOwnerGuard(this, null);
        }

        string? response;
        try
        {
            response = await dialog.ShowAsync(this);
        }
        finally
        {
            guard?.Dispose();
        }

        // Both null and an empty string mean the user cancelled.
        if (response == null || response.Length == 0)
            return false;

        using (LockManager.Instance.WriteLock())
        {
            // The export runs through the task machine with the chosen path, and settings are
            // saved afterwards inside the same lock.
            ApplicationHost.GetInstance().TaskMachine.AccessThreadSafeApi(
                new WorkspaceExporter(response));

            ApplicationHost.GetInstance().ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);
        }

        return true;
    }
    #endregion

    #region Bank Files
    /// <summary>
    /// The method is async void, so callers cannot await it or learn whether the export was
    /// started; a cancelled dialog just returns.
    /// </summary>
    async internal void ExportBankAsync()
    {
        String? fileName = "";
        using (LockManager.Instance.WriteLock())
        {
            this.HideTemporaryTopPanel();

            // The bank name becomes the initial file name in the dialog.
            fileName = this.AppContext.SelectedBank.Name;
        }

        var dialog = new SaveFileDialog();
        dialog.Title = "Export Bank";
        dialog.InitialFileName = fileName;
        dialog.DefaultExtension = "ls4eb";
        dialog.Filters.Add(new FileDialogFilter() { Name = "LSS4 bank", Extensions = { "ls4eb" } });

        Win32WinDMinimizeOwnerGuard? guard = null;
        if (OperatingSystem.IsWindows())
        {
            guard = new Win32WinDMinimizeOwnerGuard(this, null);
        }

        string? path;
        try
        {
            path = await dialog.ShowAsync(this);
        }
        finally
        {
            guard?.Dispose();
        }

        if (path == null || path.Length == 0)
            return;

        using (LockManager.Instance.WriteLock())
        {
            // GetExtension keeps the leading dot, so "bank.ls2eb" gives ".ls2eb"; the comparison
            // below is case-sensitive, so ".LS2EB" yields false.
            var ext = System.IO.Path.GetExtension(path);

            ApplicationHost.GetInstance().TaskMachine.AccessThreadSafeApi(
                new BankExporter(path,
                    this.AppContext.SelectedBank,
                    ext == ".ls2eb"));

            // ChangesDetected is cleared once the export has been handed off.
            this.WindowContext.ChangesDetected = false;
        }
    }
    #endregion
}
