/*
 * Undoable edit command that flips the InvertY flag of one element, chosen by index, in the video
 * scene being edited. Execute and InvExecute do the same toggle, so undoing just flips the flag
 * back. Both then call ForceConfigurationRebuild on the scene and refresh whichever window is
 * showing it.
 */
using FenbeRa.Xml;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI;
using LSS.Data;
using LSS.GUI.Utils;
using LSS.Localization;
using LSS.Actual;

public sealed class InvertYElementAction : IEditCommand {
    /// <summary>
    /// Index into the edited scene's Elements; -1 means no element has been set, as after Clear.
    /// </summary>
    private int fIndex = -1;
    public InvertYElementAction() { }
    public InvertYElementAction(int index) => fIndex = index;

    public override string TypeName { get { return "InvertYForVideoElement"; } }

    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    public override string GenerateDescription(ActionContext context) {
        return "Invert Y";
    }

    public override void Clear() {
        fIndex = -1;
    }

    public override void Copy(IEditCommand src) {
        Clear();

        // The cast throws InvalidCastException if src is not an InvertYElementAction.
        var typedSrc = (InvertYElementAction)src;
        fIndex = typedSrc.fIndex;
    }

    public override IEditCommand Clone() {
        var toReturn = new InvertYElementAction();
        toReturn.Copy(this);
        return toReturn;
    }

    public override void Execute(ActionContext context) {
        VideoScene vs = context.VideoSceneForEdit;
        var element = vs.Elements[fIndex];
        element.InvertY = !element.InvertY;
        vs.ForceConfigurationRebuild();
        // When the newer shell window exists, only a VideoSceneView that is its active view is
        // refreshed; otherwise the last opened window updates its controls.
        var win = context.NewShellWindow;
        if (win != null) {
            if (win.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView videoSceneView) {
                videoSceneView.Refresh();
            }
        }
        else {
            var win1 = context.LastOpenedWindow;
            if (win1 != null)
                win1.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext context) {
        VideoScene vs = context.VideoSceneForEdit;
        var element = vs.Elements[fIndex];
        element.InvertY = !element.InvertY;
        vs.ForceConfigurationRebuild();
        var win = context.NewShellWindow;

        if (win != null) {
            if (win.ActiveView is LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView videoSceneView) {
                videoSceneView.Refresh();
            }
        }
        else {
            var win1 = context.LastOpenedWindow;
            if (win1 != null)
                win1.UpdateControls();
        }
    }

    /// <summary>
    /// Matches any other InvertYElementAction by type name alone, whatever element index either one
    /// holds.
    /// </summary>
    public override bool CompareProperty(IEditCommand action) {
        return action.TypeName == this.TypeName;
    }
}
