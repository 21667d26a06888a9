/*
 * Writes the current workspace to an XML file under an LSS4 root, with the product version on a
 * Workspace element. Before the workspace saves itself, relative image paths are mapped to
 * absolute ones in the save context when the target directory differs from the workspace's
 * previous directory. Unless the save is an export, the workspace path and directory then point at
 * the new file, and any crash-recovery file is deleted.
 */
using FenbeRa.Xml;
using System;
using System.Collections.Generic;
using System.Xml;

public sealed class SaveWorkspaceAction : IEditCommand
{
    private string path;
    private bool isExport;

    public SaveWorkspaceAction()
    {
    }

    /// <summary>
    /// Saves the workspace to the path; an export (or the crash copy) leaves the current workspace
    /// path as it is.
    /// </summary>
    public SaveWorkspaceAction(string path, bool isExport)
    {
        this.path = path;
        this.isExport = isExport;
    }

    public override string TypeName { get { return "SaveWorkspace"; } }
    public override string DisplayName { get { return "Save workspace"; } }
    public override string GenerateDescription(ActionContext execContext)
    { return "Save workspace"; }

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Execute(ActionContext execContext)
    {
        XmlSaveFile xmlSaveFile = new XmlSaveFile();
        // If the file cannot be initialised, the action returns without saving and without
        // changing any path.
        if (!xmlSaveFile.Init("LSS4", out XmlElement rootXml, path, new XmlSavingContext()))
            return;

        // This must run before Workspace.Save, so the ChangedResources map is already filled when
        // resources are written.
        MakeResourcePathsRelative(execContext, xmlSaveFile, path);

        XmlElement workspaceElem = xmlSaveFile.XmlDoc.CreateElement("Workspace");
        XmlUtils.AppendAttribute(xmlSaveFile.XmlDoc, workspaceElem, "LSSVersion", execContext.Info.ProductVersion);
        rootXml.AppendChild(workspaceElem);
        execContext.Workspace.Save(xmlSaveFile, workspaceElem);
        xmlSaveFile.Close();

        if (!isExport)
        {
            execContext.Paths.WorkspacePath = path;
            execContext.Paths.WorkspaceDirectoryPath = System.IO.Path.GetDirectoryName(path);
            if (System.IO.File.Exists(ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile))
                System.IO.File.Delete(ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile);
        }
    }

    private void MakeResourcePathsRelative(ActionContext execContext, XmlSaveFile xmlSaveFile, string savePath) 
    {
        var oldFilePath = "";
        // The base directory is the saved workspace's folder, or else the imported workspace's
        // folder. With neither, no paths are mapped.
        if (execContext.Paths.WorkspacePath != "")
            oldFilePath = System.IO.Path.GetDirectoryName(execContext.Paths.WorkspacePath);
        else if (execContext.Paths.ImportedWorkspacePath != "")
            oldFilePath = System.IO.Path.GetDirectoryName(execContext.Paths.ImportedWorkspacePath);

        if (oldFilePath == "")
            return;

        var saveDir = System.IO.Path.GetDirectoryName(savePath);
        // Directories match after both are resolved to full paths, a trailing separator is trimmed
        // and case is ignored. A save into the same folder leaves relative paths as they are.
        bool isSameDir = oldFilePath != null &&
                         oldFilePath != "" &&
                         string.Equals(System.IO.Path.GetFullPath(saveDir).TrimEnd(System.IO.Path.DirectorySeparatorChar), System.IO.Path.GetFullPath(oldFilePath).TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        if (!isSameDir)
        {
            List<string> paths = execContext.Workspace.GetPathsFromImages();
            foreach (var path in paths)
            {
                if (path == "")
                    continue;
                // isAbsolute is true for a path that is not rooted.
                var isAbsolute = !System.IO.Path.IsPathRooted(path);
                if (isAbsolute && !xmlSaveFile.Context.ChangedResources.ContainsKey(path))
                {
                    // A relative image path is resolved against the old directory, so img/a.png
                    // under base folder proj maps to the full path of proj/img/a.png. A path
                    // already mapped is skipped.
                    var newAbsolute = System.IO.Path.GetFullPath(System.IO.Path.Combine(oldFilePath, path));
                    xmlSaveFile.Context.ChangedResources.Add(path, newAbsolute);
                }
            }
        }
    }
}
