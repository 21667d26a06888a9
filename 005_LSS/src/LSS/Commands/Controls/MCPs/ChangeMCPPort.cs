/*
 * Sets the MCP port on the main view model from a stored integer, then refreshes the open
 * ControlsWindow and the new main window's shell dock widgets.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MCPs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMCPPort : EditAction
{
    /// <summary>
    /// 47650 is the default both here and in Clear. If only one of them is changed, a cleared
    /// command and a new one carry different ports.
    /// </summary>
    private int _port = 47650;
    
    public ChangeMCPPort()
    {
    }
    
    public ChangeMCPPort(int port)
    {
        _port = port;
    }
    
    #region Command overrides
    public override string TypeName => "ChangeMCPPort";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _port = 47650;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
        
        var cmd = (ChangeMCPPort) command;
        _port = cmd._port;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMCPPort();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        // The stored int is assigned as it is; this command does no range check of its own.
        executor.McpPort = _port;
        
        var ctrlWndw = executor.FindOpenedWindowOfType(typeof(ControlsWindow));
        ctrlWndw?.UpdateControls();

        var shViewRefr = executor.NewMainWindow;
        
        if (shViewRefr != null)
        {
            var shWindow = shViewRefr.OwnerWindow as LSS.GUI.NewDesign.Shell.ShellWindow;
            shWindow?.ActiveView?.RefreshAllDockWidgets();
        }
    }
    #endregion
}
