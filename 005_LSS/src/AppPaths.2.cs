/*
 * Holds the application's workspace path state and builds its per-user and bundled directories.
 * Workspace, directory, save and import paths live in private fields that the setters update
 * together, raising ReactiveUI change notifications for every dependent property so bindings stay
 * in step. Setting WorkspacePath or UserActivatedWorkspaceFilePath also mirrors the value into the
 * save paths and clears the imported path. The directory getters derive their results from
 * IniDirectory, AppContext.BaseDirectory and ApplicationController's context info. Many of them
 * create missing folders on every read, so reading a property can touch the file system.
 */
using System;
using System.IO;
using Avalonia.Collections;
using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;
using FenbeRa.FileUtils;
using ReactiveUI;

/// <summary>
/// This class gets path to a workspace.
/// </summary>
public sealed class AppPaths : ReactiveObject
{
    /// <summary>
    /// Only writes a log line; no path is set here.
    /// </summary>
    public void InitPaths()
    {
        EZLogger.Info("AppPaths Init");
    }

    /// <summary>
    /// An empty path is treated as a new workspace; both flags test for "" only and are re-raised
    /// by each setter that changes _workspacePath.
    /// </summary>
    public bool IsNewWorkspace => _workspacePath == "";

    public bool IsNotNewWorkspace => _workspacePath != "";

    // This path shows which workspace is active now.
    // Because of this path, the program decides if it can save.
    // Sometimes it must show "new" workspaces. In this case new path set
    private string? _workspacePath;
    /// <summary>
    /// Does not touch WorkspaceDirectoryPath; only UserActivatedWorkspaceFilePath sets the path and
    /// its directory together.
    /// </summary>
    public string WorkspacePath
    {

        get => _workspacePath;
        set
        {
            if (_workspacePath == value)
                return;

            // The save path follows the active path, and any non-empty path ends the imported
            // state, so the imported path is cleared.
            _workspacePath = value;
            _saveWorkspacePath = value;
            if(value != "")
                _importedWorkspacePath = "";
            
            // Each property derived from these fields is notified, because the save and imported
            // fields were written directly rather than through their own setters.
            this.RaisePropertyChanged(nameof(WorkspacePath));
            this.RaisePropertyChanged(nameof(SaveWorkspacePath));
            this.RaisePropertyChanged(nameof(ImportedWorkspacePath));
            this.RaisePropertyChanged(nameof(IsNewWorkspace));
            this.RaisePropertyChanged(nameof(IsNotNewWorkspace));

            // A non-empty path moves to the front of the recent list: earlier copies are removed,
            // the value is inserted at index 0, and the list is cut to 20 entries. For example,
            // [A, B, C] with B set becomes [B, A, C]. RecentWorkspaceFiles must already be
            // assigned.
            if (value != "")
            {
                // Walks backwards so that RemoveAt does not shift entries that have not been
                // checked yet.
                for (int i = _recentWorkspaceFiles.Count - 1; i >= 0; i--)
                    if (_recentWorkspaceFiles[i] == value)
                        _recentWorkspaceFiles.RemoveAt(i);

                _recentWorkspaceFiles.Insert(0, value);
                while (_recentWorkspaceFiles.Count > 20)
                    _recentWorkspaceFiles.RemoveAt(_recentWorkspaceFiles.Count - 1);
                this.RaisePropertyChanged(nameof(RecentWorkspaceFiles));
            }
        }
    }

    // Sometimes we derive and need this parameter.
    // Or by script
    private string? _workspaceDirectoryPath;
    public string WorkspaceDirectoryPath
    {
        get => _workspaceDirectoryPath;
        set
        {
            if (_workspaceDirectoryPath == value)
                return;

            // Mirrors the value into the save directory, as WorkspacePath does for the save path.
            _workspaceDirectoryPath = value;
            _saveWorkspaceDirectoryPath = value;
            
            this.RaisePropertyChanged(nameof(WorkspaceDirectoryPath));
            this.RaisePropertyChanged(nameof(SaveWorkspaceDirectoryPath));
        }
    }

    // List of recently workspaces 
    private AvaloniaList<string> _recentWorkspaceFiles;
    public AvaloniaList<string> RecentWorkspaceFiles
    {
        get => _recentWorkspaceFiles;
        set
        {
            // There is no equality check, so assigning the same list still raises a change.
            _recentWorkspaceFiles = value;
            this.RaisePropertyChanged(nameof(RecentWorkspaceFiles));
        }
    }

    // This path shows which file was imported. After import this path 
    // is destroyed (for example, another path activated)
    private string? _importedWorkspacePath;
    /// <summary>
    /// Reset to "" whenever WorkspacePath or UserActivatedWorkspaceFilePath receives a non-empty
    /// value.
    /// </summary>
    public string ImportedWorkspacePath
    {
        get => _importedWorkspacePath;
        set
        {
            if (_importedWorkspacePath == value)
                return;

            _importedWorkspacePath = value;
            this.RaisePropertyChanged(nameof(ImportedWorkspacePath));
        }
    }
    
