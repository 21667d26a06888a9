/*
 * Holds the multi scene editor's current bank, scene and layer. Each setter ignores assignment of
 * the same reference. Otherwise it raises change notifications for the property and for every
 * property derived from it, so bound views refresh the readonly mirror, index, address and "is
 * selected" flag together. The bank and layer indexes are looked up again on each read, from the
 * application's bank list and from the multi scene.
 */
using LSS.Data.Scenes;
using LSS.Data.Scenes.MultiScenes;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using ReactiveUI;
using SkiaSharp;
using System;

namespace LSS.GUI.MultiScenes;

public class MultiSceneWindowModel : WindowModel
{
    private MultiScene multiScene;
    private SceneBank? selectedBank;
    private SceneItem? selectedScene;
    private SceneLayer? selectedLayer;

    public MultiSceneWindowModel(MultiScene multiScene)
    {
        this.multiScene = multiScene;
        var appContext = ApplicationController.GetInstance().Context;
        // The context's first bank starts out selected, so SelectedBankIndex reads 0 after
        // construction.
        this.selectedBank = appContext.WEBanks.Banks[0];
    }

    public MultiScene MultiScene => multiScene;

    public SceneItem? SelectedScene
    {
        get => selectedScene;
        set
        {
            if (this.selectedScene == value)
                return;

            this.selectedScene = value;
            this.RaisePropertyChanged(nameof(SelectedScene));
            this.RaisePropertyChanged(nameof(SelectedSceneReadonly));
            this.RaisePropertyChanged(nameof(SelectedSceneAddress));
            this.RaisePropertyChanged(nameof(IsSomeSceneSelected));
        }
    }

    public bool IsSomeSceneSelected => selectedScene != null;

    public SceneItem? SelectedSceneReadonly => this.selectedScene;

    public SceneAddress SelectedSceneAddress
    {
        get
        {
            int sceneIndex;

            // With no bank selected, the scene half of the address is -1, while the bank half
            // still comes from SelectedBankIndex.
            if (SelectedBank == null)
                sceneIndex = -1;
            else
                sceneIndex = SelectedBank.GetSceneIndex(SelectedScene);

            return new SceneAddress(sceneIndex, SelectedBankIndex);
        }
    }


    public SceneBank? SelectedBank
    {
        get => selectedBank;
        set
        {
            if (this.selectedBank == value)
                return;

            this.selectedBank = value;
            this.RaisePropertyChanged(nameof(SelectedBank));
            this.RaisePropertyChanged(nameof(SelectedBankReadonly));

            this.RaisePropertyChanged(nameof(SelectedBankIndex));
        }
    }


    public SceneBank? SelectedBankReadonly => this.selectedBank;
    /// <summary>
    /// It is recomputed on every read, so it follows changes in the order of the bank list, even
    /// though this model raises no notification for them.
    /// </summary>
    public int SelectedBankIndex => ApplicationController.GetInstance().Context.WEBanks.Banks.IndexOf(this.selectedBank);

    public SceneLayer? SelectedLayer
    {
        get => selectedLayer;
        set
        {
            if (this.selectedLayer == value)
                return;

            this.selectedLayer = value;
            this.RaisePropertyChanged(nameof(SelectedLayer));
            this.RaisePropertyChanged(nameof(SelectedLayerReadonly));
            this.RaisePropertyChanged(nameof(SelectedLayerIndex));
            this.RaisePropertyChanged(nameof(IsSomeLayerSelected));
        }
    }

    public bool IsSomeLayerSelected => selectedLayer != null;

    public SceneLayer? SelectedLayerReadonly => this.selectedLayer;

    /// <summary>
    /// It is derived on each read; the SelectedLayer setter raises its notification so bindings
    /// pick up the new value.
    /// </summary>
    public int SelectedLayerIndex => multiScene.LayerIndexOf(SelectedLayer);
}
