/*
 * Sets the MCP allow-application-exit flag on the main view model. It then refreshes the open
 * ControlsWindow, if there is one, and the dock widgets of the shell window that owns the new main
 * window.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MCPs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class ChangeMCPAllowApplicationExit : EditAction
{
    /// <summary>
    /// False after the parameterless constructor and after Clear, so a reset command disallows
    /// exit.
    /// </summary>
    private bool _allowApplicationExit;

    public ChangeMCPAllowApplicationExit() { }

    public ChangeMCPAllowApplicationExit(bool allowApplicationExit)
    {
        _allowApplicationExit = allowApplicationExit;
    }

    #region Command overrides
    public override string TypeName => "ChangeMCPAllowApplicationExit";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _allowApplicationExit = false;
    }
    
    /// <summary>
    /// Clear runs before the cast and the field copy. The cast throws if command is not a
    /// ChangeMCPAllowApplicationExit.
    /// </summary>
    public override void Copy(EditAction command)
    {
        Clear();
        
        var cmd = (ChangeMCPAllowApplicationExit) command;
        _allowApplicationExit = cmd._allowApplicationExit;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMCPAllowApplicationExit();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        executor.McpAllowApplicationExit = _allowApplicationExit;
        
        // Each refresh is skipped on its own when its window is absent, so the view model value is
        // set even if no UI is open.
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
