/*
 * Records a scene selection as an undoable command. Execute selects the scene at PrevSceneIndex in
 * the current bank, and InvExecute reselects the scene at PrevSceneIndexReturn, which
 * RememberOrigValue captures from the live selection before the change. Both directions handle two
 * window kinds: the multi-scene view that exposes a Workspace, and the older multi-scene window
 * model. In both, an index that is negative or past the bank's scene count clears the selection
 * instead of failing. ExecuteCore then refreshes the main window's controls and preview time, and
 * the global alias lets the class also be referred to as SelectSceneCommand2.
 */
global using SelectSceneCommand2 = SelectSceneAction2;
using ReactiveUI;

#region GUI

#region Plugins

public sealed class SelectSceneAction2 : CommandBase2
{
    /// <summary>
    /// Target scene index within the selected bank; -1 means no scene, so executing clears the
    /// selection.
    /// </summary>
    private int PrevSceneIndex = -1;
    /// <summary>
    /// Index of the scene that was selected before execution, restored by InvExecute; -1 when
    /// nothing was selected.
    /// </summary>
    private int PrevSceneIndexReturn = -1;

    public SelectSceneAction2()
    {
        IncludeInStatistics = false;
    }

    public SelectSceneAction2(int sceneIndex)
    {
        IncludeInStatistics = false;

        // Writes the field directly, so no property-change notification is raised during
        // construction.
        PrevSceneIndex = sceneIndex;
    }

    public override string TypeName => "SelectMultisceneScene";

    public override string DisplayName => "Select scene";

    public override ActionKind ActionType => ActionKind.Select;

    public int SceneIndex
    {
        get => PrevSceneIndex;
        set
        {
            // Returning on an equal value avoids raising change notifications for both properties
            // when nothing changed.
            if (PrevSceneIndex == value)
                return;

            PrevSceneIndex = value;
            this.RaisePropertyChanged(nameof(SceneIndex));
            // SceneIndexReadonly is derived from the same field, so it has to be re-announced as
            // well.
            this.RaisePropertyChanged(nameof(SceneIndexReadonly));
        }
    }

    /// <summary>
    /// One-based form for display: index 2 shows as 3, and the unselected value -1 shows as 0.
    /// </summary>
    public int SceneIndexReadonly => PrevSceneIndex + 1;

    public override void Clear()
    {
        base.Clear();

        this.PrevSceneIndex = -1;
        this.PrevSceneIndexReturn = -1;
    }

    /// <summary>
    /// Obj must be a SelectSceneAction2; for any other type the cast yields null and the
    /// dereference below throws.
    /// </summary>
    public override void Copy(CommandBase2 Obj)
    {
        base.Copy(Obj);

        var loObj = Obj as SelectSceneAction2;

        this.PrevSceneIndex = loObj!.PrevSceneIndex;
        this.PrevSceneIndexReturn = loObj.PrevSceneIndexReturn;
    }

    public override CommandBase2 Clone()
    {
        var Res = new SelectSceneAction2();

        Res.Copy(this);

        return Res;
    }

    public override string GenerateDescription(MainViewModel MasterController)
    {
        if (PrevSceneIndex == -1)
            return "Unselect scene";

        var CurrentBank = MasterController.SelectedBank;
        var Index = PrevSceneIndex;

        // An index past the bank's scene count is described the same way as -1, matching Execute,
        // which clears the selection in both cases.
        if (Index < 0 || CurrentBank.Scenes.Count <= Index)
            return "Unselect scene";

        return CurrentBank.Scenes[Index].Name;
    }

    public override void Execute(MainViewModel loMasterController)
    {
        if (loMasterController.LastOpenedShellView is LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView loMultiSceneViewNew)
        {
            var lsWindowModel = loMultiSceneViewNew.Workspace;
            if (lsWindowModel == null)
                return;

            var laBanks = lsWindowModel.Banks;

            Scene? toScene = null;

            // A negative target or an out-of-range bank index leaves toScene null, so the
            // assignment below deselects.
            if (0 <= PrevSceneIndex)
            {
                if (lsWindowModel.SelectedBankIndex >= 0 &&
                    lsWindowModel.SelectedBankIndex < laBanks.Count)
                {
                    var bank = laBanks[lsWindowModel.SelectedBankIndex];
                    // Example: with 3 scenes, index 2 selects the last scene, while index 3 leaves
                    // toScene null and the selection empty.
                    if (PrevSceneIndex < bank.Scenes.Count)
                        toScene = bank.Scenes[PrevSceneIndex];
                }
            }

            lsWindowModel.SelectedScene = toScene;
        }
        else
        {
            // For the older window, the last opened window is cast to MultiSceneWindow and its
            // model's SelectedBank is used directly, without a bank index check.
            var multiWindow = loMasterController.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
            var lsWindowModel = multiWindow!.MultiSceneWindowModel;

            var bank = lsWindowModel.SelectedBank;
            Scene? toScene = null;

            var laScenes = bank.Scenes;
            if (0 <= PrevSceneIndex && PrevSceneIndex < laScenes.Count)
                toScene = laScenes[PrevSceneIndex];

            lsWindowModel.SelectedScene = toScene;
        }
    }

