using FenbeRa.SystemUtils;
using FenbeRa.Xml;

/// <summary>
/// Undoable action that switches mapping grids on. Undo restores the value captured by
/// RememberOrigValue, not simply false.
/// </summary>
public sealed class TurnOnGridsAction : CommandBase2
{
    // Stored state
    private bool _originalGridsEnabled;

    // Constructor
    public TurnOnGridsAction() : base() { }

    // *************************************************
    // properties
    // *************************************************

    public override string TypeName => "TurnOnGrids";
    public override ActionKind ActionType => ActionKind.Edit;

    // *************************************************
    // methods
    // *************************************************

    public override string GenerateDescription( MainViewModel aData )
    {
        return "Turn On grids";
    }

    public override void Clear()
    {
        _originalGridsEnabled = false;
    }

    public override void Copy(CommandBase2 aSrc)
    {
        Clear();

        // A direct cast, so copying from any other action type throws InvalidCastException.
        var pSrc = (TurnOnGridsAction)aSrc;

        _originalGridsEnabled = pSrc._originalGridsEnabled;
    }

    public override CommandBase2 Clone()
    {
        var vRes = new TurnOnGridsAction();

        vRes.Copy(this);

        return vRes;
    }

    public override void Execute(MainViewModel aData)
    {
        // Check if we're in the new shell window mode
        var vNewShellWindow = aData.NewShellWindow;
        if (vNewShellWindow != null) {
            // Get the active view from shell window
            var vActiveView = vNewShellWindow.ActiveView;

            // Check if the active view is the new MappingView
            if (vActiveView is LSS.GUI.NewDesign.Mapping.MappingView) {
                var vNewMappingView = vActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
                if (vNewMappingView != null) {
                    // In shell mode with the new MappingView active, only that view is refreshed.
                    // The return below skips the old MappingWindow path entirely.
                    aData.WEGrids.GridsEnabled = true;
                    vNewMappingView.Refresh();
                }
                return;
            }
        }

        // Fall back to old window system if not in new shell window mode
        aData.WEGrids.GridsEnabled = true;

        // Find mapping window
        var vWin = aData.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        if (vWin != null) {
            var vUC = vWin.StripEditorDockWindow.UC;
            // Controls are updated before the strip editor is redrawn.
            vWin.UpdateControls();
            vUC.Redraw();
        }
    }

    public override void InvExecute(MainViewModel aData)
    {
        // Check if we're in the new shell window mode
        var vNewShellWindow = aData.NewShellWindow;
        if (vNewShellWindow != null) {
            // Get the active view from shell window
            var vActiveView = vNewShellWindow.ActiveView;

            // Check if the active view is the new MappingView
            if (vActiveView is LSS.GUI.NewDesign.Mapping.MappingView) {
                var vNewMappingView = vActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
                if (vNewMappingView != null) {
                    // This is false if RememberOrigValue was never called, because Clear and the
                    // field default both leave it false.
                    aData.WEGrids.GridsEnabled = _originalGridsEnabled;
                    vNewMappingView.Refresh();
                }
                return;
            }
        }

        // Fall back to old window system if not in new shell window mode
        aData.WEGrids.GridsEnabled = _originalGridsEnabled;

        // Find mapping window
        var vWin = aData.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) as LSS.GUI.Mapping.MappingWindow;
        if (vWin != null) {
            var vUC = vWin.StripEditorDockWindow.UC;
            vWin.UpdateControls();
            vUC.Redraw();
        }
    }

    // *************************************************
    // undo
    // *************************************************
    //
    public override void RememberOrigValue( MainViewModel aData )
    {
        // Must run before Execute, or undo restores the value that Execute set.
        _originalGridsEnabled = aData.WEGrids.GridsEnabled;
    }
}
