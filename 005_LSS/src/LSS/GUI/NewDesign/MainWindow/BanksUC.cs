namespace LSS.GUI.NewDesign.MainWindow;

// The banks of the new design's main screen, a shell as its ShowsUC and PreviewUC are.
public class BanksUC
{
    /// <summary>
    /// Does nothing.
    /// </summary>
    public void BeginSyncBanks()
    {
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    public void EndSyncBanks()
    {
    }
}
