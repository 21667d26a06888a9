/*
 * Exports the open workspace with every resource file it references into one bundle file.
 * OnStarted runs Prepare, which resolves the target, creates a fresh staging directory in the temp
 * folder and builds the copy list and the resource map. Each later CanStartCore call then does one
 * step: copy one file, write the workspace XML with the map in its save context, or zip the
 * staging directory and move the zip over the target. The fields are shared state between these
 * calls, and OnFinished or OnConcluded stops the progress bar and deletes the temp files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FenbeRa.Xml;

/// <summary>
/// Exports the workspace and every resource it references into one zip bundle. Work is staged under
/// the temp directory and advances one step per CanStartCore call: one file copy per call, then the
/// workspace XML, then the package.
/// </summary>
public sealed class WorkspaceExporter : TaskStateBase
{
    /// <summary>
    /// One pending copy: the resolved absolute source and its destination inside resourcesDir.
    /// </summary>
    private struct ResourceCopyItem
    {
        public string sourcePath;
        public string targetPath;
    }

    /// <summary>
    /// Idle before a run and after a failure; CanStartCore does nothing and returns false in Idle
    /// and Finished.
    /// </summary>
    private enum ExportState
    {
        Idle,
        CopyingResources,
        SavingWorkspace,
        Packaging,
        Finished
    }

    private string requestedPath;
    private string packagePath;
    private string exportName;
    private string stagingDir;
    private string resourcesDir;
    private string workspaceXmlPath;
    private string tempZipPath;
    private ExportState state;
    /// <summary>
    /// Advanced before File.Copy, so it counts copy attempts; it also feeds the progress fraction.
    /// </summary>
    private int nextFileIndex;
    private int fileCount;
    /// <summary>
    /// 0 while copying, 1 after the XML, 2 after packaging; added to nextFileIndex for progress.
    /// </summary>
    private int completedSteps;
    /// <summary>
    /// Resource key as stored in the workspace mapped to its bundle-relative path, e.g.
    /// "resources/logo.png".
    /// </summary>
    private Dictionary<string, string> resourceMap;
    private List<ResourceCopyItem> filesToCopy;

    /// <summary>
    /// Exports the workspace with its media as a bundle at the path (.lss4bundle).
    /// </summary>
    public WorkspaceExporter(string path)
    {
        requestedPath = path;
        resourceMap = new Dictionary<string, string>();
        filesToCopy = new List<ResourceCopyItem>();
    }

    /// <summary>
    /// A failure while preparing goes straight to OnConcluded, so the state stays Idle and the temp
    /// files are removed.
    /// </summary>
    protected override void OnStarted(MainViewModel parent)
    {
        try
        {
            Prepare(parent);
            StartProgress(parent);
            state = ExportState.CopyingResources;
        }
        catch (Exception ex)
        {
            errorText = "Export failed. " + ex.Message;
            OnConcluded(parent);
        }
    }

    /// <summary>
    /// Returns true while steps remain. An exception in any step is reported through errorText and
    /// ends the run via OnConcluded.
    /// </summary>
    protected override bool CanStartCore(MainViewModel parent)
    {
        try
        {
            // Once the list is used up, the call only switches state and returns true, so the XML
            // is written on the next call.
            if (state == ExportState.CopyingResources)
            {
                if (nextFileIndex < filesToCopy.Count)
                {
                    ResourceCopyItem file = filesToCopy[nextFileIndex];
                    nextFileIndex++;
                    // Overwrite is false, so an existing target throws; unique names and a new
                    // staging directory keep targets distinct.
                    File.Copy(file.sourcePath, file.targetPath, false);
                    UpdateProgress(parent);
                    return true;
                }
                state = ExportState.SavingWorkspace;
                UpdateProgress(parent);
                return true;
            }

            if (state == ExportState.SavingWorkspace)
            {
                SaveWorkspaceXml(parent);
                state = ExportState.Packaging;
                completedSteps = 1;
                UpdateProgress(parent);
                return true;
            }

            if (state == ExportState.Packaging)
            {
                CreatePackage();
                completedSteps = 2;
                UpdateProgress(parent);
                state = ExportState.Finished;
                // False tells the caller no steps remain.
                return false;
            }
            return false;
        }
        catch (Exception ex)
        {
            // A failed step does not rethrow: the error text is kept and the temp files are
            // removed.
            errorText = "Export failed. " + ex.Message;
            OnConcluded(parent);
            return false;
        }
    }

    protected override void OnFinished(MainViewModel parent)
    {
        // Both endings stop the progress bar and delete the temp files; only the final state
        // differs.
        state = ExportState.Finished;
        StopProgress(parent);
        CleanupTemp();
    }

    protected override void OnConcluded(MainViewModel parent)
    {
        state = ExportState.Idle;
        StopProgress(parent);
        CleanupTemp();
    }

    private void Prepare(MainViewModel parent)
    {
        // Resetting the fields lets the same instance run again.
        state = ExportState.Idle;
        nextFileIndex = 0;
        resourceMap.Clear();
        filesToCopy.Clear();

        // E.g. "out/show.zip" becomes the absolute path ending in "show.lss4bundle".
        packagePath = NormalizePackagePath(requestedPath);
        exportName = SanitizeFileName(Path.GetFileNameWithoutExtension(packagePath));
        stagingDir = CreateStagingDirectory(exportName);
        // The zip is kept outside stagingDir so that zipping the directory does not include its
        // own output.
        tempZipPath = Path.Combine(Path.GetTempPath(), exportName + "-" + Guid.NewGuid().ToString("N") + ".zip");
        workspaceXmlPath = Path.Combine(stagingDir, exportName + ".ls4");

        // GetDirectoryName returns null for a root path, which the null-or-whitespace test also
        // rejects.
        string exportPackageDir = Path.GetDirectoryName(packagePath);
        if (string.IsNullOrWhiteSpace(exportPackageDir))
        {
            throw new InvalidOperationException("Cannot resolve export package directory.");
        }

        Directory.CreateDirectory(exportPackageDir);
        resourcesDir = Path.Combine(stagingDir, "resources");
        Directory.CreateDirectory(resourcesDir);

        CollectResources(parent);
        fileCount = filesToCopy.Count;
        completedSteps = 0;
    }

    private void CollectResources(MainViewModel parent)
    {
        string workspaceDir = GetWorkspaceDirectory(parent);
        // Names differing only in case count as taken, so "A.png" then "a.png" become "A.png" and
        // "a_1.png".
        var usedFileNames = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
        List<string> resources = parent.Workspace.jii();

        foreach (string resourceKey in resources)
        {
            // Empty keys and repeated keys are skipped; the first occurrence is the one exported.
            if (resourceKey == "" || resourceMap.ContainsKey(resourceKey))
            {
                continue;
            }

            // A relative key with no known workspace directory resolves to "" and is dropped
            // without a warning.
            string sourcePath = ResolveResourcePath(resourceKey, workspaceDir);
            if (sourcePath == "")
            {
                continue;
            }

            if (!File.Exists(sourcePath))
            {
                // A missing file is left out of both the map and the copy list, and the export
                // continues.
                AddWarningOnce("Cannot export resource file: " + sourcePath);
                continue;
            }

            string fileName = GetUniqueFileName(sourcePath, usedFileNames);
            string destinationPath = Path.Combine(resourcesDir, fileName);
            // The path is relative to the staging root and always uses '/', e.g.
            // "resources/clip_1.wav".
            resourceMap.Add(resourceKey, Path.Combine("resources", fileName).Replace('\\', '/'));
            filesToCopy.Add(new ResourceCopyItem
            {
                sourcePath = sourcePath,
                targetPath = destinationPath
            });
        }
    }

    private void SaveWorkspaceXml(MainViewModel parent)
    {
        var file = new XmlSaveFile();
        if (!file.Init("LSS4", out System.Xml.XmlElement rootNode, workspaceXmlPath, new XmlSavingContext()))
        {
            throw new InvalidOperationException("Cannot initialize workspace XML export.");
        }

        try
        {
            // Keys already in the context are skipped because Dictionary.Add would throw on a
            // duplicate.
            foreach (var resource in resourceMap)
            {
                if (file.Context.ChangedResources.ContainsKey(resource.Key))
                {
                    continue;
                }

                file.Context.ChangedResources.Add(resource.Key, resource.Value);
            }

            System.Xml.XmlElement workspaceNode = file.XmlDoc.CreateElement("Workspace");
            XmlUtils.AppendAttribute(file, workspaceNode, "LSSVersion", parent.Info.ProductVersion);
            rootNode.AppendChild(workspaceNode);
            // The resource map is already in file.Context when Workspace.Save runs.
            parent.Workspace.Save(file, workspaceNode);
        }
        finally
        {
            // The file is closed even when Save throws; the exception still reaches CanStartCore.
            file.Close();
        }
    }

    private void CreatePackage()
    {
        // CreateFromDirectory throws if the zip already exists, so any earlier file is removed
        // first.
        if (File.Exists(tempZipPath))
        {
            File.Delete(tempZipPath);
        }

        // With includeBaseDirectory true, every entry sits under a top-level folder named after
        // the staging directory.
        System.IO.Compression.ZipFile.CreateFromDirectory(stagingDir, tempZipPath, System.IO.Compression.CompressionLevel.Optimal, true);

        // File.Move here does not overwrite, so an older bundle at the target is deleted first.
        if (File.Exists(packagePath))
        {
            File.Delete(packagePath);
        }

        File.Move(tempZipPath, packagePath);
    }

    private void CleanupTemp()
    {
        // Each deletion has its own try, so a failed zip delete still lets the staging directory
        // be removed; errors are ignored.
        try
        {
            if (File.Exists(tempZipPath))
            {
                File.Delete(tempZipPath);
            }
        }
        catch (Exception)
        {
        }

        try
        {
            if (Directory.Exists(stagingDir))
            {
                Directory.Delete(stagingDir, true);
            }
        }
        catch (Exception)
        {
        }
    }

    private void StartProgress(MainViewModel parent)
    {
        // Progress bar changes are posted to the UI dispatcher under its write lock rather than
        // made on the calling thread.
        UiDispatcher.PostWithWriteLock(_ =>
        {
            parent.ProgressBar.MainTitle = Path.GetFileName(packagePath);
            parent.ProgressBar.Title = "Exporting workspace";
            if (!parent.ProgressBar.IsActive)
            {
                parent.ProgressBar.Start();
            }
            parent.ProgressBar.Next(0d);
        }, null);
    }

    private void UpdateProgress(MainViewModel parent)
    {
        // Files plus two steps (XML, package). With 3 files, after the copies it is 3/5 = 0.6,
        // after the XML 4/5 = 0.8, and after packaging 5/5 = 1.
        int totalSteps = fileCount + 2;
        double progress;
        if (totalSteps <= 0)
        {
            progress = 1d;
        }
        else
        {
            progress = (double)(nextFileIndex + completedSteps) / (double)totalSteps;
        }
        // The value is clamped to the range 0 to 1 before it is posted.
        if (progress < 0)
        {
            progress = 0;
        }
        if (progress > 1)
        {
            progress = 1;
        }
        UiDispatcher.PostWithWriteLock(_ =>
        {
            parent.ProgressBar.Next(progress);
        }, null);
    }

    private void StopProgress(MainViewModel parent)
    {
        UiDispatcher.PostWithWriteLock(_ =>
        {
            if (parent.ProgressBar.IsActive)
            {
                parent.ProgressBar.Stop();
            }
        }, null);
    }

    private static string NormalizePackagePath(string path)
    {
        // Null, empty or whitespace-only paths are rejected before GetFullPath is called.
        if (path == null || path.Trim() == "")
        {
            throw new ArgumentException("Export package path is empty.", nameof(path));
        }

        string fullPath = Path.GetFullPath(path);
        return Path.ChangeExtension(fullPath, ".lss4bundle");
    }

    private static string CreateStagingDirectory(string exportName)
    {
        string baseDir = Path.GetTempPath();
        // Export name, UTC timestamp and 8 hex digits of a GUID; if that directory exists anyway,
        // "-1", "-2" and so on are appended.
        string dirName = exportName + "-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string exportDir = Path.Combine(baseDir, dirName);
        int suffix = 1;
        while (Directory.Exists(exportDir))
        {
            exportDir = Path.Combine(baseDir, dirName + "-" + suffix.ToString());
            suffix++;
        }

        Directory.CreateDirectory(exportDir);
        return exportDir;
    }

    private static string GetWorkspaceDirectory(MainViewModel parent)
    {
        // The saved workspace path wins over the imported one; "" when neither is set.
        if (parent.Paths.WorkspacePath != "")
        {
            return Path.GetDirectoryName(parent.Paths.WorkspacePath);
        }

        if (parent.Paths.ImportedWorkspacePath != "")
        {
            return Path.GetDirectoryName(parent.Paths.ImportedWorkspacePath);
        }

        return "";
    }

    private static string ResolveResourcePath(string resourcePath, string workspaceDir)
    {
        if (Path.IsPathRooted(resourcePath))
        {
            // Rooted keys are used as they are, only normalized, and workspaceDir plays no part.
            return Path.GetFullPath(resourcePath);
        }

        if (workspaceDir == "")
        {
            return "";
        }

        return Path.GetFullPath(Path.Combine(workspaceDir, resourcePath));
    }

    private static string GetUniqueFileName(string sourcePath, HashSet<string> usedFileNames)
    {
        string baseName = SanitizeFileName(Path.GetFileNameWithoutExtension(sourcePath));
        string extension = Path.GetExtension(sourcePath);
        string fileName = baseName + extension;
        int suffix = 1;
        // Suffixes are tried from 1 upward until one is free, e.g. "a.png", "a_1.png", "a_2.png";
        // the extension is kept unchanged.
        while (usedFileNames.Contains(fileName))
        {
            fileName = baseName + "_" + suffix.ToString() + extension;
            suffix++;
        }

        usedFileNames.Add(fileName);
        return fileName;
    }

    private static string SanitizeFileName(string name)
    {
        if (name == null)
        {
            name = "";
        }

        name = name.Trim();
        // A null or blank name falls back to "Workspace" before the invalid characters are
        // replaced.
        if (name == "")
        {
            name = "Workspace";
        }

        foreach (char invalid in Path.GetInvalidFileNameChars())
        {
            // Every character in Path.GetInvalidFileNameChars becomes '_'.
            name = name.Replace(invalid, '_');
        }

        // "." and ".." are valid characters but name directories, so they also fall back to
        // "Workspace".
        if (name == "." || name == "..")
        {
            name = "Workspace";
        }

        return name;
    }
}
