/*
 * Imports a zipped workspace package and provides the undoable command that inserts a segment into
 * an LED strip. For the importer, TryPrepareWorkspace validates the package, unpacks it beside
 * itself into a uniquely named folder and returns the single .ls4 file found there.
 * OnWorkspacePathReady stores that path, and OnFinished offers to move the package to the system
 * trash. The command stores a strip address and a segment copy, inserts a clone on Execute and
 * removes the segment on InvExecute, then redraws whichever mapping editor is open.
 */
global using InsertStripSegmentAction = InsertStripSegmentCommand;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;
using ReactiveUI;
using Avalonia.Collections;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using LSS;
using LSS.GUI;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;
using FenbeRa.Xml;
using Avalonia.Controls.Templates;
using SearchOption = System.IO.SearchOption;

public sealed class WorkspacePackageImporter : WorkspaceLoader
{
    /// <summary>
    /// Full path of the validated package, read by OnFinished to decide whether to offer deleting
    /// it; cleared at the start of each preparation.
    /// </summary>
    private string PackagePath;

    /// <summary>The workspace package (or workspace file) to load.</summary>
    public WorkspacePackageImporter(string filePath)
    {
        FilePath = filePath;
    }

    /// <summary>
    /// Returns true with normalizedValue set to the imported .ls4 path, or false with error set.
    /// The archive is first extracted to a hidden temporary folder next to the package and only
    /// then moved to a free folder name in that same directory, so a failed extraction does not
    /// land under the final name. Any failure after the move deletes the moved folder again.
    /// </summary>
    protected override bool TryPrepareWorkspace(MainViewModel api, string value, out string normalizedValue, out string error)
    {
        normalizedValue = "";
        error = "";
        PackagePath = "";

        if (string.IsNullOrWhiteSpace(value))
        {
            error = "Workspace package path is empty.";
            return false;
        }

        // Relative paths are resolved against the current directory before the existence check.
        string fullPath = Path.GetFullPath(value);
        if (!File.Exists(fullPath))
        {
            error = "\"" + fullPath + "\" doesn't exist.";
            return false;
        }

        if (!IsSupportedPackage(fullPath))
        {
            error = "Unsupported package extension \"" + Path.GetExtension(fullPath) + "\".";
            return false;
        }

        PackagePath = fullPath;

        string packageDirectory = Path.GetDirectoryName(fullPath);
        if (string.IsNullOrWhiteSpace(packageDirectory))
        {
            error = "Cannot resolve package directory.";
            return false;
        }

        // Example: /shows/Gala.lss4pack extracts into /shows/.Gala-import- followed by 32 hex
        // digits, and ends up in /shows/Gala, or in Gala-1, Gala-2 and so on if that name is
        // taken.
        string packageName = SanitizeFileName(Path.GetFileNameWithoutExtension(fullPath));
        string importTempDirectory = Path.Combine(
            packageDirectory,
            "." + packageName + "-import-" + Guid.NewGuid().ToString("N"));
        string importedDirectory = FindAvailableDirectory(packageDirectory, packageName);
        bool importedWorkspaceMoved = false;

        try
        {
            Directory.CreateDirectory(importTempDirectory);
            ZipFile.ExtractToDirectory(fullPath, importTempDirectory);

            // When the archive wraps everything in one top-level folder, that folder becomes the
            // workspace and the emptied temp folder is removed in finally. Otherwise the temp
            // folder itself is renamed, and importTempDirectory is cleared so finally does not
            // delete the imported workspace.
            string importRoot = GetPackageRoot(importTempDirectory);
            if (string.Equals(importRoot, importTempDirectory, StringComparison.OrdinalIgnoreCase))
            {
                Directory.Move(importTempDirectory, importedDirectory);
                importTempDirectory = "";
            }
            else
            {
                Directory.Move(importRoot, importedDirectory);
            }

            // From here on, importedDirectory holds this import's files, so the code after the
            // catch blocks removes it on failure.
            importedWorkspaceMoved = true;

            string importedWorkspacePath = FindWorkspaceFile(importedDirectory, out error);
            // Empty means FindWorkspaceFile rejected the package and has already set error.
            if (importedWorkspacePath == "")
            {
                DeleteDirectoryIfExists(importedDirectory);
                return false;
            }

            normalizedValue = importedWorkspacePath;
            return true;
        }
        catch (InvalidDataException ex)
        {
            error = "The package format is incorrect. " + ex.Message;
        }
        catch (IOException ex)
        {
            error = "Cannot import workspace package. " + ex.Message;
        }
        catch (UnauthorizedAccessException ex)
        {
            error = "Cannot access workspace package path. " + ex.Message;
        }
        catch (Exception ex)
        {
            error = "Import failed. " + ex.Message;
        }
        finally
        {
            // Runs on success and failure alike; the empty check skips the case where the temp
            // folder was itself moved into place.
            if (importTempDirectory != "" && Directory.Exists(importTempDirectory))
            {
                DeleteDirectoryIfExists(importTempDirectory);
            }
        }

        // Reached only after an exception, since every path through the try returns; undoes a move
        // that completed before the failure.
        if (importedWorkspaceMoved && Directory.Exists(importedDirectory))
        {
            DeleteDirectoryIfExists(importedDirectory);
        }

        return false;
    }

