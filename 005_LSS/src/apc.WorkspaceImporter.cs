using System;
using System.Xml;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class WorkspaceImporter:WorkspaceLoader
{
	#region Public Methods
	/// <summary>
	/// Passes the requested cell through unchanged with an empty path value and always reports
	/// success.
	/// </summary>
	protected override bool TryPrepareWorkspace(MainViewModel context, string newCell, out string newSelCell, out string val)
	{
		newSelCell=newCell;
		val="";
		return true;
	}
	protected override void OnWorkspacePathReady(MainViewModel context, string val)
	{
		context.Paths.ImportedWorkspacePath="";
	}
	#endregion
	public static void LoadFromXml(Workspace2 workspace, XmlLoadFile file, System.Xml.XmlNode parentNode, System.Type type)
	{			
		WorkspaceLoader.LoadWorkspaceElement(workspace, file, parentNode, type);
	}
	public static void Reset(Workspace2 workspace)
	{
		WorkspaceLoader.ResetWorkspace(workspace);
	}
}
