namespace LSS.GUI.NewDesign.MainWindow;

// The Main Screen of LSS where we select the show, manage the timeline and map the projectors.
public class MainView : ShellView
{
    /// <summary>
    /// All members return null, false or do nothing in this view.
    /// </summary>
    public MainWindowModel2? MainWindowModel => null;

    public ShowsUC? ShowsUC => null;
    public PreviewUC? PreviewUC => null;
    public BanksUC? BanksUC => null;

    /// <summary>
    /// Does nothing; callers get no redraw or update.
    /// </summary>
    public void UpdateControls()
    {
    }

    public void RedrawPreviews()
    {
    }

    public void OnScenePreview(SceneKey sceneAddress)
    {
    }

    public void SetPositionAndSizeFromSettings(ViewSettings weSettings)
    {
    }

    public bool IsRegularRedrawing => false;
}
