/*
 * Imports a zipped workspace package. It checks the file extension, extracts the archive into a
 * hidden temporary folder beside the package, and moves the content to a uniquely named folder. It
 * then requires exactly one .ls4 workspace file in that folder. Failures return false with a
 * message in error and remove any folders created along the way. importedPackagePath links the
 * prepare step to OnStopped, which offers to move the package to the Trash.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;

[ByteTag(1)]
public sealed class WorkspacePackageImporter : WorkspaceLoader
{
    /// <summary>
    /// Cleared at the start of each prepare call and set once the path passes validation, before
    /// extraction begins. OnStopped shows the Trash prompt only when this field is set.
    /// </summary>
    private string importedPackagePath;

    protected override bool TryPrepareWorkspace(ActionContext context,
                                                string packagePath,
                                                out string workspacePath,
                                                out string error)
    {
        // Both out values are given defaults first, so every return path has them assigned.
        workspacePath = "";
        error = "";

        importedPackagePath = "";

        if (string.IsNullOrWhiteSpace(packagePath))
        {
            error = "Workspace package path is empty.";
            return false;
        }

        // This call runs outside the try block, so anything it throws reaches the caller instead
        // of being turned into an error message.
        string fullPath = Path.GetFullPath(packagePath);

        if (!File.Exists(fullPath))
        {
            error = $"\"{fullPath}\" doesn't exist.";
            return false;
        }

        if (!IsSupportedPackage(fullPath))
        {
            error = $"Unsupported package extension \"{Path.GetExtension(fullPath)}\".";
            return false;
        }

        importedPackagePath = fullPath;

        string packageDirectory = Path.GetDirectoryName(fullPath);

        if (string.IsNullOrWhiteSpace(packageDirectory))
        {
            error = "Cannot resolve package directory.";
            return false;
        }

        string workspaceName = SanitizeName(Path.GetFileNameWithoutExtension(fullPath));
        // For Show.lss4pack the folder name is ".Show-import-" plus 32 hex digits. Because it sits
        // beside the package, the later Directory.Move works within one volume.
        string tempDirectory = Path.Combine(packageDirectory, "." + workspaceName + "-import-" + Guid.NewGuid().ToString("N"));
        string targetDirectory = GetUniqueDirectory(packageDirectory, workspaceName);
        bool moved = false;

        try
        {
            Directory.CreateDirectory(tempDirectory);

            ZipFile.ExtractToDirectory(fullPath, tempDirectory);

            // When the archive holds one folder and no files, that folder becomes the workspace.
            // Otherwise the whole temporary folder is moved, and tempDirectory is cleared so that
            // the finally block does not delete the moved content.
            string contentRoot = ResolveContentRoot(tempDirectory);

            if (string.Equals(contentRoot, tempDirectory, StringComparison.OrdinalIgnoreCase))
            {
                Directory.Move(tempDirectory, targetDirectory);
                tempDirectory = "";
            }
            else
            {
                Directory.Move(contentRoot, targetDirectory);
            }

            // From this point targetDirectory holds content that this call created, so the failure
            // path below may delete it.
            moved = true;

            string findError;

            workspacePath = FindWorkspaceFile(targetDirectory, out findError);
            error = findError;

            // findError explains whether no .ls4 file or several were found. The extracted folder
            // is removed so that a failed import leaves nothing behind.
            if (string.IsNullOrEmpty(workspacePath))
            {
                TryDeleteDirectory(targetDirectory);
                return false;
            }

            return true;
        }
        catch (InvalidDataException ex)
        {
            error = $"The package format is incorrect. {ex.Message}";
        }
        catch (IOException ex)
        {
            error = $"Cannot import workspace package. {ex.Message}";
        }
        catch (UnauthorizedAccessException ex)
        {
            error = $"Cannot access workspace package path. {ex.Message}";
        }
        catch (Exception ex)
        {
            error = $"Import failed. {ex.Message}";
        }
        finally
        {
            // The finally block also runs on success. In the single-folder case it removes the
            // now-empty temporary folder left after the inner folder was moved out.
            if (!string.IsNullOrEmpty(tempDirectory) && Directory.Exists(tempDirectory))
            {
                TryDeleteDirectory(tempDirectory);
            }
        }

        // This point is reached only after an exception, because the try block returns on every
        // other path.
        if (moved && Directory.Exists(targetDirectory))
        {
            TryDeleteDirectory(targetDirectory);
        }

        return false;
    }

    protected override void OnWorkspacePrepared(ActionContext context,
                                                string workspacePath)
    {
        context.Paths.ImportedWorkspacePath = workspacePath;
    }

    protected override void OnStopped(ActionContext context)
    {
        base.OnStopped(context);

        // The path is copied into a local so the posted lambda uses this value even if a later
        // import changes the field.
        if (string.IsNullOrWhiteSpace(importedPackagePath) || !File.Exists(importedPackagePath)) return;

        string packagePath = importedPackagePath;

        UiDispatcher.Post2(_ => ShowTrashPromptAsync(packagePath), null);
    }

    private static bool IsSupportedPackage(string packagePath)
    {
        string extension = Path.GetExtension(packagePath);

        // The comparison ignores case, so "pkg.LSS4PACK" is accepted and ".zip" is rejected.
        return string.Equals(extension, ".lss4bundle", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(extension, ".lss4pack", StringComparison.OrdinalIgnoreCase);
    }

    private static string ResolveContentRoot(string directory)
    {
        string[] directories = Directory.GetDirectories(directory);
        string[] files = Directory.GetFiles(directory);

        // Only one wrapper level is removed. An archive holding only MyShow/ returns MyShow, while
        // MyShow/ plus readme.txt returns the extraction root.
        if (directories.Length == 1 && files.Length == 0)
        {
            return directories[0];
        }

        return directory;
    }

    private static string FindWorkspaceFile(string rootDirectory,
                                            out string error)
    {
        error = "";

        List<string> rootFiles = CollectWorkspaceFiles(rootDirectory, SearchOption.TopDirectoryOnly);

        // A single .ls4 file at the root is chosen even when subfolders hold others. The whole
        // tree is searched only when the root has none, and then it must contain exactly one. For
        // example, sub1/a.ls4 and sub2/b.ls4 with nothing at the root is an error.
        if (rootFiles.Count == 1)
        {
            return rootFiles[0];
        }

        if (rootFiles.Count > 1)
        {
            error = "Package contains multiple .ls4 files in the workspace root.";
            return "";
        }

        List<string> allFiles = CollectWorkspaceFiles(rootDirectory, SearchOption.AllDirectories);

        if (allFiles.Count == 0)
        {
            error = "Package does not contain any .ls4 workspace file.";
            return "";
        }

        if (allFiles.Count > 1)
        {
            error = "Package contains multiple .ls4 workspace files.";
            return "";
        }

        return allFiles[0];
    }

    private static List<string> CollectWorkspaceFiles(string rootDirectory,
                                                      SearchOption searchOption)
    {
        List<string> result = new List<string>();

        foreach (string file in Directory.GetFiles(rootDirectory, "*", searchOption))
        {
            // Path.GetExtension makes the match exact and case-insensitive, so "x.LS4" counts and
            // "x.ls4x" does not.
            if (string.Equals(Path.GetExtension(file), ".ls4", StringComparison.OrdinalIgnoreCase))
            {
                result.Add(file);
            }
        }

        return result;
    }

    private static string GetUniqueDirectory(string packageDirectory, string name)
    {
        string candidate = Path.Combine(packageDirectory, name);
        int suffix = 1;

        // Both folders and files block a name. If "Show" is taken the loop tries "Show-1", then
        // "Show-2", and stops at the first free name.
        while (Directory.Exists(candidate) || File.Exists(candidate))
        {
            candidate = Path.Combine(packageDirectory, name + "-" + suffix.ToString());
            suffix++;
        }

        return candidate;
    }

    private static string SanitizeName(string name)
    {
        if (name == null)
        {
            name = "";
        }

        // Blank input becomes "Workspace". Characters that the platform forbids in file names
        // become '_', so on Windows " a:b " becomes "a_b".
        name = name.Trim();

        if (name == "")
        {
            name = "Workspace";
        }

        foreach (char invalidChar in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(invalidChar, '_');
        }

        // "." and ".." would name the current or parent directory, so they are replaced as well.
        if (name == "." || name == "..")
        {
            name = "Workspace";
        }

        return name;
    }

    private static void TryDeleteDirectory(string directory)
    {
        // Exceptions are ignored so that a failed cleanup never replaces the error message already
        // recorded.
        try
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }
        catch (Exception)
        {
        }
    }

    private async Task ShowTrashPromptAsync(string packagePath)
    {
        // The file is checked again because it may have been removed between posting this call and
        // running it.
        if (!File.Exists(packagePath)) return;

        string fileName = Path.GetFileName(packagePath);

        IMsBox<MsBox.Avalonia.Enums.ButtonResult> questionBox =
            MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = "Import workspace",
                ContentMessage = $"The workspace package \"{fileName}\" was imported successfully.\n\nDo you want to move the imported package to Trash?",
                ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.YesNo,
                Icon = MsBox.Avalonia.Enums.Icon.Question
            });

        MsBox.Avalonia.Enums.ButtonResult answer =
            await questionBox.ShowWindowDialogAsync((Window)ApplicationController.GetInstance().Context.LastOpenedWindow);

        // Any answer other than Yes leaves the package untouched. A successful move shows nothing
        // more, and a failed one shows a warning with the reason.
        if (answer != MsBox.Avalonia.Enums.ButtonResult.Yes) return;

        if (TryMoveToTrash(packagePath, out string trashError)) return;

        IMsBox<MsBox.Avalonia.Enums.ButtonResult> errorBox =
            MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
            {
                ContentTitle = "Import workspace",
                ContentMessage = "Unable to move package to Trash.\n" + trashError,
                ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.Ok,
                Icon = MsBox.Avalonia.Enums.Icon.Warning
            });

        await errorBox.ShowWindowDialogAsync((Window)ApplicationController.GetInstance().Context.LastOpenedWindow);
    }

    private static bool TryMoveToTrash(string filePath,
                                       out string error)
    {
        error = "";

        // A file that no longer exists counts as success, so no warning is shown.
        if (!File.Exists(filePath)) return true;

        try
        {
            if (OperatingSystem.IsWindows())
            {
                // On Windows the file is sent to the Recycle Bin, and only error dialogs are
                // shown.
                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(filePath,
                                                                   Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                                                   Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                return true;
            }

            if (OperatingSystem.IsMacOS())
            {
                return RunProcess("/usr/bin/osascript",
                                  startInfo =>
                                  {
                                      startInfo.ArgumentList.Add("-e");
                                      // ArgumentList passes the script as one argument without
                                      // shell quoting. The path only needs escaping for the
                                      // AppleScript string literal.
                                      startInfo.ArgumentList.Add($"tell application \"Finder\" to delete POSIX file \"{EscapeAppleScript(filePath)}\"");
                                  },
                                  out error);
            }

            if (OperatingSystem.IsLinux())
            {
                return RunProcess("gio",
                                  startInfo =>
                                  {
                                      startInfo.ArgumentList.Add("trash");
                                      // The path is added as a single argument, so spaces in it
                                      // need no quoting.
                                      startInfo.ArgumentList.Add(filePath);
                                  },
                                  out error);
            }

            error = "Moving to Trash is not supported on this platform.";
            return false;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }

    private static bool RunProcess(string fileName,
                                   Action<System.Diagnostics.ProcessStartInfo> configure,
                                   out string error)
    {
        error = "";

        try
        {
            // Both output streams are redirected so their text can become the error message, and
            // no window or shell is used.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(fileName)
            {
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            configure(startInfo);

            using System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo);

            if (process == null)
            {
                error = "Unable to start process.";
                return false;
            }

            string standardOutput = process.StandardOutput.ReadToEnd();
            string standardError = process.StandardError.ReadToEnd();

            // ExitCode can only be read after the process has exited, so the code waits here
            // first.
            process.WaitForExit();

            if (process.ExitCode == 0)
            {
                return true;
            }

            // Standard error is preferred, then standard output. If both are blank, exit code 1
            // gives "Process failed with exit code 1."
            error = !string.IsNullOrWhiteSpace(standardError)
                ? standardError.Trim()
                : !string.IsNullOrWhiteSpace(standardOutput)
                    ? standardOutput.Trim()
                    : $"Process failed with exit code {process.ExitCode}.";

            return false;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }

    private static string EscapeAppleScript(string value)
    {
        // Backslashes are doubled before quotes are escaped. In this order a"b becomes a\"b, but
        // in the reverse order the escape added for the quote would also be doubled, giving a\\"b.
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
