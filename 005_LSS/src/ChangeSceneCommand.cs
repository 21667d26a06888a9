/*
 * Undoable edit that swaps the contents of the scene at one address between a before and an after
 * snapshot. The constructor clones both scenes, so later changes to the caller's objects do not
 * alter what gets written back. Execute copies the new snapshot into the workspace scene found by
 * address, and InvExecute copies the old one. Each then refreshes the scene, redraws the open
 * window and resyncs the preview time from the player. ExecuteCore changes no scene data; it only
 * points the views at the address and refreshes them.
 */
global using ChangeSceneAction = ChangeSceneCommand;
public sealed class ChangeSceneCommand : CommandBase2
{
    #region Constants and fields

    private Scene previousScene;
    private Scene newScene;
    private bool flag;
    private SceneKey sceneAddress = new SceneKey();

    #endregion

    #region Constructors

    public ChangeSceneCommand()
    {
    }

    public ChangeSceneCommand(SceneKey sceneAddress, Scene previousScene, Scene newScene, bool flag, string description)
    {
        this.sceneAddress = sceneAddress;
        // A null scene argument throws a NullReferenceException here, before any field but
        // sceneAddress is set.
        this.newScene = newScene.Clone();
        this.previousScene = previousScene.Clone();
        this.flag = flag;
        description5 = description;
    }

    #endregion

    #region Public Properties

    public override string TypeName => "ChangeScene";

    public override ActionKind ActionType => ActionKind.Edit;

    #endregion

    #region Public Methods

    public override string GenerateDescription(MainViewModel model)
    {
        return "Change " + newScene.Name;
    }

    public override void Clear()
    {
        newScene = null;
        previousScene = null;
        flag = false;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();
        // The cast throws an InvalidCastException when other is a different command type. Both
        // scenes are cloned again, so the copy holds its own snapshots rather than the source's
        // objects.
        var source = (ChangeSceneCommand)other;
        newScene = source.newScene.Clone();
        previousScene = source.previousScene.Clone();
        flag = source.flag;
        sceneAddress = source.sceneAddress;
    }

    public override CommandBase2 Clone()
    {
        var copy = new ChangeSceneCommand();
        copy.Copy(this);
        return copy;
    }

    public Scene GetPreviousScene()
    {
        return previousScene;
    }

    public Scene GetNewScene()
    {
        return newScene;
    }

    public override void Execute(MainViewModel model)
    {
        var scene = model.Workspace.GetScene(sceneAddress);
        // CopyFrom writes into the scene object already held by the workspace rather than
        // replacing that entry.
        scene.CopyFrom(newScene);
        scene.Refresh();

        model.MainOpenedWindow?.Redraw();

        var mainView = model.NewMainWindow;
        // The new window's preview time is set from the rendering player's current time, so its
        // timeline follows playback after the change.
        if (mainView != null)
            mainView.MainWindowModel.PreviewTime = model.RenderingContext.GetPlayer().GetTime();
    }

    public override void InvExecute(MainViewModel model)
    {
        var scene = model.Workspace.GetScene(sceneAddress);
        // The same steps as Execute, but using the snapshot taken before the edit.
        scene.CopyFrom(previousScene);
        scene.Refresh();

        model.MainOpenedWindow?.Redraw();

        var mainView = model.NewMainWindow;
        if (mainView != null)
            mainView.MainWindowModel.PreviewTime = model.RenderingContext.GetPlayer().GetTime();
    }

    public override void ExecuteCore(MainViewModel model)
    {
        // The old window is updated before the new one. Each is skipped independently when it is
        // not open.
        if (model.MainOpenedWindow != null)
        {
            model.MainOpenedWindow.UpdateControls();
            model.MainOpenedWindow.OnScenePreview(sceneAddress);
        }

        var mainView = model.NewMainWindow;
        if (mainView != null)
        {
            mainView.OnScenePreview(sceneAddress);
            mainView.UpdateControls();
            mainView.RefreshAllDockWidgets();
            mainView.MainWindowModel.PreviewTime = model.RenderingContext.GetPlayer().GetTime();
        }
    }

    #endregion
}