    // This path shows what workspace the user open by self.
    public string ActivatedWorkspaceFile;
    /// <summary>
    /// Sets the active path, its directory and both save paths at once by writing the fields
    /// directly. The WorkspacePath setter does not run, so the recent list is not updated. A file
    /// in folder D gives D for both directory values.
    /// </summary>
    public string UserActivatedWorkspaceFilePath
    {
        get => ActivatedWorkspaceFile;
        set
        {
            if (ActivatedWorkspaceFile == value)
                return;

            // ActivatedWorkspaceFile is a public field, so writing it directly skips every side
            // effect of this setter.
            ActivatedWorkspaceFile = value;
           
            _workspacePath = value;
            _workspaceDirectoryPath = Path.GetDirectoryName(value);

            if (value != "")
                _importedWorkspacePath = ""; // destroy

            _saveWorkspacePath = value;
            _saveWorkspaceDirectoryPath = Path.GetDirectoryName(value);

            // Every derived property is raised by hand, since none of the other setters ran.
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

    // When we want to save any file we receive this path.
    // In edit mode we reset it if user open other edit session
    // and the program makes that reset.
    private string? _saveWorkspacePath;
    /// <summary>
    /// Setting this changes only the save target; WorkspacePath, UserActivatedWorkspaceFilePath and
    /// UnittestPath all overwrite it.
    /// </summary>
    public string SaveWorkspacePath
    {
        get => _saveWorkspacePath;
        set
        {
            if (_saveWorkspacePath == value)
                return;

            _saveWorkspacePath = value;
            this.RaisePropertyChanged(nameof(SaveWorkspacePath));
        }
    }

    // Sometimes the good place to save something is the dir with
    // original file
    private string? _saveWorkspaceDirectoryPath;
    /// <summary>
    /// Overwritten by WorkspaceDirectoryPath and UserActivatedWorkspaceFilePath.
    /// </summary>
    public string SaveWorkspaceDirectoryPath
    {
        get => _saveWorkspaceDirectoryPath;
        set
        {
            if (_saveWorkspaceDirectoryPath == value)
                return;

            _saveWorkspaceDirectoryPath = value;
            this.RaisePropertyChanged(nameof(SaveWorkspaceDirectoryPath));
        }
    }

    // Directory to test work with unit tests
    private string? _unittestPath;
    public string UnittestPath
    {
        get => _unittestPath;
        set
        {
            if (_unittestPath == value)
                return;

            _unittestPath = value;
            // Also redirects the save path to the unit test path.
            _saveWorkspacePath = value;
          
            this.RaisePropertyChanged(nameof(UnittestPath));
        }
    }

    // The ini directory with user ini from AppData
    public string IniDirectory
    {
        // Each read builds <base>/<CompanySettingsName>/<ShortProductName> and creates any missing
        // level on the way. The base is ~/Library on macOS and the local application data folder
        // elsewhere. The two names come from ApplicationController's context info.
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // Use macOS-appropriate application support directory
                string macInfo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library");
                if (!Directory.Exists(macInfo))
                    Directory.CreateDirectory(macInfo);

                var data = ApplicationController.GetInstance().Context.Info;
                // The separator is whatever FilePaths.Fix returns for a backslash.
                macInfo = macInfo + FilePaths.Fix(@"\") + data.CompanySettingsName;
                if (!Directory.Exists(macInfo))
                    Directory.CreateDirectory(macInfo);

                macInfo = macInfo + FilePaths.Fix(@"\") + data.ShortProductName;
                if (!Directory.Exists(macInfo))
                    Directory.CreateDirectory(macInfo);

                return macInfo;
            }
            else
            {
                // Windows and Linux (existing code)
                string info = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!Directory.Exists(info))
                    Directory.CreateDirectory(info);

                var data = ApplicationController.GetInstance().Context.Info;
                info = info + FilePaths.Fix(@"\") + data.CompanySettingsName;
                if (!Directory.Exists(info))
                    Directory.CreateDirectory(info);

                info = info + FilePaths.Fix(@"\") + data.ShortProductName;
                if (!Directory.Exists(info))
                    Directory.CreateDirectory(info);

                return info;
            }
        }
    }

    /// <summary>
    /// Directory to store user docking system
    /// </summary>
    public string DockingSystemDirectory
    {
        // The folder is seeded only when it does not exist yet. The top-level files of
        // DefaultDockingSystem in the resources path are copied in, overwriting same-named files,
        // and subfolders are not copied. An existing folder is returned as it is, so layouts saved
        // there persist across runs.
        get
        {
            string dir = IniDirectory + FilePaths.Fix(@"\DockingSystem");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);

                string resourcePath = ApplicationController.GetInstance().Context.Paths.ResourcesPath + FilePaths.Fix(@"\DefaultDockingSystem");
                EZLogger.Info($"resourcePath: {resourcePath} Exist: {Directory.Exists(resourcePath)}");

                // If the resource folder is missing, the new folder stays empty; its existence is
                // logged just above.
                if (Directory.Exists(resourcePath))
                {
                    var resourceFiles = Directory.GetFiles(resourcePath);
                    foreach (var file in resourceFiles)
                    {
                        var fileName = Path.GetFileName(file);
                        var destPath = Path.Combine(dir, fileName);
                        EZLogger.Info("Copy " + file + " to: " + destPath);
                        File.Copy(file, destPath, true);
                    }
                }
            }

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return FilePaths.Fix(dir);
        }
    }

    /// <summary>
    /// Directory with the default docking layout
    /// </summary>       
    public string DefaultDockingSystemDirectory
    {
        // On Windows, a folder under IniDirectory is created if needed and returned. Elsewhere the
        // bundled resources folder is returned without any existence check.
        get
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string dir = Path.Combine(IniDirectory, "DefaultDockingSystem");
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                return dir;
            }
            else
            {
                // For macOS and Linux, directly use the Resources directory
                return Path.Combine(ResourcesPath, "DefaultDockingSystem");
            }
        }
    }

    /// <summary>
    /// Directory to store resources of the programm
    /// </summary>
    public string ResourcesPath
    {
        get
        {
            // Get main directory
            string mainPath = AppContext.BaseDirectory;
            
            // Windows
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return Path.Combine(mainPath, "Resources");
            }
            
            // Mac (if build as single .app file)
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // For single .app, resources should be inside the bundle
                // Structure: AppName.app/Contents/MacOS/AppName (executable)
                // Resources should be at AppName.app/Contents/Resources/
                
                string bundlePath = Path.Combine(mainPath, "..", "Resources");
                // For example, a base of App.app/Contents/MacOS/ yields
                // App.app/Contents/Resources, since GetFullPath resolves the "..".
                return Path.GetFullPath(bundlePath);
            }
            
            // Linux or other OS
            return Path.Combine(mainPath, "Resources");
        }
    }

    // Path to libs file
    public string LibsFile
    {
        get
        {
            // The trailing backslash is passed through FileUtils.PreparePathOSDependingPath before
            // the file name is appended.
            string dir = IniDirectory + "\\";
            FileUtils.PreparePathOSDependingPath(ref dir);
            var data = ApplicationController.GetInstance().Context.Info;
            return dir + @"libs.ini";
        }
    }

    // Path to log file
    public string LogFile
    {
        get
        {
            // Built the same way as LibsFile, in the same IniDirectory.
            string dir = IniDirectory + "\\";
            FileUtils.PreparePathOSDependingPath(ref dir);
            var data = ApplicationController.GetInstance().Context.Info;
            return dir + @"logs.log";
        }
    }

    /// <summary>
    /// Uses a fixed file name inside CrashDirectoryPath, so every reader and writer of this
    /// property shares one file.
    /// </summary>
    public string CrashWorkspaceFile
    {
        get
        {
            string file = CrashDirectoryPath + "\\";
            FileUtils.PreparePathOSDependingPath(ref file);
            return file + "last_crash_workspace.ls4";
        }
    }

    public string CrashDirectoryPath
    {
        get
        {
            // Created under IniDirectory on any read where it is missing.
            string dir = IniDirectory + "\\CrashLogs";
            FileUtils.PreparePathOSDependingPath(ref dir);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            return dir;
        }
    }

    /// <summary>
    /// The name is the local time as yyyyMMdd_HHmmss_fff, then an underscore and the postfix. The
    /// file is neither created nor checked, so two calls in the same millisecond with the same
    /// postfix return the same path.
    /// </summary>
    public string CreateCrashFilePath(string postfix)
    {
        DateTime d = DateTime.Now;
        string path = CrashDirectoryPath + "\\" + d.ToString("yyyyMMdd_HHmmss_fff") + "_" + postfix;
        FileUtils.PreparePathOSDependingPath(ref path);
        return path;
    }
    
    /// <summary>
    /// Probes prefix1, prefix2 and so on in CrashDirectoryPath and returns the first name that does
    /// not exist. For example, if dump1.txt and dump2.txt exist, ("dump", ".txt") gives dump3.txt.
    /// The extension is appended as given, so it needs its own dot, and the file is not created, so
    /// the name is not reserved.
    /// </summary>
    public string NextAvailableFile(string prefix, string extension)
    {
        string folder = CrashDirectoryPath;
        int i = 1;
        string path;
        while (true)
        {
            path = folder + "\\" + prefix + i.ToString() + extension;
            FileUtils.PreparePathOSDependingPath(ref path);

            if(!File.Exists(path))
                return path;
            i++;
        }
    }
}
