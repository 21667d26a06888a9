/*
 * Select action for scenes of an SD-card bank. It stores scene indexes; Execute looks them up in
 * the selected bank and selects those scenes, and InvExecute unselects the same scenes. Both go
 * through the SD card view of the new shell window when that window exists, and otherwise through
 * the last opened window's SD card model. The command is excluded from statistics.
 */
using Avalonia.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;

public sealed class SceneIndexList : IEditCommand
{
    /// <summary>
    /// Indexes into the selected bank's scene list. They are looked up again each time the command
    /// runs, so they must still be in range then.
    /// </summary>
    private System.Collections.Generic.List<int> fIndex;

    public SceneIndexList()
    {
        IncludeInStatistics = false;
        fIndex = new System.Collections.Generic.List<int>();
    }

    public SceneIndexList(int sceneIndex)
    {
        IncludeInStatistics = false;
        fIndex = new System.Collections.Generic.List<int>();
        fIndex.Add(sceneIndex);
    }

    /// <summary>
    /// The indexes are copied, so later changes to the caller's list do not reach the command.
    /// </summary>
    public SceneIndexList(System.Collections.Generic.List<int> sceneIndexes)
    {
        IncludeInStatistics = false;
        fIndex = new System.Collections.Generic.List<int>();
        foreach (var x in sceneIndexes) fIndex.Add(x);
    }

    public override string TypeName => "SelectSDCardScene";
    public override string DisplayName => "Select scene";
    public override ActionKind ActionType => ActionKind.Select;

    public override void Clear()
    {
        base.Clear();
        fIndex.Clear();
    }

    /// <summary>
    /// Indexes are copied only from another SceneIndexList; for any other type the list stays empty
    /// after base.Copy.
    /// </summary>
    public override void Copy(IEditCommand a)
    {
        base.Copy(a);
        fIndex.Clear();
        if (a is SceneIndexList source)
        {
            foreach (var x in source.fIndex) fIndex.Add(x);
        }
    }

    public override IEditCommand Clone()
    {
        var ls = new SceneIndexList();
        ls.Copy(this);
        return ls;
    }

    /// <summary>
    /// A single index gives "Select" followed by that scene's name; zero or several indexes give
    /// the generic text.
    /// </summary>
    public override string GenerateDescription(ActionContext ap)
    {
        var selbank = ap.SelectedBank;
        if (fIndex.Count == 1)
        {
            var sceneindex = fIndex[0];
            var scenename = ((System.Collections.Generic.IReadOnlyList<SceneItem>)selbank.Scenes)[sceneindex].Name;
            return "Select " + scenename;
        }

        return "Select scenes";
    }

    public override void Execute(ActionContext ap)
    {
        SDCardView SDCardView = null;
        var xShellWindow = ap.NewShellWindow;
        if (xShellWindow != null)
        {
            SDCardView = xShellWindow?.ActiveView as SDCardView;
            var selbank1 = SDCardView?.ViewModel?.SelectedBank;
            // If the active SD card view has no selected bank, nothing is selected.
            if (selbank1 != null)
            {
                var scenes = new System.Collections.Generic.List<SceneItem>();
                foreach (var index in fIndex) scenes.Add(((System.Collections.Generic.IReadOnlyList<SceneItem>)SDCardView.ViewModel.SelectedBank.Scenes)[index]);
                SDCardView.ViewModel.SelectScenes(scenes);
            }
        }
        else
        {
            // Outside the new shell, the last opened window must be an SDCardWindow, since its
            // model is used without a null check.
            var swin = ap.LastOpenedWindow as SDCardWindow;
            var model = swin.SDCardWindowModel;
            var selbank = model.SelectedBank;
            var scenes = new System.Collections.Generic.List<SceneItem>();
            foreach (var index in fIndex) scenes.Add(((System.Collections.Generic.IReadOnlyList<SceneItem>)selbank.Scenes)[index]);
            model.SelectScenes(scenes);
        }
    }

    public override void InvExecute(ActionContext ap)
    {
        SDCardView SDCardView = null;
        var xShellWindow = ap.NewShellWindow;
        if (xShellWindow != null)
        {
            SDCardView = xShellWindow?.ActiveView as SDCardView;
            var selbank1 = SDCardView?.ViewModel?.SelectedBank;
            if (selbank1 != null)
            {
                var scenes = new System.Collections.Generic.List<SceneItem>();
                foreach (var index in fIndex) scenes.Add(((System.Collections.Generic.IReadOnlyList<SceneItem>)SDCardView.ViewModel.SelectedBank.Scenes)[index]);
                // Undo removes these scenes from the selection rather than restoring the selection
                // that came before.
                SDCardView.ViewModel.UnselectScenes(scenes);
            }
        }
        else
        {
            var swin = ap.LastOpenedWindow as SDCardWindow;
            var model = swin.SDCardWindowModel;
            var selbank = model.SelectedBank;
            var scenes = new System.Collections.Generic.List<SceneItem>();
            foreach (var index in fIndex) scenes.Add(((System.Collections.Generic.IReadOnlyList<SceneItem>)selbank.Scenes)[index]);
            model.UnselectScenes(scenes);
        }
    }

    /// <summary>
    /// Any two scene selections match by type name alone.
    /// </summary>
    public override bool CompareProperty(IEditCommand act)
    {
        return act.TypeName == TypeName;
    }
}
