/*
 * Defines two undoable commands built on CommandBase2. NoOpAction is a control action whose
 * Execute and InvExecute do nothing. MoveSelectionGroup moves one selection group to a new
 * position in WESelectionGroups.Groups, and InvExecute puts it back in its first place.
 */
using LSS.Data;

public sealed class NoOpAction : CommandBase2
{
    public override string TypeName => "Nope";

    public override ActionKind ActionType => ActionKind.Control;

    public override void Execute(MainViewModel viewModel)
    {
    }

    public override void InvExecute(MainViewModel viewModel)
    {
    }
}

public sealed class MoveSelectionGroup : CommandBase2
{
    /// <summary>
    /// index is where the group is taken from. prevIndex is the target position, given in the
    /// numbering from before the removal. Both start at -1 until set by the constructor or by Copy.
    /// </summary>
    private int prevIndex = -1;
    private int index = -1;

    public MoveSelectionGroup()
    {
    }

    public MoveSelectionGroup(int index, int prevIndex)
    {
        this.index = index;
        this.prevIndex = prevIndex;
    }

    public override string TypeName => "MoveSelectionGroup";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel viewModel)
    {
        // Reads the group at index. Before Execute runs, that is the group about to be moved.
        HotkeyStrip g = viewModel.WESelectionGroups.Groups[index];

        return $"Move {g.Name}";
    }

    public override void Clear()
    {
        prevIndex = -1;
        index = -1;
    }

    public override void Copy(CommandBase2 c)
    {
        Clear();
        MoveSelectionGroup cdm = (MoveSelectionGroup)c;
        this.prevIndex = cdm.prevIndex;
        this.index = cdm.index;
    }

    public override CommandBase2 Clone()
    {
        MoveSelectionGroup mc = new MoveSelectionGroup();
        mc.Copy(this);
        return mc;
    }

    public override void Execute(MainViewModel viewModel)
    {
        WESelectionGroups wesg = viewModel.WESelectionGroups;
        HotkeyStrip gr = wesg.Groups[index];

        wesg.Groups.RemoveAt(index);
        // Removing the group shifts every later item down by one, so a target after the source is
        // reduced by one. Example: with A,B,C,D, index 0 and prevIndex 3, removing A leaves B,C,D,
        // and inserting at 2 gives B,C,A,D. A ends up just before D, the item that was at
        // prevIndex.
        wesg.Groups.Insert(index < prevIndex ? prevIndex - 1 : prevIndex, gr);
    }

    public override void InvExecute(MainViewModel viewModel)
    {
        WESelectionGroups wesg = viewModel.WESelectionGroups;

        // Works out where Execute left the group, using the same adjustment. Continuing the
        // example, correctIndex is 2: removing A gives B,C,D, and inserting at index 0 restores
        // A,B,C,D.
        int correctIndex = this.index < this.prevIndex ? this.prevIndex - 1 : this.prevIndex;

        HotkeyStrip gr = wesg.Groups[correctIndex];

        wesg.Groups.RemoveAt(correctIndex);
        wesg.Groups.Insert(this.index, gr);
    }
}