    public override void InvExecute(MainViewModel loMasterController)
    {
        if (loMasterController.LastOpenedShellView is LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView loMultiSceneViewNew)
        {
            var lsWindowModel = loMultiSceneViewNew.Workspace;
            if (lsWindowModel == null)
                return;

            var laBanks = lsWindowModel.Banks;

            Scene? toScene = null;

            // Mirrors Execute but uses the remembered index, so undo restores the earlier
            // selection or clears it when none was recorded.
            if (0 <= PrevSceneIndexReturn)
            {
                if (lsWindowModel.SelectedBankIndex >= 0 &&
                    lsWindowModel.SelectedBankIndex < laBanks.Count)
                {
                    var bank = laBanks[lsWindowModel.SelectedBankIndex];
                    if (PrevSceneIndexReturn < bank.Scenes.Count)
                        toScene = bank.Scenes[PrevSceneIndexReturn];
                }
            }

            lsWindowModel.SelectedScene = toScene;
        }
        else
        {
            var multiWindow = loMasterController.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
            var lsWindowModel = multiWindow!.MultiSceneWindowModel;

            var bank = lsWindowModel.SelectedBank;
            Scene? toScene = null;

            var laScenes = bank.Scenes;
            if (0 <= PrevSceneIndexReturn && PrevSceneIndexReturn < laScenes.Count)
                toScene = laScenes[PrevSceneIndexReturn];

            lsWindowModel.SelectedScene = toScene;
        }
    }

    public override void ExecuteCore(MainViewModel loMasterController)
    {
        // After either direction runs, refresh the main window's controls and set the new main
        // window's preview time from the rendering context.
        if (loMasterController.MainOpenedWindow != null)
            loMasterController.MainOpenedWindow.UpdateControls();

        var newMainWindow = loMasterController.NewMainWindow;
        if (newMainWindow != null)
            newMainWindow.MainWindowModel.PreviewTime = loMasterController.RenderingContext.guv().mwh();
    }

    public override void RememberOrigValue(MainViewModel MasterController)
    {
        if (MasterController.LastOpenedShellView is LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView loMultiSceneViewNew)
        {
            var lsWindowModel = loMultiSceneViewNew.Workspace;
            if (lsWindowModel == null)
                return;

            var laBanks = lsWindowModel.Banks;

            // Reset first so that no selection, or an out-of-range bank index, leaves -1 and undo
            // deselects.
            PrevSceneIndexReturn = -1;

            if (lsWindowModel.SelectedScene != null &&
                lsWindowModel.SelectedBankIndex >= 0 &&
                lsWindowModel.SelectedBankIndex < laBanks.Count)
            {
                var bank = laBanks[lsWindowModel.SelectedBankIndex];
                PrevSceneIndexReturn = bank.IndexOfScene(lsWindowModel.SelectedScene);
            }
        }
        else
        {
            var multiWindow = MasterController.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
            var lsWindowModel = multiWindow!.MultiSceneWindowModel;

            var bank = lsWindowModel.SelectedBank;

            PrevSceneIndexReturn = lsWindowModel.SelectedScene != null ? bank.IndexOfScene(lsWindowModel.SelectedScene) : -1;
        }
    }

    public override bool CopyOrigValue(CommandBase2 actionNode)
    {
        // Only nodes with the same TypeName qualify; the cast below relies on this check.
        if (!CompareProperty(actionNode))
            return false;

        var atSelScene = (SelectSceneAction2)actionNode;

        // Only the undo index is taken, so this command keeps its own target while inheriting the
        // other node's original selection.
        this.PrevSceneIndexReturn = atSelScene.PrevSceneIndexReturn;

        return true;
    }

    public override bool CompareProperty(CommandBase2 actionNode)
    {
        return actionNode.TypeName == TypeName;
    }
}

#endregion

#endregion
