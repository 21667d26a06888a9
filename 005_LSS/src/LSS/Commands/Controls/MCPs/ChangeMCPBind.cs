/*
 * Turns a bind address string into an McpBindMode2 value on the main view model, then refreshes
 * the open ControlsWindow and the new main window's shell dock widgets.
 */
using LSS.GUI;
using LSS.GUI.Controls;

namespace LSS.Commands.Controls.MCPs;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeMCPBind : EditAction
{
    private string _bindMode;

    #region Command overrides
    public ChangeMCPBind() { }

    public ChangeMCPBind(string bindMode)
    {
        _bindMode = bindMode;
    }

    public override string TypeName => "ChangeMCPBind";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _bindMode = "127.0.0.1";
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
        
        var cmd = (ChangeMCPBind) command;
        _bindMode = cmd._bindMode;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeMCPBind();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        executor.McpBindMode =
            _bindMode == "127.0.0.1" || _bindMode == "localhost" ? McpBindMode2.BindToLocalhost : McpBindMode2.BindToAll;
        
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
