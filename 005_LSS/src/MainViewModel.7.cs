using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LSS.Commands.Controls;
using ReactiveUI;

public sealed partial class MainViewModel : ReactiveObject
{
	/// <summary>
	/// Looks for a view type named after the command plus "UC2", e.g. SelectEffectsAction gives
	/// "LSS.GUI.NewDesign.Commands.SelectEffectsActionUC2".
	/// </summary>
	public object CreateCommand(CommandBase2 command, ActionKind kind)
	{
		string typeName = command.GetType().Name;
		string viewTypeName = typeName + "UC2";
		// With no assembly qualifier, Type.GetType only searches the calling assembly and the core
		// library, so views in other assemblies fall back.
		Type viewType = Type.GetType("LSS.GUI.NewDesign.Commands" + "." + viewTypeName);
		if (viewType == null)
		{
			return CreateCommandView(command, kind);
		}
		// Any constructor failure, including a missing (command, kind) constructor, also falls
		// back instead of propagating.
		try
		{
			return Activator.CreateInstance(viewType, command, kind);
		}
		catch
		{
			return CreateCommandView(command, kind);
		}
	}

	/// <summary>
	/// Returns false while the lock is held, so it is not reentrant; every caller that got true
	/// must call Unlock.
	/// </summary>
	public bool TryLock()
	{
		if (isDirty)
			return false;
		isDirty = true;
		return true;
	}

	public void Unlock()
	{
		isDirty = false;
	}
	
	/// <summary>
	/// These four properties are raised together so bindings re-read them whenever device
	/// connection status changes.
	/// </summary>
	public void RaiseStatusChanged()
	{
		this.RaisePropertyChanged(nameof(AreAllDevicesConnected));
		this.RaisePropertyChanged(nameof(IsAnyDeviceConnected));
		this.RaisePropertyChanged(nameof(IsSomeDeviceDisconnected));
		this.RaisePropertyChanged(nameof(AreAllDevicesDisconnected));
	}
	
	public void StopAllSounds()
	{
	    new StopSound().Execute(this);
	}

    public string NewAvailableVersion
    {
        get => newAvailableVersion;
        set
        {
            // The equality check skips redundant notifications; for nullable dates, null equals
            // null.
            if (newAvailableVersion == value) return;
            newAvailableVersion = value;
            this.RaisePropertyChanged(nameof(NewAvailableVersion));
        }
    }

    public DateTime? NewVersionReleaseDate
    {
        get => newVersionReleaseDate;
        set
        {
            if (newVersionReleaseDate == value) return;
            newVersionReleaseDate = value;
            this.RaisePropertyChanged(nameof(NewVersionReleaseDate));
        }
    }

    public DateTime? LastNewVersionWindowShownDate
    {
        get => lastNewVersionWindowShownDate;
        set
        {
            if (lastNewVersionWindowShownDate == value) return;
            lastNewVersionWindowShownDate = value;
            this.RaisePropertyChanged(nameof(LastNewVersionWindowShownDate));
        }
    }

    /// <summary>
    /// The version check of the main window: the newest version the settings know of
    /// (new_available_version) against this one. It reads nothing from the network, so without
    /// a newer version on record it reports none.
    /// </summary>
    public Task<(string latestVersion, string releaseNotes, bool isNewer)> CheckForUpdate()
    {
        string latest = NewAvailableVersion ?? "";
        bool isNewer = Version.TryParse(latest, out Version? available)
            && Version.TryParse(LSSVersion, out Version? current)
            && available > current;
        return Task.FromResult((latest, "", isNewer));
    }

    /// <summary>
    /// Saves what the program keeps between starts (settings.xml and the animation library), as
    /// the end of AppStartup.Main does; the exit button calls it before it ends the process.
    /// </summary>
    public void SaveMenu()
    {
        AppController.ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);
        AppController.ExecuteCommand(new ExportLibraryFileAction(Paths.LibsFile), ActionKind.None, true, false);
    }

    /// <summary>
    /// Replaces the workspace by a new one (NewWorkspaceCommand), as the File tab's New does.
    /// </summary>
    public void NewWorkspace()
    {
        AppController.ExecuteCommand(new NewWorkspaceCommand(), ActionKind.None, true, false);
    }

    /// <summary>
    /// The folder the workspace and LSS file dialogs open in: that of the current workspace.
    /// </summary>
    public string LastProjectPath => Paths.WorkspaceDirectoryPath;

    public string LastLSS => Paths.WorkspaceDirectoryPath;

    /// <summary>
    /// The state of the views is reset when the application (re)starts its framework; the
    /// workspace loaded with the settings stays.
    /// </summary>
    public void ResetApplication() => ResetSelection();

    public string LastShownServerVersion
    {
        get => currentFilePath;
        set
        {
            if (currentFilePath == value) return;
            currentFilePath = value;
            this.RaisePropertyChanged(nameof(LastShownServerVersion));
        }
    }
    
	[System.Serializable]
	private sealed class DelegateCache
	{
		public static readonly DelegateCache Instance = new DelegateCache();

		public static Func<System.Drawing.FontFamily, string> FamilyNameSelector;

		public static Func<string, IEnumerable<string>> FontFilesSelector;

		public static Func<string, bool> HasTextSelector;

		public static Func<string, string> TrimSelector;

		public static Func<string, string> PathSelector;

		public static Func<int, int> IntSelector;

		/// <summary>
		/// Throws NullReferenceException on a null font family.
		/// </summary>
		internal string GetFamilyName(System.Drawing.FontFamily fontFamily)
		{
			return fontFamily.Name;
		}

		/// <summary>
		/// A missing directory yields an empty sequence instead of DirectoryNotFoundException; only
		/// top-level *.ttf files are listed.
		/// </summary>
		internal IEnumerable<string> GetFontFiles(string directory)
		{
			if (!Directory.Exists(directory))
			{
				return Array.Empty<string>();
			}
			return Directory.GetFiles(directory, "*.ttf");
		}

		/// <summary>
		/// Whitespace-only strings count as having no text.
		/// </summary>
		internal bool HasText(string text)
		{
			return !string.IsNullOrWhiteSpace(text);
		}

		internal string PassThroughText(string text)
		{
			return text;
		}

		internal string PassThroughPath(string path)
		{
			return path;
		}

		internal int PassThroughNumber(int number)
		{
			return number;
		}
	}
}
