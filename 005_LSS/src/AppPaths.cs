/*
 * Holds the application's workspace file paths and raises ReactiveUI change notifications so bound
 * views follow them. Setting the open workspace path also moves the save target and the
 * most-recent list, so these properties are coupled. The remaining getters build per-user folders
 * for settings, docking layouts and crash logs, plus the bundled resources folder, from the
 * current OS. Most of them create missing directories as a side effect of being read. File names
 * inside those folders come from fixed names, timestamps or counters.
 */
using Avalonia.Collections;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

//It handles the application paths including their changes
public sealed class AppPaths : ReactiveObject
{
    /// <summary>
    /// An empty string, not null, marks an unsaved new workspace; IsNewWorkspace and
    /// IsNotNewWorkspace test against it.
    /// </summary>
    string workspacePath = "";
    string workspaceDirectoryPath = "";
    /// <summary>
    /// Starts empty (a first start has no settings.xml to fill it); the settings loaders replace it.
    /// </summary>
    AvaloniaList<string> recentWorkspaceFiles = new AvaloniaList<string>();
    string importedWorkspacePath = "";

    /// <summary>
    /// Backing field of UserActivatedWorkspaceFilePath; writing it directly skips that setter's
    /// copying into the other paths and all of its notifications.
    /// </summary>
    public string userActivatedFilePath = "";

    /// <summary>
    /// Where the next save goes. The WorkspacePath, UserActivatedWorkspaceFilePath and UnittestPath
    /// setters overwrite it, and SaveWorkspacePath can redirect it without changing the open path.
    /// </summary>
    string saveWorkspacePath = "";
    string saveWorkspaceDirectoryPath = "";

    string unittestPath = "";

    int counter;

    public void Init()
    {
        EZLogger.Info("AppPaths Init");
    }

    public bool IsNewWorkspace
    {
        get { return workspacePath == ""; }
    }

    //Negation of IsNewWorkspace
    public bool IsNotNewWorkspace
    {
        get { return workspacePath != ""; }
    }

    public string WorkspacePath
    {
        get { return workspacePath; }
        set
        {
            if (workspacePath == value)
                return;

            workspacePath = value;
            // The save target follows the open path, so a later save writes back to the same file
            // unless SaveWorkspacePath is changed afterwards.
            saveWorkspacePath = value;

            // A real path replaces any pending import; clearing the path to empty leaves
            // importedWorkspacePath as it was.
            if (value != "")
                importedWorkspacePath = "";

            // The fields behind the other properties were written directly, so their notifications
            // are raised here by hand.
            this.RaisePropertyChanged(nameof(WorkspacePath));
            this.RaisePropertyChanged(nameof(SaveWorkspacePath));
            this.RaisePropertyChanged(nameof(ImportedWorkspacePath));
            this.RaisePropertyChanged(nameof(IsNewWorkspace));
            this.RaisePropertyChanged(nameof(IsNotNewWorkspace));

            //Recent workspace files
            if (value != "")
            {
                HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Walking backwards lets RemoveAt run without skipping the element that slides
                // into the freed index. The test is an exact, case-sensitive string match.
                for (int i = recentWorkspaceFiles.Count - 1; i >= 0; i--)
                {
                    if (recentWorkspaceFiles[i] == value)
                        recentWorkspaceFiles.RemoveAt(i);
                }

                // The most recent path goes first, then the list is capped at 20. With 20 entries
                // and a new path, the insert makes 21 and the oldest is dropped; reopening a
                // listed path just moves it to the front.
                recentWorkspaceFiles.Insert(0, value);

                while (recentWorkspaceFiles.Count > 20)
                    recentWorkspaceFiles.RemoveAt(recentWorkspaceFiles.Count - 1);

                this.RaisePropertyChanged(nameof(RecentWorkspaceFiles));
            }
        }
    }


    public string WorkspaceDirectoryPath
    {
        get { return workspaceDirectoryPath; }
        set
        {
            if (workspaceDirectoryPath == value)
                return;

            workspaceDirectoryPath = value;
            // The save directory follows the workspace directory, the same way SaveWorkspacePath
            // follows WorkspacePath.
            saveWorkspaceDirectoryPath = value;

            this.RaisePropertyChanged(nameof(WorkspaceDirectoryPath));
            this.RaisePropertyChanged(nameof(SaveWorkspaceDirectoryPath));
        }
    }

    public AvaloniaList<string> RecentWorkspaceFiles
    {
        get
        {
            return recentWorkspaceFiles;
        }
        set
        {
            // Replaces the whole list and notifies even when the same instance is assigned; later
            // WorkspacePath changes edit this new list.
            recentWorkspaceFiles = value;
            this.RaisePropertyChanged(nameof(RecentWorkspaceFiles));
        }
    }

