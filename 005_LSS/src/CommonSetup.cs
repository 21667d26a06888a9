/*
 * Two undoable edit commands built on CommandBase2: one removes an example group from the
 * workspace examples, the other removes an element from the video scene being edited. Each stores
 * the index it acts on and a copy of what it removed, so InvExecute can put it back at the same
 * position. Clone and Copy duplicate that state and clone the removed object, so copies do not
 * share it. The element command also renumbers the remaining elements and refreshes whichever
 * window shows the scene.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.GUI;
using ReactiveUI;
using System.Collections.Generic;

//Deletes the example group
public sealed class RemoveExampleGroupAction : CommandBase2
{
    /// <summary>
    /// Position in ExampleGroups; -1 after Clear means there is no target.
    /// </summary>
    int index = -1;

    /// <summary>
    /// Filled by Execute with the removed group, which InvExecute reinserts.
    /// </summary>
    WorkspaceExample group;

    #region Constructor

    public RemoveExampleGroupAction()
    {
    }

    public RemoveExampleGroupAction(int newIndex)
    {
        index = newIndex;
    }
    #endregion

    #region CommandBase2 members

    public override string TypeName
    {
        get { return "RemoveExampleGroup"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel lssStatistics)
    {
        return "Remove example group";
    }

    public override void Clear()
    {
        index = -1;

        group = null;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();

        RemoveExampleGroupAction otherCasted = (RemoveExampleGroupAction)other;

        index = otherCasted.index;

        // Cloning keeps the copy's group independent; a null group, before any Execute, stays
        // null.
        group = otherCasted.group != null ? otherCasted.group.Clone() : null;
    }

    public override CommandBase2 Clone()
    {
        RemoveExampleGroupAction res = new RemoveExampleGroupAction();
        res.Copy(this);
        return res;
    }

    public override void Execute(MainViewModel lssStatistics)
    {
        // The group must be read before RemoveGroupAt, or the reference needed for undo is lost;
        // index must lie within the list.
        group = ((IReadOnlyList<WorkspaceExample>)lssStatistics.WEExamples.ExampleGroups)[index];
        lssStatistics.WEExamples.RemoveGroupAt(index);
    }

    public override void InvExecute(MainViewModel lssStatistics)
    {
        // Reinserts the same instance that Execute captured at its old index, restoring the
        // original order.
        lssStatistics.WEExamples.InsertGroup(index, group);
    }
    #endregion
}

//Deletes the given element
public sealed class RemoveVideoElementAction : CommandBase2
{
    int eleIndex = -1;

    /// <summary>
    /// Snapshot taken by RememberOrigValue before removal. Only clones of it are ever put into the
    /// scene, never the snapshot itself.
    /// </summary>
    SceneElement element;

    #region Constructor

    public RemoveVideoElementAction()
    {
    }

    public RemoveVideoElementAction(int newIndex)
    {
        eleIndex = newIndex;
    }
    #endregion

    #region CommandBase2 members

    public override string TypeName
    {
        get { return "RemoveVideoElement"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel lssStatistics)
    {
        //Element
        VideoScene videoScene = lssStatistics.VideoSceneForEdit;
        // Reads the element still in the scene, so this works only while eleIndex points at it,
        // that is, before Execute or after undo.
        var element = videoScene.Elements[eleIndex];
        return "Remove " + element.ImageGenerator.DisplayName;
    }

    public override void Clear()
    {
        eleIndex = -1;
        
        element = null;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();

        RemoveVideoElementAction otherCasted = other as RemoveVideoElementAction;

        eleIndex = otherCasted.eleIndex;
        
        element = otherCasted.element.CloneElement();
    }

    public override CommandBase2 Clone()
    {
        RemoveVideoElementAction res = new RemoveVideoElementAction();
        res.Copy(this);
        return res;
    }

    public override void Execute(MainViewModel lssStatistics)
    {
        var scene = lssStatistics.VideoSceneForEdit;

        SceneElement removed = scene.Elements[eleIndex];
        // The removed instance is detached from its scene and reset; undo restores a clone of the
        // snapshot, not this instance.
        removed.ImageGenerator.ParentSV = null;
        removed.ImageGenerator.ParentElem = null;
        removed.ResetToDefaults();

        scene.Elements.RemoveAt(eleIndex);

        // Removal shifts the index of every later element, so all of them announce Order and
        // OrderTitle again.
        foreach (SceneElement sceneElement in scene.Elements)
        {
            sceneElement.ImageGenerator.RaisePropertyChanged("Order");
            sceneElement.ImageGenerator.RaisePropertyChanged("OrderTitle");
        }

        scene.ForceConfigurationRebuild();

        // The new shell refreshes only when its active view is a VideoSceneView; without a shell,
        // the last opened window updates its controls instead.
        ShellWindow? sw = lssStatistics.NewShellWindow;
        if (sw != null)
        {                
            if (sw.ActiveView is VideoSceneView vsv)
                vsv.Refresh();
        }
        else
        {
            LSSWindow? w = lssStatistics.LastOpenedWindow;
            if (w != null)
                w.UpdateControls();
        }
    }

    public override void InvExecute(MainViewModel lssStatistics)
    {
        VideoScene videoScene = lssStatistics.VideoSceneForEdit;

        // A fresh clone each time leaves the snapshot untouched, so undo can run again after a
        // redo. The clone is reattached to this scene, with itself as parent element.
        SceneElement restored = element.CloneElement();
        restored.ImageGenerator.ParentSV = videoScene;
        restored.ImageGenerator.ParentElem = restored;

        videoScene.Elements.Insert(eleIndex, restored);

        foreach (SceneElement sceneElement in videoScene.Elements)
        {
            sceneElement.ImageGenerator.RaisePropertyChanged("Order");
            sceneElement.ImageGenerator.RaisePropertyChanged("OrderTitle");
        }

        videoScene.ForceConfigurationRebuild();

        ShellWindow? sw = lssStatistics.NewShellWindow;
        if (sw != null)
        {
            if (sw.ActiveView is VideoSceneView vsv)
                vsv.Refresh();
        }
        else
        {
            LSSWindow? w = lssStatistics.LastOpenedWindow;
            if (w != null)
                w.UpdateControls();
        }
    }

    public override void RememberOrigValue(MainViewModel lssStatistics)
    {
        VideoScene videoScene = lssStatistics.VideoSceneForEdit;
        // Must run before Execute, while eleIndex still points at the element to be removed.
        element = videoScene.Elements[eleIndex].CloneElement();
    }

    #endregion
}
