/*
 * Replaces the reactivo trigger at a given index in the workspace's ReactivoDevice with a
 * duplicate of the stored trigger. It then refreshes the controls window and the active shell
 * view's dock widgets. The index and the trigger are set at construction, and Copy duplicates the
 * trigger so that clones never share one instance.
 */
using Avalonia.Threading;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.Xml;

namespace LSS.Commands.Controls.Reactivos;

[ByteMarker(1)]
public sealed class ChangeReactivoCommand : CommandBase2
{
    #region Privates

    private ReactivoTrigger reactivo;
    /// <summary>
    /// -1 is the value after the parameterless constructor or Clear; Execute passes it to
    /// AssignCommandAt unchanged.
    /// </summary>
    private int nReactivoIndex = -1;

    #endregion

    #region Constructor

    public ChangeReactivoCommand()
    {
    }

    public ChangeReactivoCommand(int nIndex, ReactivoTrigger newTarget)
    {
        nReactivoIndex = nIndex;
        reactivo = newTarget;
    }
    #endregion

    #region CommandBase2 override

    public override string TypeName => "ChangeReactivoCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        nReactivoIndex = -1;
        reactivo = null;
    }

    public override void Copy(CommandBase2 rhs)
    {
        Clear();
        var cmd = (ChangeReactivoCommand)rhs;
        nReactivoIndex = cmd.nReactivoIndex;
        reactivo = cmd.reactivo != null ? cmd.reactivo.Duplicate() : null;
    }

    public override CommandBase2 Clone()
    {
        var result = new ChangeReactivoCommand();
        result.Copy(this);
        return result;
    }

    public override void Execute(MainViewModel stage)
    {
        var detection = stage.Workspace.WEControls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
        // Each run assigns a fresh duplicate, so the device never holds the command's own trigger
        // instance.
        detection.AssignCommandAt(nReactivoIndex, reactivo.Duplicate());
        var controlsWindow = stage.FindOpenedWindowOfType(typeof(ControlsWindow));
        controlsWindow?.UpdateControls();
        MainView newMainWindow = stage.NewMainWindow;
        if (newMainWindow == null)
            return;
        ((newMainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
    }

    #endregion
}
