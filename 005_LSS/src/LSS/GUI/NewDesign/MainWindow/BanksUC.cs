namespace LSS.GUI.NewDesign.MainWindow;

/// <summary>
/// The banks view of the new design's main screen (MainView gives none yet): the workspace's sync
/// calls do nothing.
/// </summary>
public class BanksUC
{
    public void SyncBankContent()
    {
    }

    public void BeginSyncBanks()
    {
    }

    public void EndSyncBanks()
    {
    }
}
