/// <summary>
/// Pairs a show index with a ShowSelection, starting at -1 and ShowSelection.Empty through the
/// constructors; default(ShowHandle) bypasses them and has index 0. Equality compares the index,
/// then timelineHandle, and ResetHandle restores -1 and clears the selection.
/// </summary>
public struct ShowHandle
{
    public int showIndex = -1;
    public ShowSelection timelineHandle = ShowSelection.Empty;

    public ShowHandle()
    {
    }

    public ShowHandle(ShowSelection timeline, int index)
    {
        timelineHandle = timeline;
        showIndex = index;
    }

    public static ShowHandle Empty = new ShowHandle();

    public void Release()
    {
        ResetHandle();
    }

    public void ResetHandle()
    {
        showIndex = -1;
        timelineHandle.Clear();
    }

    public static bool operator ==(ShowHandle left, ShowHandle right)
    {
        if (left.showIndex != right.showIndex)
            return false;

        return left.timelineHandle == right.timelineHandle;
    }

    public static bool operator !=(ShowHandle left, ShowHandle right)
    {
        return !(left == right);
    }
}
