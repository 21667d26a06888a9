/*
 * Saves the workspace to an XML file under an "LSS4" root, inside a Workspace element that records
 * the product version. When the target directory differs from the current workspace's directory,
 * relative resource paths are first mapped to absolute paths. Unless the save is a backup, the new
 * path and directory become the current workspace location, and the crash workspace file is
 * deleted.
 */
using FenbeRa.Xml;
using System;
using System.IO;
using System.Xml;

public sealed class SaveWorkspaceAction : CommandBase2
{
	private string workspaceFilePath;

	private bool isBackup;

	public override string TypeName => "SaveWorkspace";

	public override string DisplayName => "Save workspace";

	public override string GenerateDescription(MainViewModel acontext)
	{
		return "Save workspace";
	}

	public override ActionKind ActionType => ActionKind.Edit;

	public override void Execute(MainViewModel acontext)
	{
		XmlSaveFile xmlSaveFile = new XmlSaveFile();
		// If Init fails, nothing is written and no paths change.
		if (xmlSaveFile.Init("LSS4", out var root, workspaceFilePath, new XmlSavingContext()))
		{
			// This runs before Workspace.Save, which gets the same save file, so ChangedResources
			// is already filled when the workspace is written.
			RebaseRelativeResources(acontext, xmlSaveFile, workspaceFilePath);
			XmlElement xmlElement = xmlSaveFile.XmlDoc.CreateElement("Workspace");
			XmlUtils.AppendAttribute(xmlSaveFile, xmlElement, "LSSVersion", acontext.Info.ProductVersion);
			root.AppendChild(xmlElement);
			acontext.Workspace.Save(xmlSaveFile, xmlElement);
			xmlSaveFile.Close();
			if (!isBackup)
			{
				acontext.Paths.WorkspacePath = workspaceFilePath;
				acontext.Paths.WorkspaceDirectoryPath = Path.GetDirectoryName(workspaceFilePath);
				if (File.Exists(ApplicationHost.GetInstance().Context.Paths.CrashWorkspaceFile))
				{
					File.Delete(ApplicationHost.GetInstance().Context.Paths.CrashWorkspaceFile);
				}
			}
		}
	}

	private void RebaseRelativeResources(MainViewModel context, XmlSaveFile saveFile, string targetPath)
	{
		string targetDirectory = Path.GetDirectoryName(targetPath);
		string sourceDirectory = "";
		// The current workspace path comes first; the imported path is used only when no workspace
		// path is set.
		if (context.Paths.WorkspacePath != "")
		{
			sourceDirectory = Path.GetDirectoryName(context.Paths.WorkspacePath);
		}
		else if (context.Paths.ImportedWorkspacePath != "")
		{
			sourceDirectory = Path.GetDirectoryName(context.Paths.ImportedWorkspacePath);
		}
		if (sourceDirectory == "")
		{
			return;
		}
		// Directories are compared as full paths, with trailing separators trimmed and case
		// ignored, so directories that differ only in case count as the same and nothing is
		// remapped.
		if (sourceDirectory == null || sourceDirectory == "" || !string.Equals(Path.GetFullPath(targetDirectory).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(sourceDirectory).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
		{
			foreach (string resourcePath in context.Workspace.jii())
			{
				if (!(resourcePath == "") && !Path.IsPathRooted(resourcePath) && !saveFile.Context.ChangedResources.ContainsKey(resourcePath))
				{
					// Example: source directory /proj/old and resource media/x.png map to
					// /proj/old/media/x.png. Rooted, empty and already recorded paths are skipped.
					string fullPath = Path.GetFullPath(Path.Combine(sourceDirectory, resourcePath));
					saveFile.Context.ChangedResources.Add(resourcePath, fullPath);
				}
			}
		}
	}
}
