/*
 * An undoable command that appends a copy of a scene element to a video scene found by its
 * SceneAddress. Undo removes the scene's last element. The stored element acts as a template: Copy
 * and Execute each clone it, so every Execute adds a fresh instance whose generator points back to
 * the scene and to itself. After an add or a remove, every element raises Order and OrderTitle
 * notifications and the scene rebuilds its configuration. The GUI then refreshes the active
 * VideoSceneView, or, when there is no shell window, updates the last opened window.
 */
global using AddVideoElementAction = AddLayerParameter;
using ReactiveUI;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class AddLayerParameter : IEditCommand
{
    /// <summary>
    /// Stays Unset unless a constructor sets it; Execute and InvExecute look the scene up by this
    /// address.
    /// </summary>
    SceneAddress uid = SceneAddress.Unset;
    SceneElement baseVideoElement;

    public AddLayerParameter() { }
    /// <summary>
    /// Captures the address of the scene being edited at construction, so later runs target that
    /// scene rather than whatever is being edited at that time.
    /// </summary>
    public AddLayerParameter(SceneElement el)
    {
        var context = ApplicationController.GetInstance().Context;
        this.uid = context.Workspace.GetUID(context.VideoSceneForEdit);
        this.baseVideoElement = el;
    }
    public AddLayerParameter(SceneAddress uid, SceneElement el)
    {
        this.uid = uid;
        this.baseVideoElement = el;
    }

    public override string TypeName
    {
        get
        {
            return "AddVideoElement";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public override string GenerateDescription(ActionContext context)
    {
        return "Add " + this.baseVideoElement.Generator.DisplayName;
    }
    /// <summary>
    /// Only drops the element template; uid is left as it is.
    /// </summary>
    public override void Clear()
    {
        this.baseVideoElement = null;
    }
    /// <summary>
    /// Clones the element so the copy and the source never share one SceneElement instance.
    /// </summary>
    public override void Copy(IEditCommand obj)
    {
        Clear();
        var object1 = obj as AddLayerParameter;
        this.baseVideoElement = object1.baseVideoElement.CloneElement();
    }
    public override IEditCommand Clone()
    {
        var cloneObject = new AddLayerParameter();
        cloneObject.Copy(this);
        return cloneObject;
    }
    public override void Execute(ActionContext context)
    {
        // The address must resolve to a VideoScene, since the as cast gives null for any other
        // object and the following calls would then throw.
        var obj = context.Workspace.GetObject(uid) as VideoScene;

        // Cloning here leaves the template untouched, so a redo after an undo adds a new instance
        // instead of reattaching the removed one.
        SceneElement added = this.baseVideoElement.CloneElement();
        added.Generator.ParentSV = obj;
        added.Generator.ParentElem = added;

        obj.Elements.Add(added);

        // Notifications go to every element, not only the new one, because appending can change
        // what each of them reports for Order and OrderTitle.
        foreach (var el in obj.Elements)
        {
            el.Generator.RaisePropertyChanged("Order");
            el.Generator.RaisePropertyChanged("OrderTitle");
        }

        // Force rebuild
        obj.ForceConfigurationRebuild();

        // Refresh VideoSceneGUI
        var shellWindow = context.NewShellWindow;
        if(shellWindow != null)
        {
            var videoSceneView = shellWindow.ActiveView as VideoSceneView;
            if(videoSceneView != null)
            {
                videoSceneView.Refresh();
            }
        } else {
            // Update window controls
            var refWindow = context.LastOpenedWindow;
            if (refWindow != null)
            {
                refWindow.UpdateControls();
            }
        }            
    }
    /// <summary>
    /// Assumes the element that Execute appended is still last, since undo removes by position and
    /// not by identity.
    /// </summary>
    public override void InvExecute(ActionContext context)
    {
        var obj = context.Workspace.GetObject(uid) as VideoScene;

        // Remove the last element
        SceneElement added = obj.Elements[obj.Elements.Count - 1];
        // Both generator parent links are cleared before removal so the removed element no longer
        // points to the scene.
        added.Generator.ParentSV = null;
        added.Generator.ParentElem = null;
        obj.Elements.RemoveAt(obj.Elements.Count - 1);

        // Reorder
        foreach (var el in obj.Elements)
        {
            el.Generator.RaisePropertyChanged("Order");
            el.Generator.RaisePropertyChanged("OrderTitle");
        }

        // Force rebuild
        obj.ForceConfigurationRebuild();

        // Refresh VideoSceneGUI
        var shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            var videoSceneView = shellWindow.ActiveView as VideoSceneView;
            if (videoSceneView != null)
            {
                videoSceneView.Refresh();
            }
        }
        else
        {
            // Update window controls
            var refWindow = context.LastOpenedWindow;
            if (refWindow != null)
            {
                refWindow.UpdateControls();
            }
        }
    }
}
