/*
 * Sets the IsActive flag of the workspace's ReactivoDevice control to a value fixed when the
 * command is built. It then refreshes the open controls window and, when a new main window exists,
 * the dock widgets of its shell's active view.
 */
using Avalonia.Threading;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;

namespace LSS.Commands.Controls.Reactivos;

[ByteMarker(1)]
public sealed partial class ChangeReactivoActive : CommandBase2
{
    #region Constructor
    public ChangeReactivoActive() { }

    public ChangeReactivoActive(bool newValue)
    {
        toActive = newValue;
    }
    #endregion
    #region Privates

    /// <summary>
    /// The parameterless constructor and Clear both leave this false, so a command built without an
    /// argument deactivates the device.
    /// </summary>
    private bool toActive = false;

    #endregion
    #region CommandBase2 override

    public override string TypeName => "ChangeReactivoActive";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        toActive = false;
    }

    public override void Copy(CommandBase2 rhs)
    {
        Clear();
        // The cast is direct, so Copy needs a ChangeReactivoActive source.
        var source = (ChangeReactivoActive)rhs;
        toActive = source.toActive;
    }
    public override CommandBase2 Clone()
    {
        var result = new ChangeReactivoActive();
        result.Copy(this);
        return result;
    }
    public override void Execute(MainViewModel stage)
    {
        var detection = stage.Workspace.WEControls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
        detection.IsActive = toActive;
        var controlsWindow = stage.FindOpenedWindowOfType(typeof(ControlsWindow));
        controlsWindow?.UpdateControls();
        MainView newMainWindow = stage.NewMainWindow;
        if (newMainWindow == null)
            return;
        ((newMainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
    }
    #endregion
}
