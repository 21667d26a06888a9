/*
 * Loader subclass whose preparation step accepts the file unchanged, keeping its path with an
 * empty change description and returning true, and then clears ImportedWorkspacePath. Its two
 * static helpers forward to LoadWorkspaceElement and kas on the base loader.
 */
using System.Xml;
using System;

using LSS.Data;

public sealed class WorkspaceImportLoader : WorkspaceLoader
{
    protected override bool TryPrepareWorkspace(ActionContext sWorkspace, string sFilePath, out string sModifiedFilePath, out string sChangeDescription)
    {
        sModifiedFilePath = sFilePath;
        sChangeDescription = "";

        return true;
    }


    protected override void OnWorkspacePrepared(ActionContext sWorkspace, string sModifiedFilePath)
    {
        sWorkspace.Paths.ImportedWorkspacePath = "";
    }

    public static void LoadFromXmlNode(Workspace2 bDescr, FenbeRa.Xml.XmlLoadFile bDoc, XmlNode bNode, Type bScnType)
    {
        WorkspaceLoader.LoadWorkspaceElement(bDescr, bDoc, bNode, bScnType);
    }

    public static void InitializeLoad(Workspace2 bDescr)
    {
        WorkspaceLoader.kas(bDescr);
    }
}
