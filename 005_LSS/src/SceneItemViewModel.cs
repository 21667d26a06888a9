/*
 * Wraps a Scene for display together with its place in a parent multi-scene. Order and OrderTitle
 * are computed from the parent on each read, so changing the parent raises change notices for all
 * three properties.
 */
using LSS;
using LSS.Data.Scenes.MultiScenes;
using LSS.GUI;
using LSS.GUI.NewDesign.VideoSceneWindow;
using FenbeRa.Xml;
using ReactiveUI;

[ByteMarker( 1 )]
[ByteTag( 0 )]
public class SceneItemViewModel : ReactiveObject
{
  MultiScene parentMultiScene;

  public SceneItemViewModel(Scene scene) => Scene = scene;

  public Scene Scene { get; }

  /// <summary>
  /// Order and OrderTitle depend on the parent, so their bindings are told to re-read as well.
  /// Setting the same parent again raises nothing.
  /// </summary>
  public MultiScene ParentMultiScene
  {
    get => parentMultiScene;
    set
    {
      if (parentMultiScene == value)
        return;
      parentMultiScene = value;
      this.RaisePropertyChanged(nameof (ParentMultiScene));
      this.RaisePropertyChanged(nameof (Order));
      this.RaisePropertyChanged(nameof (OrderTitle));
    }
  }

  /// <summary>
  /// -1 without a parent. Otherwise this item's position as reported by the parent's LayerIndexOf.
  /// </summary>
  public int Order
  {
    get
    {
      if (ParentMultiScene == null)
        return -1;
      return ParentMultiScene.LayerIndexOf(this);
    }
  }

  /// <summary>
  /// One-based label. An Order of 2 shows "3", and an item without a parent shows "0".
  /// </summary>
  public string OrderTitle => $"{Order + 1}";
}
