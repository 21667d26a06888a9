/*
 * Switches MCP on or off through the main view model, then refreshes the open ControlsWindow and
 * the dock widgets of the new main window's shell, each only if it exists.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MCPs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class ChangeMCPEnabled : EditAction
{
    /// <summary>
    /// False after the parameterless constructor and after Clear, so a reset command disables MCP.
    /// </summary>
    private bool _mcpEnabled;
    
    public ChangeMCPEnabled() { }

    public ChangeMCPEnabled(bool mcpEnabled)
    {
        _mcpEnabled = mcpEnabled;
    }
    
    #region Command overrides
    public override string TypeName => "ChangeMCPEnabled";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _mcpEnabled = false;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
        
        var cmd = (ChangeMCPEnabled) command;
        _mcpEnabled = cmd._mcpEnabled;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMCPEnabled();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        // The view model is updated first, so the refreshes that follow read the new state.
        executor.McpEnabled = _mcpEnabled;
        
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
