/*
 * Sets the hotkey of one selection group by index, as an undoable edit. RememberOrigValue has to
 * run before Execute so that InvExecute has the previous hotkey to restore; Copy carries only the
 * index and the new value, and CopyOrigValue carries the remembered one. Each time a hotkey is
 * stored or assigned it goes through Clone, including null, which stays null.
 */
using LSS.GUI;
using FenbeRa.SystemUtils.KeyboardUtils;

public sealed class SetHotkeyCommand : IEditCommand
{
    private int index = -1;
    private Hotkey origValue;
    private Hotkey newValue;

    public SetHotkeyCommand()
    {
    }

    public SetHotkeyCommand(int index, Hotkey newValue)
    {
        this.index = index;
        this.newValue = newValue?.Clone();
    }

    public override string TypeName
    {
        get { return "SetHotkeyForSelectionGroup"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override void Clear()
    {
        // Only the index is reset; both hotkey values keep what they held.
        index = -1;
    }

    public override void Copy(IEditCommand from)
    {
        Clear();

        SetHotkeyCommand fromAction = (SetHotkeyCommand) from;

        index = fromAction.index;
        newValue = fromAction.newValue?.Clone();
    }

    public override IEditCommand Clone()
    {
        SetHotkeyCommand newItem = new SetHotkeyCommand();

        newItem.Copy(this);
        return newItem;
    }

    public override void Execute(ActionContext appData)
    {
        // The index is not checked, so an index out of the group list's range, including the
        // initial -1, throws.
        SelectionGroup item = appData.WESelectionGroups.Groups[index];

        item.Hotkey = newValue?.Clone();

        LSSWindow lastWnd = appData.LastOpenedWindow;

        // Redraws the last opened window so the new hotkey is shown.
        lastWnd.Redraw ();
    }

    public override void InvExecute(ActionContext appData)
    {
        SelectionGroup item = appData.WESelectionGroups.Groups[index];

        // If no original was remembered, undo sets the group's hotkey to null.
        item.Hotkey = origValue?.Clone();

        LSSWindow lastWnd = appData.LastOpenedWindow;
        lastWnd.Redraw ();
    }

    public override bool CompareProperty(IEditCommand otherAction)
    {
        // Any other command with the same type name matches, whatever its group index or hotkey.
        return otherAction.TypeName == TypeName;
    }

    public override void RememberOrigValue(ActionContext appData)
    {
        SelectionGroup item = appData.WESelectionGroups.Groups[index];

        origValue = item.Hotkey?.Clone();
    }

    public override bool CopyOrigValue(IEditCommand from)
    {
        SetHotkeyCommand fromAction = (SetHotkeyCommand) from;
        origValue = fromAction.origValue?.Clone();
        return true;
    }
}