    protected override void OnWorkspacePathReady(MainViewModel api, string value)
    {
        api.Paths.ImportedWorkspacePath = value;
    }

    /// <summary>
    /// Skips the prompt when no package was validated or the package has since disappeared. The
    /// prompt is posted through the UI dispatcher, and its returned task is discarded, so
    /// OnFinished does not wait for the user's answer.
    /// </summary>
    protected override void OnFinished(MainViewModel api)
    {
        base.OnFinished(api);

        if (string.IsNullOrWhiteSpace(PackagePath) || !File.Exists(PackagePath))
        {
            return;
        }

        // Copied into a local so the posted callback uses the path as it is now, even if
        // PackagePath changes before the callback runs.
        string packagePathToDelete = PackagePath;
        UiDispatcher.PostWithWriteLock(state => { _ = AskDeletePackage(packagePathToDelete); }, null);
    }

    /// <summary>
    /// Accepts .lss4bundle and .lss4pack in any letter case; any other extension is rejected before
    /// extraction.
    /// </summary>
    private static bool IsSupportedPackage(string path)
    {
        string extension = Path.GetExtension(path);
        return string.Equals(extension, ".lss4bundle", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(extension, ".lss4pack", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Example: an archive holding only Gala/ yields temp/Gala, while one holding Gala/ plus a
    /// readme file, or two folders, yields the temp folder itself.
    /// </summary>
    private static string GetPackageRoot(string extractedDirectory)
    {
        string[] directories = Directory.GetDirectories(extractedDirectory);
        string[] files = Directory.GetFiles(extractedDirectory);

        if (directories.Length == 1 && files.Length == 0)
        {
            return directories[0];
        }

        return extractedDirectory;
    }

    /// <summary>
    /// Prefers a single .ls4 in the root, and two or more in the root is an error. With none in the
    /// root it searches all subfolders and requires exactly one. Returns empty with error set on
    /// failure.
    /// </summary>
    private static string FindWorkspaceFile(string directory, out string error)
    {
        error = "";

        List<string> rootLs4Files = FindWorkspaceFiles(directory, SearchOption.TopDirectoryOnly);
        if (rootLs4Files.Count == 1)
        {
            return rootLs4Files[0];
        }

        if (rootLs4Files.Count > 1)
        {
            error = "Package contains multiple .ls4 files in the workspace root.";
            return "";
        }

        List<string> allLs4Files = FindWorkspaceFiles(directory, SearchOption.AllDirectories);
        if (allLs4Files.Count == 0)
        {
            error = "Package does not contain any .ls4 workspace file.";
            return "";
        }

        if (allLs4Files.Count > 1)
        {
            error = "Package contains multiple .ls4 workspace files.";
            return "";
        }

        return allLs4Files[0];
    }

    private static List<string> FindWorkspaceFiles(string directory, SearchOption searchOption)
    {
        List<string> result = new List<string>();

        foreach (string file in Directory.GetFiles(directory, "*", searchOption))
        {
            if (string.Equals(Path.GetExtension(file), ".ls4", StringComparison.OrdinalIgnoreCase))
            {
                result.Add(file);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the first of baseName, baseName-1, baseName-2 and so on that names neither a folder
    /// nor a file.
    /// </summary>
    private static string FindAvailableDirectory(string parentDirectory, string baseName)
    {
        string candidate = Path.Combine(parentDirectory, baseName);
        int number = 1;

        while (Directory.Exists(candidate) || File.Exists(candidate))
        {
            candidate = Path.Combine(parentDirectory, baseName + "-" + number.ToString());
            number++;
        }

        return candidate;
    }

    /// <summary>
    /// Makes a package name usable as a folder name: null or blank becomes Workspace, each
    /// character the platform forbids in file names becomes an underscore, and . or .. becomes
    /// Workspace so the result cannot point at the current or parent folder.
    /// </summary>
    private static string SanitizeFileName(string value)
    {
        if (value == null)
        {
            value = "";
        }

        value = value.Trim();
        if (value == "")
        {
            value = "Workspace";
        }

        foreach (char invalidChar in Path.GetInvalidFileNameChars())
        {
            value = value.Replace(invalidChar, '_');
        }

        if (value == "." || value == "..")
        {
            value = "Workspace";
        }

        return value;
    }

    /// <summary>
    /// Best-effort recursive delete: every exception, including one for a missing folder, is
    /// swallowed, so cleanup does not replace the error already being reported.
    /// </summary>
    private static void DeleteDirectoryIfExists(string directory)
    {
        try
        {
            Directory.Delete(directory, true);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Checks again that the file exists because this runs later through the dispatcher. Only a Yes
    /// answer moves the package, and a failed move is shown as a warning dialog over the last
    /// opened window.
    /// </summary>
    private async Task AskDeletePackage(string packagePath)
    {
        if (!File.Exists(packagePath))
        {
            return;
        }

        string packageName = Path.GetFileName(packagePath);

        var deleteDialog = MessageBoxManager.GetMessageBoxStandard(
            new MessageBoxStandardParams
            {
                ContentTitle = "Import workspace",
                ContentMessage = "The workspace package \"" + packageName + "\" was imported successfully.\n\nDo you want to move the imported package to Trash?",
                ButtonDefinitions = ButtonEnum.YesNo,
                Icon = MsBox.Avalonia.Enums.Icon.Question
            });

        var deleteResult = await deleteDialog.ShowWindowDialogAsync(ApplicationHost.GetInstance().Context.LastOpenedWindow);

        if (deleteResult != ButtonResult.Yes)
        {
            return;
        }

        string error;
        if (!MoveFileToTrash(packagePath, out error))
        {
            var errorDialog = MessageBoxManager.GetMessageBoxStandard(
                new MessageBoxStandardParams
                {
                    ContentTitle = "Import workspace",
                    ContentMessage = "Unable to move package to Trash.\n" + error,
                    ButtonDefinitions = ButtonEnum.Ok,
                    Icon = MsBox.Avalonia.Enums.Icon.Warning
                });

            await errorDialog.ShowWindowDialogAsync(ApplicationHost.GetInstance().Context.LastOpenedWindow);
        }
    }

    /// <summary>
    /// Returns true when the file is already gone. Windows uses the Visual Basic recycle-bin
    /// delete, macOS asks Finder through osascript, and Linux runs gio trash. Other platforms, and
    /// any exception, return false with error set.
    /// </summary>
    private static bool MoveFileToTrash(string path, out string error)
    {
        error = "";

        if (!File.Exists(path))
        {
            return true;
        }

        try
        {
            if (OperatingSystem.IsWindows())
            {
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                return true;
            }
            else if (OperatingSystem.IsMacOS())
            {
                return RunProcess("/usr/bin/osascript", delegate(ProcessStartInfo processStartInfo)
                {
                    processStartInfo.ArgumentList.Add("-e");
                    // The path is placed inside an AppleScript string literal, so its backslashes
                    // and quotes are escaped first.
                    processStartInfo.ArgumentList.Add("tell application \"Finder\" to delete POSIX file \"" + EscapeAppleScript(path) + "\"");
                }, out error);
            }
            else if (OperatingSystem.IsLinux())
            {
                return RunProcess("gio", delegate(ProcessStartInfo processStartInfo)
                {
                    processStartInfo.ArgumentList.Add("trash");
                    // ArgumentList passes the path as one argument without shell quoting, so
                    // spaces in it need no escaping.
                    processStartInfo.ArgumentList.Add(path);
                }, out error);
            }
            else
            {
                error = "Moving to Trash is not supported on this platform.";
                return false;
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Starts executable without a shell, lets configureStartInfo add arguments, waits for exit and
    /// treats exit code 0 as success. On failure, error holds the trimmed stderr, else the trimmed
    /// stdout, else a message with the exit code.
    /// </summary>
    private static bool RunProcess(string executable, Action<ProcessStartInfo> configureStartInfo, out string error)
    {
        error = "";

        try
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo(executable);
            processStartInfo.RedirectStandardError = true;
            processStartInfo.RedirectStandardOutput = true;
            // Redirecting the output streams requires UseShellExecute to be false.
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            configureStartInfo(processStartInfo);

            using (Process process = Process.Start(processStartInfo))
            {
                if (process == null)
                {
                    error = "Unable to start process.";
                    return false;
                }

                string output = process.StandardOutput.ReadToEnd();
                string processError = process.StandardError.ReadToEnd();
                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    return true;
                }

                error = !string.IsNullOrWhiteSpace(processError) ? processError.Trim() :
                        !string.IsNullOrWhiteSpace(output) ? output.Trim() :
                        "Process failed with exit code " + process.ExitCode.ToString() + ".";
                return false;
            }
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes are
    /// not doubled again. Example: a"b\c becomes a\"b\\c.
    /// </summary>
    private static string EscapeAppleScript(string value)
    {
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}

/// <summary>
/// Undoable edit that inserts one Bezier segment into an LED strip at mStripAddress.PointIndex;
/// InvExecute removes the segment at that index again.
/// </summary>
public sealed class InsertStripSegmentCommand : CommandBase2
{
    /// <summary>
    /// Strip index and segment position; stays Invalid until the constructor or Copy sets it.
    /// </summary>
    private BezierPointRef mStripAddress = BezierPointRef.Invalid();
    /// <summary>
    /// Template segment; Execute always inserts a clone, so the strip never holds the stored curve
    /// itself and a repeated redo inserts a fresh one.
    /// </summary>
    private LedBezierCurve mSegment = null;

    public InsertStripSegmentCommand()
    {
    }

    public InsertStripSegmentCommand(BezierPointRef stripAddress, LedBezierCurve segment)
    {
        mStripAddress = stripAddress;
        mSegment = segment;
    }

    public override string TypeName => "InsertStripSegment";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel c)
    {
        return "Insert segment";
    }

    public override void Clear()
    {
        mStripAddress = BezierPointRef.Invalid();
        mSegment = null;
    }

    /// <summary>
    /// other must be an InsertStripSegmentCommand holding a segment; the segment is cloned so the
    /// two commands do not share one curve.
    /// </summary>
    public override void Copy(CommandBase2 other)
    {
        Clear();

        InsertStripSegmentCommand del = (InsertStripSegmentCommand)other;
        mStripAddress = del.mStripAddress;
        mSegment = del.mSegment.CloneCurve();
    }

    public override CommandBase2 Clone()
    {
        InsertStripSegmentCommand del = new InsertStripSegmentCommand();
        del.Copy(this);
        return del;
    }

    /// <summary>
    /// Works only in a mapping editor: the new shell's MappingView when it is the active view, else
    /// a MappingWindow whose strip editor has an editor context. With neither, the command does
    /// nothing. Both branches make the same edit and differ only in which view they redraw.
    /// </summary>
    public override void Execute(MainViewModel c)
    {
        if (c.NewShellWindow is ShellWindow shellWindow)
        {
            if (shellWindow.ActiveView is MappingView mappingView)
            {
                LedStrip strip = c.Workspace.GetStrip(mStripAddress.StripIndex);

                strip.Segments.Insert(mStripAddress.PointIndex, mSegment.CloneCurve());
                strip.RebuildRepresentations();

                c.PreviewRenderer.Reset();
                mappingView.Refresh();

                return;
            }
        }

        if (c.FindOpenedWindowOfType(typeof(MappingWindow)) is MappingWindow mappingWindow)
        {
            StripEditorUC uc = mappingWindow.StripEditorDockWindow.UC;

            if (uc.EditorContext != null)
            {
                LedStrip strip = c.Workspace.GetStrip(mStripAddress.StripIndex);

                strip.Segments.Insert(mStripAddress.PointIndex, mSegment.CloneCurve());
                strip.RebuildRepresentations();

                c.PreviewRenderer.Reset();
                uc.Redraw();

                return;
            }
        }
    }

    /// <summary>
    /// Mirrors Execute: reads the segment at the stored index to learn its LED count, adjusts the
    /// outputs that carry that strip, then removes the segment. Relies on the segment Execute
    /// inserted still being at that index.
    /// </summary>
    public override void InvExecute(MainViewModel c)
    {
        if (c.NewShellWindow is ShellWindow shellWindow)
        {
            if (shellWindow.ActiveView is MappingView mappingView)
            {
                LedStrip strip = c.Workspace.GetStrip(mStripAddress.StripIndex);

                LedBezierCurve segment = strip.Segments[mStripAddress.PointIndex];

                // Called before RemoveAt, while the segment is still part of the strip.
                EnanchStripOutput(c, strip, segment.NumOfLEDs);

                strip.Segments.RemoveAt(mStripAddress.PointIndex);
                strip.RebuildRepresentations();

                c.PreviewRenderer.Reset();
                mappingView.Refresh();

                return;
            }
        }

        if (c.FindOpenedWindowOfType(typeof(MappingWindow)) is MappingWindow mappingWindow)
        {
            StripEditorUC uc = mappingWindow.StripEditorDockWindow.UC;

            if (uc.EditorContext != null)
            {
                LedStrip strip = c.Workspace.GetStrip(mStripAddress.StripIndex);

                LedBezierCurve segment = strip.Segments[mStripAddress.PointIndex];

                EnanchStripOutput(c, strip, segment.NumOfLEDs);

                strip.Segments.RemoveAt(mStripAddress.PointIndex);
                strip.RebuildRepresentations();

                c.PreviewRenderer.Reset();
                uc.Redraw();

                return;
            }
        }
    }

    /// <summary>
    /// For each connected network device, finds every output whose strip list includes strip, sums
    /// the LED counts of all strips on that output, and calls EnanchOutput with the range from that
    /// total minus ledsToRemove up to the total. Example: strips of 100 and 50 LEDs and a 30-LED
    /// segment give EnanchOutput(j, 120, 150).
    /// </summary>
    private void EnanchStripOutput(MainViewModel c, LedStrip strip, int ledsToRemove)
    {
        AvaloniaList<NetworkDevice> nets = c.WEMapping.NetMappings;

        LedOutput output;

        for (int i = 0; i < nets.Count; ++i)
        {
            var net = nets[i];

            // Disconnected devices are skipped, and their outputs are left unchanged.
            if (net.IsDisconnected)
            {
                continue;
            }

            var outputs = net.Ethernet.Outputs;

            for (int j = 0; j < outputs.Count; ++j)
            {
                output = outputs[j];

                bool contained = false;

                foreach (var w in output.Strips)
                {
                    if (w.Strip == strip)
                    {
                        contained = true;
                        break;
                    }
                }

                if (contained)
                {
                    int endCh = 0;

                    foreach (var w in output.Strips)
                    {
                        endCh += w.LEDsCount;
                    }

                    net.Ethernet.EnanchOutput(j, endCh - ledsToRemove, endCh);
                }
            }
        }
    }
}
