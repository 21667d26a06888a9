/*
 * Sets the DeviceIndex of the workspace's ReactivoDevice control to a camera index captured at
 * construction. It then refreshes the open controls window and, when one is present, the dock
 * widgets of the new main window's shell.
 */
using Avalonia.Threading;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;

namespace LSS.Commands.Controls.Reactivos;

[ByteMarker(1)]
public sealed class ChangeReactivoDevice : CommandBase2
{
    #region Privates

    /// <summary>
    /// Camera index to apply; -1 is the value after the parameterless constructor or Clear, and it
    /// is written to DeviceIndex as is.
    /// </summary>
    private int camIndex = -1;

    #endregion

    #region Constructor
    public ChangeReactivoDevice()
    {
    }

    public ChangeReactivoDevice(int camI)
    {
        camIndex = camI;
    }
    #endregion

    #region CommandBase2 override

    public override string TypeName => "ChangeReactivoDevice";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        camIndex = -1;
    }

    public override void Copy(CommandBase2 rhs)
    {
        Clear();
        var source = (ChangeReactivoDevice)rhs;
        // The cast is direct: Copy expects a ChangeReactivoDevice source and carries over only the
        // index.
        camIndex = source.camIndex;
    }
    public override CommandBase2 Clone()
    {
        var result = new ChangeReactivoDevice();
        result.Copy(this);
        return result;
    }

    public override void Execute(MainViewModel stage)
    {
        var detection = stage.Workspace.WEControls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
        detection.DeviceIndex = camIndex;
        var controlsWindow = stage.FindOpenedWindowOfType(typeof(ControlsWindow));
        controlsWindow?.UpdateControls();
        MainView newMainWindow = stage.NewMainWindow;
        if (newMainWindow == null)
            return;
        ((newMainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
    }
    #endregion
}
