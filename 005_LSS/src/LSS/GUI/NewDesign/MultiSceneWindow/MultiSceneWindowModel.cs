/*
 * Stores selection state for the newer multi scene screen in plain fields, without notifications.
 * SelectedScene is an alias that reads and writes SelectedBankScene, so the two always agree.
 * Scene returns null, and Banks hands out a new empty list on each read.
 */
using Avalonia.Collections;
using LSS.Data.Scenes;
using LSS.Data.Scenes.MultiScenes;

namespace LSS.GUI.NewDesign.MultiSceneWindow;
public class MultiSceneWindowModel
{
    int selectedBankIndex;

    public MultiScene? Scene => null;

    public int SelectedBankIndex
    {
        get => selectedBankIndex;
        set => selectedBankIndex = value;
    }

    public SceneLayer? SelectedLayer { get => selectedLayer; set => selectedLayer = value; }

    public SceneItem? SelectedBankScene { get => selectedBankScene; set => selectedBankScene = value; }

    // The name SelectSceneAction2 gives SelectedBankScene (its repeat SelectSceneCommand2.cs sets
    // SelectedBankScene in the same place).
    public SceneItem? SelectedScene { get => SelectedBankScene; set => SelectedBankScene = value; }
    public AvaloniaList<SceneBank> Banks => new();


    SceneLayer? selectedLayer;
    SceneItem? selectedBankScene;
}