    public string ImportedWorkspacePath
    {
        get { return importedWorkspacePath; }
        set
        {
            if (importedWorkspacePath == value)
                return;

            importedWorkspacePath = value;
            this.RaisePropertyChanged(nameof(ImportedWorkspacePath));
        }
    }

    public string UserActivatedWorkspaceFilePath
    {
        get { return userActivatedFilePath; }
        set
        {
            if (userActivatedFilePath == value)
                return;

            userActivatedFilePath = value;

            


            // Fields are written directly instead of through the WorkspacePath and
            // WorkspaceDirectoryPath setters. So the recent-file list is not updated here, and
            // every notification is raised in one batch below.
            workspacePath = value;
            workspaceDirectoryPath = Path.GetDirectoryName(value);

            if (value != "")
                importedWorkspacePath = "";

            saveWorkspacePath = value;
            saveWorkspaceDirectoryPath = Path.GetDirectoryName(value);

            this.RaisePropertyChanged(nameof(UserActivatedWorkspaceFilePath));
            this.RaisePropertyChanged(nameof(WorkspacePath));
            this.RaisePropertyChanged(nameof(ImportedWorkspacePath));
            this.RaisePropertyChanged(nameof(SaveWorkspacePath));
            this.RaisePropertyChanged(nameof(IsNewWorkspace));
            this.RaisePropertyChanged(nameof(IsNotNewWorkspace));
            this.RaisePropertyChanged(nameof(WorkspaceDirectoryPath));
            this.RaisePropertyChanged(nameof(SaveWorkspaceDirectoryPath));
        }
    }

    public string SaveWorkspacePath
    {
        get { return saveWorkspacePath; }
        set
        {
            if (saveWorkspacePath == value)
                return;

            saveWorkspacePath = value;
            this.RaisePropertyChanged(nameof(SaveWorkspacePath));
        }
    }

    public string SaveWorkspaceDirectoryPath
    {
        get { return saveWorkspaceDirectoryPath; }
        set
        {
            if (saveWorkspaceDirectoryPath == value)
                return;

            saveWorkspaceDirectoryPath = value;
            this.RaisePropertyChanged(nameof(SaveWorkspaceDirectoryPath));
        }
    }

    public string UnittestPath
    {
        get { return unittestPath; }
        set
        {
            if (unittestPath == value)
                return;

            unittestPath = value;
            // Redirects the save target to this path without raising a notification for
            // SaveWorkspacePath.
            saveWorkspacePath = value;
            this.RaisePropertyChanged(nameof(UnittestPath));
        }
    }

    //The root for all configurations
    //User depend
    public string IniDirectory
    {
        get
        {
            //OSX
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // On macOS the settings root is the Library folder in the user's home, followed by
                // company and product subfolders.
                string myAppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library");

                if (!Directory.Exists(myAppFolder))
                    Directory.CreateDirectory(myAppFolder);

                var context = ApplicationHost.GetInstance().Context;
                AppPaths2 info = context.Info;

                // Each level is created before descending, so the final folder exists when
                // returned; the names come from the host context's Info.
                myAppFolder += FilePaths.Fix("\\") + info.CompanySettingsName;
                if (!Directory.Exists(myAppFolder))
                    Directory.CreateDirectory(myAppFolder);

                myAppFolder += FilePaths.Fix("\\") + info.ShortProductName;
                if (!Directory.Exists(myAppFolder))
                    Directory.CreateDirectory(myAppFolder);

                return myAppFolder;
            }

            //Win/Linux
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // On Windows and Linux the root is the local application-data folder, created if
            // absent, followed by company and product subfolders.
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            
            var context2 = ApplicationHost.GetInstance().Context;
            AppPaths2 info2 = context2.Info;

            path = path + FilePaths.Fix("\\") + info2.CompanySettingsName;
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            path = path + FilePaths.Fix("\\") + info2.ShortProductName;
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);

