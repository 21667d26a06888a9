/*
 * Implements an undoable command that selects a mapping by index. Execute applies the stored
 * index, and InvExecute applies the index captured by RememberOrigValue. Undo therefore only
 * restores the earlier selection if RememberOrigValue ran before Execute; otherwise it applies -1.
 * Both directions go through ApplySelection, which sets the context's selected mapping index and
 * refreshes whichever mapping UI is showing.
 */
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class SelectMappingAction : IEditCommand
{
    /// <summary>
    /// -1 means no mapping has been chosen; Clear resets both fields to it.
    /// </summary>
    private int mappingIndex = -1;
    private int originalMappingIndex = -1;

    public SelectMappingAction()
    {
    }

    public SelectMappingAction(int mappingIndex)
    {
        this.mappingIndex = mappingIndex;
    }

    public override string TypeName
    {
        get { return "SelectMapping"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    public override void Clear()
    {
        mappingIndex = -1;
        originalMappingIndex = -1;
    }

    public override void Copy(IEditCommand other)
    {
        Clear();
        // The cast assumes that other is a SelectMappingAction; any other command type throws
        // InvalidCastException.
        SelectMappingAction source = (SelectMappingAction)other;
        mappingIndex = source.mappingIndex;
        originalMappingIndex = source.originalMappingIndex;
    }

    public override IEditCommand Clone()
    {
        SelectMappingAction copy = new SelectMappingAction();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(ActionContext context)
    {
        ApplySelection(context, mappingIndex);
    }

    public override void InvExecute(ActionContext context)
    {
        ApplySelection(context, originalMappingIndex);
    }

    public override bool CompareProperty(IEditCommand other)
    {
        // Matches any other select-mapping command whatever index it holds, because only the type
        // names are compared.
        return other.TypeName == TypeName;
    }

    public override void RememberOrigValue(ActionContext context)
    {
        originalMappingIndex = context.SelMappingIndex;
    }

    /// <summary>
    /// When the new shell's active view is a MappingView, that view is refreshed. Otherwise the
    /// last opened window is cast to MappingWindow and its dock controls are updated.
    /// </summary>
    private static void ApplySelection(ActionContext context, int index)
    {
        ShellWindow shell = context.NewShellWindow;
        if (shell != null && shell.ActiveView is MappingView view)
        {
            context.SelMappingIndex = index;
            view.Refresh();
            return;
        }

        context.SelMappingIndex = index;
        MappingWindow window = (MappingWindow)context.LastOpenedWindow;
        window.MappingDockWindow.UC.UpdateControls();
    }
}
