/// <summary>
/// Position of a command with selected and pending flags; the parameterless constructor gives a
/// pending cursor at index -1, the other a non-pending cursor at the given index.
/// </summary>
public struct CommandCursor {
    public int Index;
    public bool IsSelected;
    public bool IsPending;
    public CommandCursor()
    {
        Index = 0;
        IsSelected = false;
        IsPending = false;

        Index = -1;
        IsSelected = false;
        IsPending = true;
    }
    public CommandCursor(int aIndex, bool aIsSelected)
    {
        Index = 0;
        IsSelected = false;
        IsPending = false;

        Index = aIndex;
        IsSelected = aIsSelected;
        IsPending = false;
    }
}
