/*
 * Describes an undoable insertion of a color balance preset into a color balance list at a fixed
 * index. Execute inserts a fresh clone of the stored preset, and InvExecute removes whatever is at
 * that same index. Undo is therefore correct only when the list has not changed between the two
 * calls. After either step, the mapping view is refreshed if it is the active view of the new
 * shell window.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.NewDesign.Mapping;

public sealed class InsertColorBalanceAction : IEditCommand {
    private ColorBalanceSet? m_targetList;
    private ColorBalancePreset? m_newItem;
    private int m_insertIndex = -1;

    public InsertColorBalanceAction() {
    }

    public InsertColorBalanceAction(
        ColorBalanceSet? targetList,
        int insertIndex,
        ColorBalancePreset? newItem) {
        m_targetList = targetList;
        m_insertIndex = insertIndex;
        m_newItem = newItem;
    }

    public override string TypeName => "InsertColorBalances";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext context) {
        return "Insert color balance";
    }

    public override void Clear() {
        m_targetList = null;
        m_insertIndex = -1;
        m_newItem = null;
    }

    public override void Copy(IEditCommand origin) {
        Clear();

        var src = (InsertColorBalanceAction)origin;

        // The target list is shared by reference, because the copy has to act on the same list,
        // while the preset is cloned.
        m_targetList    = src.m_targetList;
        m_insertIndex   = src.m_insertIndex;
        m_newItem       = src.m_newItem?.Clone2();
    }

    public override IEditCommand Clone() {
        var retval = new InsertColorBalanceAction();
        retval.Copy(this);
        return retval;
    }

    public override void Execute(ActionContext context) {
        // A clone is inserted so the stored preset stays separate from the one in the list and a
        // later redo inserts an unchanged item.
        m_targetList.Insert(m_insertIndex, m_newItem.Clone2());

        var shellWindow = context.NewShellWindow;

        if (shellWindow is not null) {
            var mappingView = shellWindow.ActiveView as MappingView;
            mappingView?.Refresh();
        }
    }

    public override void InvExecute(ActionContext context) {
        // Removes by position and not by item, relying on the index still holding the inserted
        // preset.
        m_targetList.RemoveAt(m_insertIndex);

        var shellWindow = context.NewShellWindow;

        if (shellWindow is not null) {
            var mappingView = shellWindow.ActiveView as MappingView;
            mappingView?.Refresh();
        }
    }
}
