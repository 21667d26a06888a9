using LSS;
using LSS.GUI;
using LSS.GUI.Tools;
using FenbeRa.Xml;
using System;
using System.Xml;

/// <summary>
/// Exports the workspace and its resource files as a package.
/// </summary>
public sealed class WorkspaceExporter : RunnableTask
{
	private string mOutputPackagePath;

	private string mPackageWorkspacePath;

	private string mPackageName;

	private string mPackageRootPath;

	private string mPackageResourcePath;

	private string mPackageXmlPath;

	private string mTempArchivePath;

	private ExportState mStep;

	private int mCurrentMovingResourceIndex;

	private int mTotalMovingResourceSize;

	private int mDoneMovingResourceSize;

	private System.Collections.Generic.Dictionary<string, string> mResourceMap;

	private System.Collections.Generic.List<ResourceCopyItem> mMovementPairs;

	private enum ExportState
	{
		Idle,
		MovingResource,
		SavingXml,
		Archiving,
		Done
	}

	private struct ResourceCopyItem
	{
		public string sourcePath;

		public string destinationPath;
	}

	protected override void OnStarted(ActionContext aArgs)
	{
		try
		{
			InitializeExportPackage(aArgs);
			StartExportProgress(aArgs);
			mStep = ExportState.MovingResource;
		}
		catch (Exception ex)
		{
			// The error is set before FinishAbort so it is in place when the run ends.
			error = "Export failed. " + ex.Message;
			FinishAbort(aArgs);
		}
	}

	protected override bool CanStart(ActionContext aArgs)
	{
		try
		{
			// Each call runs one step and returns true while steps remain. It returns false after
			// archiving or in any other state.
			if (mStep == ExportState.MovingResource)
			{
				if (mCurrentMovingResourceIndex < mMovementPairs.Count)
				{
					int currentMovingResourceIndex = mCurrentMovingResourceIndex;
					mCurrentMovingResourceIndex = currentMovingResourceIndex + 1;
					ResourceCopyItem pair = mMovementPairs[currentMovingResourceIndex];
					// The index advances before the copy, so a failed copy is not retried; the
					// exception aborts the whole export. The destination directory is new and
					// names are unique, so overwrite:false throws only if the file appeared from
					// elsewhere.
					System.IO.File.Copy(pair.sourcePath, pair.destinationPath, overwrite: false);
					SetProgress(aArgs);
					return true;
				}
				mStep = ExportState.SavingXml;
				SetProgress(aArgs);
				return true;
			}
			if (mStep == ExportState.SavingXml)
			{
				SavePackageWorkspaceXml(aArgs);
				mStep = ExportState.Archiving;
				// From here mDoneMovingResourceSize counts finished non-copy steps (XML = 1,
				// archive = 2), not resource bytes.
				mDoneMovingResourceSize = 1;
				SetProgress(aArgs);
				return true;
			}
			if (mStep == ExportState.Archiving)
			{
				ArchivePackageWorkspace();
				mDoneMovingResourceSize = 2;
				SetProgress(aArgs);
				mStep = ExportState.Done;
				return false;
			}
			return false;
		}
		catch (Exception ex)
		{
			error = "Export failed. " + ex.Message;
			FinishAbort(aArgs);
			return false;
		}
	}

	/// <summary>
	/// Finishes the operation after successful processing.
	/// </summary>
	/// <param name="aArgs">Thread Arguments</param>
	protected override void OnStopped(ActionContext aArgs)
	{
		mStep = ExportState.Done;
		StopExportProgress(aArgs);
		CleanTemporaryFiles();
	}

	/// <summary>
	/// Finishes the operation after aborting.
	/// </summary>
	/// <param name="aArgs">Thread Arguments</param>
	protected override void FinishAbort(ActionContext aArgs)
	{
		// An abort leaves the state Idle, while a normal stop leaves it Done.
		mStep = ExportState.Idle;
		StopExportProgress(aArgs);
		CleanTemporaryFiles();
	}

