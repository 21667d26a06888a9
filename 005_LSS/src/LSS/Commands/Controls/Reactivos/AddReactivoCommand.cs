/*
 * Adds a reactivo trigger to the workspace's ReactivoDevice control, then refreshes the open
 * controls window and the shell's dock widgets so they show the new entry. The command keeps its
 * own trigger: Copy duplicates it, and Execute inserts a further duplicate. The stored instance is
 * therefore never the one placed in the device, and the command can run again.
 */
using Avalonia.Threading;
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using FenbeRa;
using FenbeRa.Xml;

namespace LSS.Commands.Controls.Reactivos;

[ByteMarker(1)]
public sealed partial class AddReactivoCommand : CommandBase2
{
    #region Privates

    private ReactivoTrigger reactivo;

    #endregion

    public AddReactivoCommand() { }

    public AddReactivoCommand(ReactivoTrigger p)
    {
        reactivo = p;
    }
    #region CommandBase2 override

    public override string TypeName => "AddReactivoCommand";
    
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        reactivo = null;
    }

    public override void Copy(CommandBase2 rhs)
    {
        Clear();
        var cmd = (AddReactivoCommand)rhs;
        reactivo = cmd.reactivo != null ? cmd.reactivo.Duplicate() : null;
    }

    public override CommandBase2 Clone()
    {
        var result = new AddReactivoCommand();
        result.Copy(this);
        return result;
    }

    public override void Execute(MainViewModel stage)
    {
        var detection = stage.Workspace.WEControls.FindControl(typeof(ReactivoDevice)) as ReactivoDevice;
        detection.AddCommand(reactivo.Duplicate());
        var controlsWindow = stage.FindOpenedWindowOfType(typeof(ControlsWindow));
        controlsWindow?.UpdateControls();
        MainView newMainWindow = stage.NewMainWindow;
        // Without a new main window only the dock-widget refresh is skipped; the controls window
        // has already been updated.
        if (newMainWindow == null)
            return;
        ((newMainWindow.OwnerWindow as ShellWindow)?.ActiveView)?.RefreshAllDockWidgets();
    }

    #endregion
}
