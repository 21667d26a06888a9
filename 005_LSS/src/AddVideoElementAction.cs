/*
 * Records adding one element to a video scene as an undoable edit. The target scene is fixed as a
 * key when the action is built. Execute appends a fresh clone of the stored element to that scene,
 * and InvExecute takes the last element back off, so undo depends on the added element still being
 * last. Both paths then refresh element ordering, rebuild the scene configuration and redraw
 * whichever window is open.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.NewDesign.VideoSceneWindow;
using ReactiveUI;

public sealed class AddVideoElementAction : CommandBase2
{
    private SceneElement m_element;
    private SceneKey m_sceneKey = SceneKey.Unset;

    public AddVideoElementAction()
    { }
    /// <summary>
    /// Resolves the key of the video scene being edited at construction time, so the action keeps
    /// targeting that scene even if another scene is opened for editing later.
    /// </summary>
    public AddVideoElementAction(SceneElement p_element)
    {
        MainViewModel context = ApplicationHost.GetInstance().Context;
        this.m_sceneKey = context.Workspace.GetSceneKey(context.VideoSceneForEdit);
        this.m_element = p_element;
    }
    public AddVideoElementAction(SceneKey p_sceneKey, SceneElement p_element)
    {
        this.m_sceneKey = p_sceneKey;
        this.m_element = p_element;
    }

    public override string TypeName { get { return "AddVideoElement"; } }
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    public override string GenerateDescription(MainViewModel p_param)
    {
        // The description comes from the element's generator, e.g. a generator whose DisplayName
        // is Text gives "Add Text".
        return "Add " + this.m_element.ImageGenerator.DisplayName;
    }

    public override void Clear()
    {
        this.m_element = null;
    }

    public override void Copy(CommandBase2 p_command)
    {
        this.Clear();
        AddVideoElementAction command = p_command as AddVideoElementAction;
        // The element is cloned rather than shared, so the two commands never hold the same
        // element instance.
        this.m_element = command.m_element.CloneElement();
    }
    public override CommandBase2 Clone()
    {
        AddVideoElementAction command = new AddVideoElementAction();
        command.Copy(this);
        return command;
    }

    public override void Execute(MainViewModel p_param)
    {
        VideoScene scene = p_param.Workspace.GetScene(this.m_sceneKey) as VideoScene;

        // Adding a clone keeps the stored element detached from any scene, so each run of Execute
        // adds a new instance.
        SceneElement element = this.m_element.CloneElement();
        element.ImageGenerator.ParentSV = scene;
        element.ImageGenerator.ParentElem = element;
        scene.Elements.Add(element);

        // Every element is notified, not only the new one, so order-derived properties are
        // refreshed across the whole list.
        foreach (SceneElement item in scene.Elements)
        {
            item.ImageGenerator.RaisePropertyChanged("Order");
            item.ImageGenerator.RaisePropertyChanged("OrderTitle");
        }
        scene.ForceConfigurationRebuild();

        var shellWindow = p_param.NewShellWindow;
        // When the new shell window exists it takes precedence, and the method returns even if its
        // active view is not a video scene view; the legacy window is updated only otherwise.
        if (shellWindow != null)
        {
            VideoSceneView view = shellWindow.ActiveView as VideoSceneView;
            if (view != null)
                view.Refresh();
            return;
        }

        LSS.GUI.LSSWindow lSSWindow = p_param.LastOpenedWindow;
        if (lSSWindow != null)
        {
            lSSWindow.UpdateControls();
        }
    }

    public override void InvExecute(MainViewModel p_param)
    {
        VideoScene scene = p_param.Workspace.GetScene(this.m_sceneKey) as VideoScene;

        // Takes the last element as the one Execute added; an empty element list throws here.
        SceneElement element = scene.Elements[scene.Elements.Count - 1];
        element.ImageGenerator.ParentSV = null;
        element.ImageGenerator.ParentElem = null;
        scene.Elements.RemoveAt(scene.Elements.Count - 1);

        foreach (SceneElement item in scene.Elements)
        {
            item.ImageGenerator.RaisePropertyChanged("Order");
            item.ImageGenerator.RaisePropertyChanged("OrderTitle");
        }
        scene.ForceConfigurationRebuild();

        var shellWindow = p_param.NewShellWindow;
        if (shellWindow != null)
        {
            VideoSceneView view = shellWindow.ActiveView as VideoSceneView;
            if (view != null)
                view.Refresh();
            return;
        }

        LSS.GUI.LSSWindow lSSWindow = p_param.LastOpenedWindow;
        if (lSSWindow != null)
        {
            lSSWindow.UpdateControls();
        }
    }
}
