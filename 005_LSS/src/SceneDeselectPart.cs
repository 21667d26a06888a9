/*
 * Undoable edit command that clears the scene selection on an SD card screen. RememberOrigValue
 * snapshots the selected scenes into sceneList, Execute unselects all scenes, and InvExecute
 * reselects the snapshot, so the snapshot has to be taken before Execute for undo to restore
 * anything. Each step finds its target the same way: the active SDCardView of the shell window
 * when that window is present, otherwise the last opened window taken as an SDCardWindow.
 */
global using UnselectAllScenesAction = SceneDeselectPart;
using Avalonia.Collections;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.SDCards;
using FenbeRa.Xml;

public sealed class SceneDeselectPart : IEditCommand
{
    /// <summary>
    /// Snapshot owned by this command; RememberOrigValue clears it before refilling, so repeated
    /// calls do not accumulate scenes.
    /// </summary>
    AvaloniaList<SceneItem> sceneList = new AvaloniaList<SceneItem>();

    public SceneDeselectPart()
    {
        // This action might presumably execute too frequent
        IncludeInStatistics = false;
    }

    public override string TypeName => "UnselectSDCardAllScenes";

    public override string DisplayName => "Unselect scenes";

    public override ActionKind ActionType => ActionKind.Select;

    public override IEditCommand Clone()
    {
        var action = new SceneDeselectPart();

        action.Copy(this);

        return action;
    }

    public override string GenerateDescription(ActionContext parameters)
    {
        return $"Unselect all scenes";
    }

    public override void Execute(ActionContext parameters)
    {
        var mainWindow = parameters.NewShellWindow;

        SDCardView view;

        if (mainWindow != null)
        {
            // When the shell window's active view is not an SD card view, nothing is unselected.
            view = (mainWindow?.ActiveView as SDCardView);

            if (view != null)
            {
                view.ViewModel.UnselectAllScenes();
            }
        }
        else
        {
            var sdCardWindow = parameters.LastOpenedWindow as SDCardWindow;
            sdCardWindow.SDCardWindowModel.UnselectAllScenes();
        }
    }

    public override void InvExecute(ActionContext parameters)
    {
        var mainWindow = parameters.NewShellWindow;

        SDCardView view;

        if (mainWindow != null)
        {
            view = (mainWindow)?.ActiveView as SDCardView;

            // Restores the snapshot taken by RememberOrigValue; an empty snapshot selects nothing.
            if (view?.ViewModel != null)
                view.ViewModel.SelectScenes(sceneList);
        }
        else
        {
            var sdCardWindow = parameters.LastOpenedWindow as SDCardWindow;
            sdCardWindow.SDCardWindowModel.SelectScenes(sceneList);
        }
    }

    public override void RememberOrigValue(ActionContext parameters)
    {
        sceneList.Clear();

        var mainWindow = parameters.NewShellWindow;

        SDCardView view;

        if (mainWindow != null)
        {
            view = (mainWindow)?.ActiveView as SDCardView;

            if (view?.ViewModel != null)
            {
                foreach (var scene in view.ViewModel.SelectedScenes)
                {
                    sceneList.Add(scene);
                }
            }
        }
        else
        {
            var sdCardWindow = parameters.LastOpenedWindow as SDCardWindow;

            foreach (var scene in sdCardWindow.SDCardWindowModel.SelectedScenes)
            {
                sceneList.Add(scene);
            }
        }
    }

    /// <summary>
    /// Any command with the same TypeName counts as equal; the scene snapshots are not compared.
    /// </summary>
    public override bool CompareProperty (IEditCommand action)
    {
        return action.TypeName == TypeName;
    }
}
