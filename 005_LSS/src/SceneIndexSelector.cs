/*
 * Toggles one scene of the selected SD card bank off: Execute unselects the scene at the stored
 * index, and InvExecute selects it again. Each direction first tries the new shell window's active
 * SD card view and otherwise falls back to the last opened SD card window of the old design.
 * ExecuteCore then refreshes the old controls or pushes the current rendering time into the new
 * main window model. The command is kept out of statistics and treats any other command with the
 * same type name as equal.
 */
using LSS;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// UnselectSDCard -scene toggling action
/// </summary>
public sealed class SceneIndexSelector : IEditCommand {
    /// <summary>
    /// Defaults to -1 until a scene index is given, which is not a valid scene position.
    /// </summary>
    private int sceneIndex = -1;

    public SceneIndexSelector() {
        // Do not include in statistics
        IncludeInStatistics = false;
    }

    public SceneIndexSelector(int numOfLittleScene) {
        // Do not include in statistics
        IncludeInStatistics = false;
        sceneIndex = numOfLittleScene;
    }

    public override string TypeName {
        get { return "UnselectSDCardScene"; }
    }

    public override string DisplayName {
        get { return "Unselect scene"; }
    }

    public override ActionKind ActionType {
        get {
            return ActionKind.Select;
        }
    }

    public int SceneIndex {
        get { return sceneIndex; }
        // Both notifications are raised because SceneIndexReadonly is computed from this field and
        // has no setter of its own.
        set {
            if (sceneIndex == value)
                return;

            sceneIndex = value;
            this.RaisePropertyChanged("SceneIndex");
            this.RaisePropertyChanged("SceneIndexReadonly");
        }
    }

    /// <summary>
    /// One-based form of the index for display: index 2 shows as 3, and the default -1 shows as 0.
    /// </summary>
    public int SceneIndexReadonly {
        get {
            return SceneIndex + 1;
        }
    }

    public override void Clear() {
        base.Clear();

        sceneIndex = -1;
    }

    public override void Copy(IEditCommand source) {
        base.Copy(source);

        // The null-forgiving cast means a source of another type gives null and the next line
        // throws.
        SceneIndexSelector mySource = (source as SceneIndexSelector)!;

        // Copying properties
        sceneIndex = mySource.sceneIndex;
    }

    public override IEditCommand Clone() {
        SceneIndexSelector clone = new SceneIndexSelector();
        clone.Copy(this);
        return clone;
    }

    /// <summary>
    /// Needs a selected bank and an index inside its scene list, or the lookup throws.
    /// </summary>
    public override string GenerateDescription(ActionContext state) {
        SceneBank bank = state.SelectedBank;
        return bank.Scenes[sceneIndex].Name;
    }

    public override void Execute(ActionContext state) {
        // For new design
        ShellWindow? shellWindow = state.NewShellWindow;

        // When a shell window exists, the method returns here even if its active view is not an
        // SDCardView, so the old design branch runs only without a shell window.
        if (shellWindow is not null) {
            SDCardView? sdCardView = (shellWindow.ActiveView as SDCardView);
            SceneBank? actualBank = sdCardView?.ViewModel?.SelectedBank;
            if (actualBank is not null) {
                // Uses the bank read from the view model again rather than actualBank; both come
                // from the same SelectedBank property.
                sdCardView!.ViewModel!.UnselectScene(sdCardView.ViewModel.SelectedBank!.Scenes[sceneIndex]);
            }
            return;
        }

        #region old design

        SDCardWindow? sdCardWindow = (state.LastOpenedWindow as SDCardWindow);
        if (sdCardWindow is not null) {
            // The window model and its selected bank are assumed to be present once an
            // SDCardWindow is found.
            SDCardWindowModel windowModel = sdCardWindow.SDCardWindowModel!;
            SceneBank actualBank = windowModel.SelectedBank!;
            windowModel.UnselectScene(actualBank.Scenes[sceneIndex]);
        }

        #endregion

    }

    /// <summary>
    /// Mirrors Execute step for step, calling SelectScene in place of UnselectScene so the two undo
    /// each other.
    /// </summary>
    public override void InvExecute(ActionContext state) {
        // For new design
        ShellWindow? shellWindow = state.NewShellWindow;

        if (shellWindow is not null) {
            SDCardView? sdCardView = (shellWindow.ActiveView as SDCardView);
            SceneBank? actualBank = sdCardView?.ViewModel?.SelectedBank;
            if (actualBank is not null) {
                sdCardView!.ViewModel!.SelectScene(sdCardView.ViewModel.SelectedBank!.Scenes[sceneIndex]);
            }
            return;
        }

        #region old design

        SDCardWindow? sdCardWindow = (state.LastOpenedWindow as SDCardWindow);
        if (sdCardWindow is not null) {
            SDCardWindowModel windowModel = sdCardWindow.SDCardWindowModel!;
            SceneBank actualBank = windowModel.SelectedBank!;
            windowModel.SelectScene(actualBank.Scenes[sceneIndex]);
        }

        #endregion

    }

    public override void ExecuteCore(ActionContext state) {
        // Old design
        #region old design
        if (state.MainOpenedWindow != null)
            state.MainOpenedWindow.UpdateControls();
        #endregion


        // New design
        MainView? mainView = state.NewMainWindow;
        // Reads the time from the rendering logic of the context, so a rendering context must be
        // present whenever a new main window exists.
        if (mainView != null) {
            // This updates CurrentPreviewTime and PreviewTimeStr 
            mainView.MainWindowModel.PreviewTime = state.RenderingContext.GetLogic().GetCurrentTime();
        }
    }

    /// <summary>
    /// Ignores the scene index, so two selectors for different scenes compare as equal.
    /// </summary>
    public override bool CompareProperty(IEditCommand a) {
        return a.TypeName == TypeName;
    }
}
