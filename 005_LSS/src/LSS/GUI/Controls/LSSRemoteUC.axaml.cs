/*
 * Avalonia user control that exposes the remote-control model from the application context and has
 * nothing to refresh.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace LSS.GUI.Controls;

public partial class LSSRemoteUC : ChildWidget
{
    public LSSRemoteUC()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Looked up on every read; the as cast gives null if the stored entry is not a
    /// RemoteControlModel.
    /// </summary>
    public RemoteControlModel LSSRemote =>
        ApplicationController.GetInstance().Context.WEControls.Get(typeof(RemoteControlModel)) as RemoteControlModel;

    public override void UpdateControls()
    {
        // No dynamic controls to update
    }
}
