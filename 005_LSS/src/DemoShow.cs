using ReactiveUI;

/// <summary>
/// One show of a demo's show selection, as the demo show list displays it: its index among the
/// workspace's shows and whether the selection holds it.
/// </summary>
public sealed class DemoShow : ReactiveObject
{
    private ShowSelectionViewModel shows;
    private int showIndex = -1;
    private bool isSelected;

    public DemoShow(ShowSelectionViewModel shows, int showIndex, bool isSelected)
    {
        this.shows = shows;
        this.showIndex = showIndex;
        this.isSelected = isSelected;
    }

    public ShowSelectionViewModel Shows => shows;

    public int ShowIndex => showIndex;

    // Read live from the workspace's show list, as DemoBankItem reads its bank's name.
    public string Name => ApplicationHost.GetInstance().Context.WEShows.Shows[showIndex].Name;

    public bool IsSelectedReadonly => isSelected;
}
