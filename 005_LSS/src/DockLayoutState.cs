/// <summary>
/// Holds a saved dock layout: pane and group layout arrays, a title, a left/top position and a
/// state byte whose low three bits are read as flags. The arrays are stored and handed back by
/// reference, so callers share them.
/// </summary>
internal sealed class DockLayoutState
{
    private PaneLayout[] _panes;
    private byte _state;
    private int _left;
    private int _top;
    private string _title;
    private GroupLayout[] _groups;

    public PaneLayout[] GetPanes()
    {
        return _panes;
    }

    public void SetPanes(PaneLayout[] panes)
    {
        _panes = panes;
    }

    public GroupLayout[] GetGroups()
    {
        return _groups;
    }

    public void SetGroups(GroupLayout[] groups)
    {
        _groups = groups;
    }

    public string GetTitle()
    {
        return _title;
    }

    public void SetTitle(string title)
    {
        _title = title;
    }

    public int GetTop()
    {
        return _top;
    }

    public void SetTop(int top)
    {
        _top = top;
    }

    public int GetLeft()
    {
        return _left;
    }

    public void SetLeft(int left)
    {
        _left = left;
    }

    public byte GetState()
    {
        return _state;
    }

    public void SetState(byte state)
    {
        _state = state;
    }

    /// <summary>
    /// Each flag test masks one bit of the state byte. For example, state 6 (binary 110) reads as
    /// pinned and auto-hide but not docked, and state 0 clears all three.
    /// </summary>
    public bool IsPinned()
    {
        return (GetState() & 2) != 0;
    }

    public bool IsDocked()
    {
        return (GetState() & 1) != 0;
    }

    public bool IsAutoHide()
    {
        return (GetState() & 4) != 0;
    }
}
