/*
 * Sets the MCP allow-control flag on the main view model, then refreshes the open ControlsWindow
 * and the dock widgets of the new main window's shell, each only if present.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MCPs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMCPAllowControl : EditAction
{
    /// <summary>
    /// Unlike the application-exit flag, this starts true, and Clear restores true rather than
    /// false, so a cleared command allows control.
    /// </summary>
    private bool _allowControl = true;
    
    public ChangeMCPAllowControl()
    {
    }
    
    public ChangeMCPAllowControl(bool allowControl)
    {
        _allowControl = allowControl;
    }
    
    #region Command overrides
    public override string TypeName => "ChangeMCPAllowControl";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _allowControl = true;
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
        
        var cmd = (ChangeMCPAllowControl) command;
        _allowControl = cmd._allowControl;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMCPAllowControl();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        // The property is assigned before any refresh, so the windows read the new value when they
        // update.
        executor.McpAllowControl = _allowControl;
        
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
