/*
 * Sets the MCP allow-read-only flag on the main view model, then refreshes the open ControlsWindow
 * and the dock widgets of the new main window's shell, each only if it exists.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MCPs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMCPAllowReadOnly : EditAction
{
    /// <summary>
    /// Starts true here and is reset to true by Clear, so both a new command and a cleared one
    /// allow read-only.
    /// </summary>
    private bool _allowReadOnly = true;
    
    public ChangeMCPAllowReadOnly()
    {
    }
    
    public ChangeMCPAllowReadOnly(bool allowReadOnly)
    {
        _allowReadOnly = allowReadOnly;
    }
    
    #region Command overrides
    public override string TypeName => "ChangeMCPAllowReadOnly";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _allowReadOnly = true;
    }
    
    /// <summary>
    /// The cast throws unless command is a ChangeMCPAllowReadOnly. Clear before it keeps the
    /// reset-then-copy order used by the other commands.
    /// </summary>
    public override void Copy(EditAction command)
    {
        Clear();
        
        var cmd = (ChangeMCPAllowReadOnly) command;
        _allowReadOnly = cmd._allowReadOnly;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMCPAllowReadOnly();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        // The flag is set before the windows refresh so they show the new value.
        executor.McpAllowReadOnly = _allowReadOnly;
        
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