            return path;
        }
    }

    public string DockingSystemDirectory
    {
        get
        {
            // Every read checks the disk, and the folder is seeded from the defaults only on the
            // read that finds it missing.
            string path = IniDirectory + FilePaths.Fix("\\DockingSystem");

            //When the developer wants to synchronize from the default folder, he has to delete the current DockingSystem
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);

                // The defaults are read from the resources path of the host context's Paths, not
                // from this instance's ResourcesPath.
                string resourcePath = ApplicationHost.GetInstance().Context.Paths.ResourcesPath + FilePaths.Fix("\\DefaultDockingSystem");

                EZLogger.Info($"resourcePath: {resourcePath} Exist: {Directory.Exists(resourcePath)}");

                if (Directory.Exists(resourcePath))
                {
                    // Only top-level files are copied, with overwrite on; subfolders of the
                    // defaults are not copied.
                    string[] files = Directory.GetFiles(resourcePath);

                    for (int i = 0; i < files.Length; i++)
                    {
                        string originalFile = files[i];

                        string fileName = Path.GetFileName(originalFile);

                        string copyFile = Path.Combine(path, fileName);

                        EZLogger.Info("Copy " + originalFile + " to: " + copyFile);
                        File.Copy(originalFile, copyFile, true);
                    }
                }
            }

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return FilePaths.Fix(path);
        }
    }

    //Win - the user folder, OSX - Resources folder in the app
    public string DefaultDockingSystemDirectory
    {
        get
        {
            //Windows
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Only Windows creates this folder on read. On macOS and Linux the folder under
                // ResourcesPath is returned whether or not it exists.
                string path = Path.Combine(IniDirectory, "DefaultDockingSystem");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }

            return Path.Combine(ResourcesPath, "DefaultDockingSystem");
        }
    }

    public string ResourcesPath
    {
        get
        {
            // On macOS the base directory is Contents/MacOS inside the app bundle. So
            // .../App.app/Contents/MacOS/../Resources becomes .../App.app/Contents/Resources once
            // GetFullPath collapses the "..".
            string baseDir = AppContext.BaseDirectory;

            //Windows
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return Path.Combine(baseDir, "Resources");

            //OSX
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // .../LSS4.app/Contents/MacOS/
                string resPath = Path.Combine(baseDir, "..", "Resources");

                // Normalize path
                return Path.GetFullPath(resPath);
            }

            // Linux and other platforms use the same layout as Windows.
            return Path.Combine(baseDir, "Resources");
        }
    }

    public string LibsFile
    {
        get
        {
            // The trailing backslash goes through FileUtils.PreparePathOSDependingPath before the
            // file name is appended. LogFile, CrashWorkspaceFile and the crash-name helpers follow
            // the same pattern.
            string sFilename2 = IniDirectory + "\\";
            FileUtils.PreparePathOSDependingPath(ref sFilename2);

            var context = ApplicationHost.GetInstance().Context;
            AppPaths2 info = context.Info;

            string sFilename = sFilename2 + "libs.ini";
            return sFilename;
        }
    }

    public string LogFile
    {
        get
        {
            string sFilename2 = IniDirectory + "\\";
            FileUtils.PreparePathOSDependingPath(ref sFilename2);

            var context = ApplicationHost.GetInstance().Context;
            AppPaths2 info = context.Info;

            string sFilename = sFilename2 + "logs.log";
            return sFilename;
        }
    }

    public string CrashWorkspaceFile
    {
        get
        {
            // Reading CrashDirectoryPath creates the crash folder, so the returned path has an
            // existing parent folder.
            string path = CrashDirectoryPath + "\\";
            FileUtils.PreparePathOSDependingPath(ref path);

            return path + "last_crash_workspace.ls4";
        }
    }

    public string CrashDirectoryPath
    {
        get
        {
            var path = IniDirectory + "\\CrashLogs";
            FileUtils.PreparePathOSDependingPath(ref path);

            // Created on any read that finds it missing, so callers can write into it straight
            // away.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }
    }

    //It is when the time is first created and then the extension -> a log file
    public string BuildCrashFilePath(string ext)
    {
        // ext is appended after an underscore with no dot added, so passing crash.log yields
        // <timestamp>_crash.log. The timestamp has millisecond resolution, so two calls within the
        // same millisecond give the same path.
        var path = CrashDirectoryPath + "\\" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + ext;
        FileUtils.PreparePathOSDependingPath(ref path);
        return path;
    }

    /// <summary>
    /// The recent workspace file to open: the path made OS-dependent, or null when it is empty or
    /// no longer exists, so there is nothing to open.
    /// </summary>
    public string HandleMissingRecentFileAndShield(string path)
    {
        if (string.IsNullOrEmpty(path))
            return null;
        FileUtils.PreparePathOSDependingPath(ref path);
        return File.Exists(path) ? path : null;
    }

    //It iterates numbers, kind of png1, png2
    public string GetUniqueFilePath(string prefix, string ext)
    {
        // Files go into the crash folder. Numbering starts at 1 with no separator, so prefix shot
        // and ext .png try shot1.png, then shot2.png if that exists, and so on until a free name
        // is found.
        var folder = CrashDirectoryPath;
        int i = 1;

        while (true)
        {
            string path = folder + "\\" + prefix + i.ToString() + ext;
            FileUtils.PreparePathOSDependingPath(ref path);

            if (!File.Exists(path))
                return path;

            i++;
        }
    }
}