	private void InitializeExportPackage(ActionContext aArgs)
	{
		// All per-run state is reset here, so the same instance can export again.
		mStep = ExportState.Idle;
		mCurrentMovingResourceIndex = 0;
		mResourceMap.Clear();
		mMovementPairs.Clear();
		// The extension is always replaced, e.g. "proj.ls4" becomes "proj.lss4bundle".
		mOutputPackagePath = NormalizeExportPackagePath(mPackageWorkspacePath);
		mPackageName = SanitizeFileName(System.IO.Path.GetFileNameWithoutExtension(mOutputPackagePath));
		mPackageRootPath = BuildTemporaryPackageDirectoryPath(mPackageName);
		// The archive is kept outside mPackageRootPath so it is not among the files it zips.
		mTempArchivePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), mPackageName + "-" + Guid.NewGuid().ToString("N") + ".zip");
		mPackageXmlPath = System.IO.Path.Combine(mPackageRootPath, mPackageName + ".ls4");
		string directoryName = System.IO.Path.GetDirectoryName(mOutputPackagePath);
		// GetDirectoryName returns null for a root path, which cannot hold the bundle.
		if (string.IsNullOrWhiteSpace(directoryName))
		{
			throw new InvalidOperationException("Cannot resolve export package directory.");
		}
		System.IO.Directory.CreateDirectory(directoryName);
		mPackageResourcePath = System.IO.Path.Combine(mPackageRootPath, "resources");
		System.IO.Directory.CreateDirectory(mPackageResourcePath);
		PrepareResourceCopies(aArgs);
		mTotalMovingResourceSize = mMovementPairs.Count;
		mDoneMovingResourceSize = 0;
	}

	private void PrepareResourceCopies(ActionContext aArgs)
	{
		string resourceBasePath = ResolveResourceBasePath(aArgs);
		// Matching ignores case, so "a.png" and "A.png" become "a.png" and "A_1.png".
		System.Collections.Generic.HashSet<string> romUsedTargetFileNames = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
		System.Collections.Generic.List<string> allResourcePathList = aArgs.Workspace.GetAllResourcePathList();
		foreach (string item in allResourcePathList)
		{
			// Empty entries and paths already mapped are skipped, so a resource listed twice is
			// copied once.
			if (item != "" && !mResourceMap.ContainsKey(item))
			{
				string text2 = ResolveSourceResourcePath(item, resourceBasePath);
				// A relative path with no workspace base resolves to "". Such a resource is
				// skipped without a warning.
				if (text2 != "")
				{
					if (!System.IO.File.Exists(text2))
					{
						// A missing file only warns and gets no map entry, so the export continues
						// without it.
						AddWarningOnce("Cannot export resource file: " + text2);
					}
					else
					{
						string text3 = AllocateTargetFileName(text2, romUsedTargetFileNames);
						string targetResourcePath = System.IO.Path.Combine(mPackageResourcePath, text3);
						// The key is the path as the workspace lists it. The value is relative to
						// the package root with forward slashes, e.g. "resources/logo.png".
						mResourceMap.Add(item, System.IO.Path.Combine("resources", text3).Replace('\\', '/'));
						mMovementPairs.Add(new ResourceCopyItem
						{
							sourcePath = text2,
							destinationPath = targetResourcePath
						});
					}
				}
			}
		}
	}

	private void SavePackageWorkspaceXml(ActionContext aArgs)
	{
		FenbeRa.Xml.XmlSaveFile xmlSaveFile = new FenbeRa.Xml.XmlSaveFile();
		XmlElement nodeFile;
		if (!xmlSaveFile.Init("LSS4", out nodeFile, mPackageXmlPath, new FenbeRa.Xml.XmlSavingContext()))
		{
			throw new InvalidOperationException("Cannot initialize workspace XML export.");
		}
		try
		{
			foreach (System.Collections.Generic.KeyValuePair<string, string> movePairMap in mResourceMap)
			{
				// Keys the context already holds are skipped so Add cannot throw.
				if (!xmlSaveFile.Context.ChangedResources.ContainsKey(movePairMap.Key))
				{
					xmlSaveFile.Context.ChangedResources.Add(movePairMap.Key, movePairMap.Value);
				}
			}
			XmlElement xmlElement = xmlSaveFile.XmlDoc.CreateElement("Workspace");
			XmlUtils.AppendAttribute(xmlSaveFile, xmlElement, "LSSVersion", aArgs.Info.ProductVersion);
			nodeFile.AppendChild(xmlElement);
			aArgs.Workspace.Save(xmlSaveFile, xmlElement);
		}
		finally
		{
			xmlSaveFile.Close();
		}
	}

	private void ArchivePackageWorkspace()
	{
		if (System.IO.File.Exists(mTempArchivePath))
		{
			System.IO.File.Delete(mTempArchivePath);
		}
		// includeBaseDirectory puts every entry under the temporary folder name, including its
		// timestamp and random suffix.
		System.IO.Compression.ZipFile.CreateFromDirectory(mPackageRootPath, mTempArchivePath, System.IO.Compression.CompressionLevel.Optimal, includeBaseDirectory: true);
		if (System.IO.File.Exists(mOutputPackagePath))
		{
			System.IO.File.Delete(mOutputPackagePath);
		}
		// The archive is fully built before the existing output is deleted, so a failed zip leaves
		// the previous bundle untouched.
		System.IO.File.Move(mTempArchivePath, mOutputPackagePath);
	}

	/// <summary>
	/// Errors are swallowed so cleanup never replaces the export's own result or message.
	/// </summary>
	private void CleanTemporaryFiles()
	{
		try
		{
			if (System.IO.File.Exists(mTempArchivePath))
			{
				System.IO.File.Delete(mTempArchivePath);
			}
		}
		catch (Exception)
		{
		}
		try
		{
			if (System.IO.Directory.Exists(mPackageRootPath))
			{
				bool recursive = true;
				System.IO.Directory.Delete(mPackageRootPath, recursive);
			}
		}
		catch (Exception)
		{
		}
	}

	private void SetProgress(ActionContext aArgs)
	{
		double progress;
		int total = mTotalMovingResourceSize + 2;
		if (total <= 0)
		{
			progress = 1.0;
		}
		else
		{
			// Progress is the number of finished steps over the resource count plus 2. With 3
			// resources: 3/5 after the copies, 4/5 after the XML and 5/5 after the archive.
			progress = (double)(mCurrentMovingResourceIndex + mDoneMovingResourceSize) / (double)total;
		}
		if (progress < 0.0)
		{
			progress = 0.0;
		}
		if (progress > 1.0)
		{
			progress = 1.0;
		}
		// The value is posted to the UI thread; each closure captures its own progress.
		UiDispatcher.PostWrite(delegate
		{
			aArgs.ProgressBar.Next(progress);
		}, null);
	}

	private void StartExportProgress(ActionContext aArgs)
	{
		UiDispatcher.PostWrite(delegate
		{
			aArgs.ProgressBar.MainTitle = System.IO.Path.GetFileName(mOutputPackagePath);
			aArgs.ProgressBar.Title = "Exporting workspace";
			if (!aArgs.ProgressBar.IsActive)
			{
				aArgs.ProgressBar.Start();
			}
			aArgs.ProgressBar.Next(0.0);
		}, null);
	}

	private void StopExportProgress(ActionContext aArgs)
	{
		UiDispatcher.PostWrite(delegate
		{
			if (aArgs.ProgressBar.IsActive)
			{
				aArgs.ProgressBar.Stop();
			}
		}, null);
	}

	private static string NormalizeExportPackagePath(string aInWorkspacePath)
	{
		if (aInWorkspacePath == null || aInWorkspacePath.Trim() == "")
		{
			throw new ArgumentException("Export package path is empty.", nameof(aInWorkspacePath));
		}
		string fullPath = System.IO.Path.GetFullPath(aInWorkspacePath);
		return System.IO.Path.ChangeExtension(fullPath, ".lss4bundle");
	}

	private static string BuildTemporaryPackageDirectoryPath(string aPackageName)
	{
		string tempPath = System.IO.Path.GetTempPath();
		string timestamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss");
		string random = Guid.NewGuid().ToString("N").Substring(0, 8);
		string text = aPackageName + "-" + timestamp + "-" + random;
		string text2 = System.IO.Path.Combine(tempPath, text);
		int num = 1;
		// This loop only runs when the random name already exists; it appends -1, -2 and so on.
		while (System.IO.Directory.Exists(text2))
		{
			text2 = System.IO.Path.Combine(tempPath, text + "-" + num.ToString());
			num++;
		}
		// The directory exists on return; CleanTemporaryFiles removes it after success or abort.
		System.IO.Directory.CreateDirectory(text2);
		return text2;
	}

	private static string ResolveResourceBasePath(ActionContext aArgs)
	{
		// Relative resource paths resolve against the saved workspace folder, else the imported
		// one.
		if (aArgs.Paths.WorkspacePath != "")
		{
			return System.IO.Path.GetDirectoryName(aArgs.Paths.WorkspacePath);
		}
		if (aArgs.Paths.ImportedWorkspacePath != "")
		{
			return System.IO.Path.GetDirectoryName(aArgs.Paths.ImportedWorkspacePath);
		}
		return "";
	}

	private static string ResolveSourceResourcePath(string aResourcePath, string aResourceBasePath)
	{
		if (System.IO.Path.IsPathRooted(aResourcePath))
		{
			return System.IO.Path.GetFullPath(aResourcePath);
		}
		if (aResourceBasePath == "")
		{
			return "";
		}
		return System.IO.Path.GetFullPath(System.IO.Path.Combine(aResourceBasePath, aResourcePath));
	}

	private static string AllocateTargetFileName(string aSourceResourcePath, System.Collections.Generic.HashSet<string> aUsedTargetFileNames)
	{
		string text = SanitizeFileName(System.IO.Path.GetFileNameWithoutExtension(aSourceResourcePath));
		string text2 = System.IO.Path.GetExtension(aSourceResourcePath);
		string text3 = text + text2;
		int num = 1;
		while (aUsedTargetFileNames.Contains(text3))
		{
			// Repeated names get a counter, e.g. three "logo.png" sources become logo.png,
			// logo_1.png and logo_2.png.
			text3 = text + "_" + num.ToString() + text2;
			num++;
		}
		aUsedTargetFileNames.Add(text3);
		return text3;
	}

	private static string SanitizeFileName(string aFileName)
	{
		if (aFileName == null)
		{
			aFileName = "";
		}
		aFileName = aFileName.Trim();
		if (aFileName == "")
		{
			// Names that are empty or all whitespace fall back to "Workspace".
			aFileName = "Workspace";
		}
		char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
		foreach (char oldChar in invalidFileNameChars)
		{
			aFileName = aFileName.Replace(oldChar, '_');
		}
		// "." and ".." would name the current or parent directory instead of a file.
		if (aFileName == "." || aFileName == "..")
		{
			aFileName = "Workspace";
		}
		return aFileName;
	}
}
