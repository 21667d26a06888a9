/*
 * Wraps a SceneItem for reactive binding and tracks the multi-scene, if any, that holds it. Order
 * and OrderTitle are worked out from that parent on each read, so the parent setter also raises
 * change notices for them.
 */
global using SceneItemViewModel = SceneLayer;
using LSS.Data.Scenes.MultiScenes;
using ReactiveUI;

public sealed class SceneLayer : ReactiveObject
{
    private LSS.Data.Scenes.MultiScenes.MultiScene? _parentMultiScene;
    private SceneItem _scene;

    public SceneLayer(SceneItem s) => _scene = s;

    public SceneItem Scene => _scene;
    public LSS.Data.Scenes.MultiScenes.MultiScene? ParentMultiScene
    {
        get => _parentMultiScene;
        set
        {
            // Setting the same reference again returns early, raising no notices.
            if (ReferenceEquals(_parentMultiScene, value))
                return;

            _parentMultiScene = value;
            
            this.RaisePropertyChanged(nameof(ParentMultiScene));
            this.RaisePropertyChanged(nameof(Order));
            this.RaisePropertyChanged(nameof(OrderTitle));
        }
    }

    public int Order
    {
        get
        {
            if (ParentMultiScene is null)
                return -1;

            return ParentMultiScene.LayerIndexOf(this);
        }
    }

    /// <summary>
    /// With no parent, Order is -1 and the title is "0"; at index 2 it is "3".
    /// </summary>
    public string OrderTitle => $"{Order + 1}";
}
