/*
 * Holds an enabled flag and a device name, and when executed writes both onto the RemoteDevice
 * control found by type in the workspace's control set.
 */
using LSS.GUI;

namespace LSS.Commands.Controls.LSSRemote;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ChangeLSSRemote : EditAction
{
    #region Variables
    private bool _isEnabled;
    private string _deviceName;
    #endregion
    
    #region Command overrides
    public override string TypeName => "ChangeLSSRemote";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Restores the defaults: the remote is disabled and the name goes back to its preset string.
    /// Copy calls this before it takes the other command's values.
    /// </summary>
    public override void Clear()
    {
        _isEnabled = false;
        _deviceName = "LSS 4";
    }
    
    public override void Copy(EditAction command)
    {
        Clear();
        
        // The cast requires a ChangeLSSRemote and throws for any other EditAction.
        var cmd = (ChangeLSSRemote) command;

        _isEnabled = cmd._isEnabled;
        _deviceName = cmd._deviceName;
    }
    
    public override EditAction Clone()
    {
        var toRet = new ChangeLSSRemote();
        toRet.Copy(this);
        return toRet;
    }
    
    public override void Execute(MainViewModel executor)
    {
        var workspace = executor.Workspace;
        var workspaceControls = workspace.WEControls;
        var lssRemoteService = workspaceControls.FindControl(typeof(RemoteDevice)) as RemoteDevice;
        lssRemoteService.IsEnabled = _isEnabled;
        lssRemoteService.DeviceName = _deviceName;
    }
    #endregion
}
