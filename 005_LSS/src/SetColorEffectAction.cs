/*
 * Describes an undoable change of the 2D color effect on one image generator, found by its index
 * in the video scene being edited. RememberOrigValue must run before Execute so that InvExecute
 * has an effect to restore. Execute and InvExecute each set a fresh copy of the stored effect and
 * then refresh the video scene view, or the last opened window if there is no new shell window.
 * CompareProperty matches actions on the same generator index, and CopyOrigValue then takes over
 * another action's original effect.
 */
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetColorEffectAction : IEditCommand {
    private I2DEffect? m_newEffect = null;
    private I2DEffect? m_origEffect = null;

    private int m_indexOfIGInVideoScene = -1;       // Index of Image Generator in video scene

    public SetColorEffectAction() {
    }

    public SetColorEffectAction(int idx, I2DEffect newEffect) {
        m_indexOfIGInVideoScene = idx;
        m_newEffect = newEffect;
    }

    public override string TypeName => "SetIGCE2DEffect";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext context) {
        var scn = context.VideoSceneForEdit;

        // The element at the index is read and then thrown away; the description text itself uses
        // only the new effect.
        _ = scn.Elements[m_indexOfIGInVideoScene];

        return $"Set effect: {m_newEffect}";
    }

    public override void Clear() {
        m_indexOfIGInVideoScene = -1;
    }

    public override void Copy(IEditCommand origin) {
        Clear();

        var src = (SetColorEffectAction)origin;

        m_indexOfIGInVideoScene = src.m_indexOfIGInVideoScene;
        // Both effects are copied with CreateCopy, so the clone does not share effect objects with
        // the source.
        m_newEffect = src.m_newEffect?.CreateCopy();
        m_origEffect = src.m_origEffect?.CreateCopy();
    }
    public override IEditCommand Clone() {
        var retval = new SetColorEffectAction();
        retval.Copy(this);
        return retval;
    }

    public override void Execute(ActionContext context) {
        var curScneToEdit = context.VideoSceneForEdit;
        var ig2d = curScneToEdit.Elements[m_indexOfIGInVideoScene].IG as IGColorEffect2D;

        // The generator gets its own copy, so later changes to it do not affect the effect this
        // action keeps for redo.
        ig2d.CurrentEffect = m_newEffect.CreateCopy();

        var shellWindow = context.NewShellWindow;

        if (shellWindow is not null) {
            var videoSceneView = shellWindow.ActiveView as VideoSceneView;

            videoSceneView?.Refresh();
        }
        else {
            var mapEditScreen = context.LastOpenedWindow;
            mapEditScreen?.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext context) {
        var curScneToEdit = context.VideoSceneForEdit;
        var ig2d = curScneToEdit.Elements[m_indexOfIGInVideoScene].IG as IGColorEffect2D;

        ig2d.CurrentEffect = m_origEffect.CreateCopy();

        var shellWindow = context.NewShellWindow;

        if (shellWindow is not null) {
            var videoSceneView = shellWindow.ActiveView as VideoSceneView;

            videoSceneView?.Refresh();
        }
        else {
            var mapEditScreen = context.LastOpenedWindow;
            mapEditScreen?.UpdateControls();
        }
    }

    public override void RememberOrigValue(ActionContext context) {
        var curScneToEdit = context.VideoSceneForEdit;
        var ig2d = curScneToEdit.Elements[m_indexOfIGInVideoScene].IG as IGColorEffect2D;

        // The generator's current effect is copied before it is replaced, and this copy is what
        // InvExecute restores.
        m_origEffect = ig2d.CurrentEffect.CreateCopy();
    }

    public override bool CopyOrigValue(IEditCommand origin) {
        var osrc = origin as SetColorEffectAction;
        if (!CompareProperty(origin)) return false;

        // The original effect is taken as a reference and not copied. InvExecute copies it again
        // before use, so the generator never holds this object itself.
        m_origEffect = osrc.m_origEffect;

        return true;
    }

    public override bool CompareProperty(IEditCommand origin) {
        var osrc = origin as SetColorEffectAction;
        if (origin.TypeName != TypeName) return false;

        // Only the generator index is compared, so actions that set different effects on the same
        // generator still match.
        if (m_indexOfIGInVideoScene != osrc.m_indexOfIGInVideoScene) return false;

        return true;
    }
}
