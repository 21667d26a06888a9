/*
 * Defines ItemRef, aliased as ElementKey project-wide. It points at an item by index, an optional
 * GridCell identity and an optional sub-index, with -1 and an empty cell meaning unset.
 */
global using ElementKey = ItemRef;
public struct ItemRef
{
    public int Index;
    public GridCell Identity;
    public int SubIndex;

    /// <summary>
    /// Runs for new ItemRef() and Empty(); default(ItemRef) skips it and leaves zeros and a default
    /// GridCell.
    /// </summary>
    public ItemRef()
    {
        Index = -1;
        Identity = GridCell.CreateEmpty();
        SubIndex = -1;
    }

    public ItemRef(int index, GridCell identity)
    {
        Index = -1;
        Identity = GridCell.CreateEmpty();
        SubIndex = -1;
        this.Index = index;
        this.Identity = identity;
    }

    public ItemRef(int index, int subIndex)
    {
        Index = -1;
        Identity = GridCell.CreateEmpty();
        SubIndex = -1;
        this.Index = index;
        this.SubIndex = subIndex;
    }

    public static ItemRef Empty()
    {
        return new ItemRef();
    }

    public void Reset()
    {
        Index = -1;
        Identity = GridCell.CreateEmpty();
        SubIndex = -1;
    }

    /// <summary>
    /// Equal only when all three parts match, with Identity compared by GridCell's == operator.
    /// </summary>
    public static bool operator ==(ItemRef first, ItemRef second)
    {
        bool a = first.Index == second.Index && first.Identity == second.Identity && first.SubIndex == second.SubIndex;
        return a;
    }

    public static bool operator !=(ItemRef first, ItemRef second)
    {
        bool a = !(first == second);
        return a;
    }
}
