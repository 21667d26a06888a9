/*
 * Stores an MCP token string and writes it to the main view model, then refreshes the open
 * ControlsWindow and the new main window's shell dock widgets.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MCPs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMCPToken : EditAction
{
    /// <summary>
    /// Null after the parameterless constructor, but an empty string after Clear, so a new command
    /// and a cleared one pass different values to McpToken.
    /// </summary>
    private string _token;
    
    #region Command overrides
    public ChangeMCPToken() { }

    public ChangeMCPToken(string token)
    {
        _token = token;
    }

    public override string TypeName => "ChangeMCPToken";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _token = "";
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
        
        var cmd = (ChangeMCPToken) command;
        _token = cmd._token;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMCPToken();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        // The token is written before any refresh, so the windows pick up the new value.
        executor.McpToken = _token;
        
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
