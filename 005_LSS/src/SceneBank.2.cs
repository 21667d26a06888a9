/*
 * Holds a named, ordered list of scenes and publishes it to the UI through ReactiveUI change
 * notifications. Every method that changes the list raises Scenes, ScenesWithOff and
 * NonMultiScenes together, because the latter two are rebuilt from the list on each read. Scenes
 * that are added, inserted, loaded or copied in get their Bank set to this bank. Persistence
 * writes the bank name followed by each scene as a plugin element, and loading appends every scene
 * it can construct.
 */
using Avalonia.Collections;
using LSS.Data.Scenes;
using LSS.Data.Scenes.MultiScenes;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Log;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

public sealed class SceneBank : ReactiveObject, IXmlPersistable
{
    public string Name
    {
        get { return name; }
        set
        {
            // NameReadonly is raised as well because it reads the same field. Assigning an equal
            // value raises nothing.
            if (name != value)
            {
                name = value;
                this.RaisePropertyChanged(nameof(Name));
                this.RaisePropertyChanged(nameof(NameReadonly));
            }
        }
    }
    public string NameReadonly => name;
    public int Count => scenes.Count;
    /// <summary>
    /// This is a read-only view of the live list; changes go through the methods below so that the
    /// notifications are raised.
    /// </summary>
    public IAvaloniaReadOnlyList<SceneItem> Scenes => scenes;
    public IAvaloniaReadOnlyList<SceneItem> ScenesWithOff
    {
        get
        {
            // A new list is built on each read: the bank's scenes in order, with the shared
            // OffScene appended last. For example, 3 scenes give 4 items, with OffScene at index
            // 3.
            AvaloniaList<SceneItem> scenesList = new AvaloniaList<SceneItem>();
            for (int i = 0; i < scenes.Count; ++i)
            {
                scenesList.Add(scenes[i]);
            }

            scenesList.Add(OffScene.GetInstance());
            return scenesList;
        }
    }

    public IAvaloniaReadOnlyList<SceneItem> NonMultiScenes
    {
        get
        {
            SceneItem o;
            AvaloniaList<SceneItem> nonMultiScenes = new AvaloniaList<SceneItem>();
            // MultiScene instances, including subclasses, are left out, and the others keep their
            // order.
            foreach (SceneItem scene in scenes)
            {
                o = scene;
                if (o is MultiScene)
                {
                    continue;
                }

                nonMultiScenes.Add(o);
            }

            return nonMultiScenes;
        }
    }

    public bool ContainsSceneOfType(Type sceneType)
    {
        SceneItem o;
        foreach (SceneItem scene in scenes)
        {
            o = scene;
            // Each scene decides what counts as containing the type; PlaybackScene, for one,
            // matches only its exact runtime type.
            if (o.ContainsSceneType(sceneType))
            {
                return true;
            }
        }

        return false;
    }

    public string MakeNameUnique(string baseSceneName)
    {
        // Trailing whitespace is removed before checking. The counter is then raised until
        // NameExists returns false, so the result is unused in this bank at the time of the call.
        baseSceneName = FilePaths.RemoveLastWhiteSpaces(baseSceneName);

        while (true)
        {
            if (NameExists(baseSceneName))
            {
                baseSceneName = FilePaths.IncrementCounterForName(baseSceneName);
            }
            else
            {
                break;
            }
        }

        return baseSceneName;
    }

    public bool NameExists(string sceneName)
    {
        SceneItem o;
        foreach (SceneItem scene in Scenes)
        {
            o = scene;
            // Plain string equality is used, so case and inner whitespace must match exactly.
            if (o.Name == sceneName)
            {
                return true;
            }
        }

        return false;
    }

    public void Save(XmlSaveFile saveFile, XmlElement saveNode)
    {
        XmlUtils.AppendElement(saveFile.XmlDoc, saveNode, "Name", name);
        SceneItem scene;
        foreach (SceneItem scene2 in scenes)
        {
            scene = scene2;
            // Scenes are written in list order, and Load restores that order by appending them in
            // document order.
            PluginUtils.SavePlugin("Scene", scene, saveFile, saveNode);
        }
    }

    public bool Load(XmlLoadFile loadFile, XmlNode loadNode)
    {
        EZLogger.Info("Load bank");

        IPlugin sceneAsPlugin;
        SceneItem scene;

        // Existing scenes are not cleared, so loading into a filled bank appends to it. Child
        // nodes that are neither the name nor a loadable scene are passed over.
        foreach (XmlNode node in loadNode.ChildNodes)
        {
            if (node.Name == "Name")
            {
                name = node.InnerText;
            }

            if (PluginUtils.TryToLoadPlugin("Scene", loadFile, node, typeof(SceneItem), Assembly.GetExecutingAssembly(), out sceneAsPlugin))
            {
                scene = (SceneItem) sceneAsPlugin;
                scenes.Add(scene);
                scene.Bank = this;
            }

            continue;
        }
        // Returns true even when no scene could be loaded.
        return true;
    }

    public void UpdateScenePreviews()
    {
        SceneItem scene;
        foreach (SceneItem scene2 in Scenes)
        {
            scene = scene2;
            // Existing previews are cleared before being rebuilt; a scene without a PreviewImage
            // is rebuilt directly.
            if (scene.PreviewImage != null)
            {
                scene.ClearPreviews();
            }

            scene.UpdateScenePreview(false);
        }
    }

    public List<string> GetAllResources()
    {
        List<string> resources = new List<string>();
        SceneItem scene;
        foreach (SceneItem scene2 in scenes)
        {
            scene = scene2;
            // Lists are concatenated without removing duplicates, so a resource used by two scenes
            // appears twice.
            resources.AddRange(scene.GetResources());
        }

        return resources;
    }

    public void ApplyToScenes(int resourceId)
    {
        SceneItem scene;
        foreach (SceneItem scene2 in scenes)
        {
            scene = scene2;
            // Every scene receives the same resourceId, and the three list notifications are
            // raised once after the loop.
            scene.ApplyLayer(resourceId);
        }

        this.RaisePropertyChanged("Scenes");
        this.RaisePropertyChanged("ScenesWithOff");
        this.RaisePropertyChanged("NonMultiScenes");
    }

    public void AddScene(SceneItem newScene)
    {
        scenes.Add(newScene);
        newScene.Bank = this;
        this.RaisePropertyChanged("Scenes");
        this.RaisePropertyChanged("ScenesWithOff");
        this.RaisePropertyChanged("NonMultiScenes");
    }

    public void InsertScene(int sceneIndex, SceneItem newScene)
    {
        // sceneIndex must lie in 0..Count, and passing Count appends the scene.
        scenes.Insert(sceneIndex, newScene);
        newScene.Bank = this;
        this.RaisePropertyChanged("Scenes");
        this.RaisePropertyChanged("ScenesWithOff");
        this.RaisePropertyChanged("NonMultiScenes");
    }

    internal void RemoveSceneAt(int sceneIndex, bool clearScene)
    {
        // The indexer throws for an index outside the list. With clearScene false the scene keeps
        // its data.
        SceneItem theScene = scenes[sceneIndex];
        if (clearScene)
        {
            theScene.ClearData();
        }

        // Remove takes out the first occurrence of this scene reference.
        scenes.Remove(theScene);
        this.RaisePropertyChanged("Scenes");
        this.RaisePropertyChanged("ScenesWithOff");
        this.RaisePropertyChanged("NonMultiScenes");
    }

    internal void RemoveScene(SceneItem scene)
    {
        // ClearData runs even when the scene is not in this bank.
        scene.ClearData();
        scenes.Remove(scene);
        this.RaisePropertyChanged("Scenes");
        this.RaisePropertyChanged("ScenesWithOff");
        this.RaisePropertyChanged("NonMultiScenes");
    }

    internal void ClearScenes()
    {
        SceneItem scene;
        // Each scene's data is cleared before the list is emptied.
        foreach (SceneItem scene2 in scenes)
        {
            scene = scene2;
            scene.ClearData();
        }

        scenes.Clear();
        this.RaisePropertyChanged("Scenes");
        this.RaisePropertyChanged("ScenesWithOff");
        this.RaisePropertyChanged("NonMultiScenes");
    }

    public SceneBank Clone()
    {
        // The copy starts with the default name, which CopyFrom then overwrites.
        SceneBank copy = new SceneBank();
        copy.CopyFrom(this);
        return copy;
    }

    public void CopyFrom(SceneBank src)
    {
        // This bank's current scenes are cleared and dropped first. Each source scene is then
        // duplicated and pointed at this bank, so the two banks share no scene objects.
        ClearScenes();
        name = src.name;
        foreach (SceneItem scene in src.scenes)
        {
            SceneItem sceneCopy = scene.Duplicate();
            sceneCopy.Bank = this;
            scenes.Add(sceneCopy);
        }

        this.RaisePropertyChanged("Scenes");
        this.RaisePropertyChanged("ScenesWithOff");
        this.RaisePropertyChanged("NonMultiScenes");
    }

    public int IndexOfScene(SceneItem scene)
    {
        // Searches by scene object rather than by name, and returns -1 when the scene is absent.
        return scenes.IndexOf(scene);
    }

    /// <summary>
    /// Index of the first scene with exactly this name, or -1.
    /// </summary>
    // The name MultiSceneWindowModel gives IndexOfScene(SceneItem).
    public int GetSceneIndex(SceneItem scene) => IndexOfScene(scene);

    public int IndexOfScene(string sceneName)
    {
        // Returns the index of the first scene whose name matches exactly, or -1.
        for (int i = 0; i < Scenes.Count; ++i)
        {
            if (scenes[i].Name == sceneName)
            {
                return i;
            }
        }

        return -1;
    }

    public bool HasScene(string sceneName)
    {
        return IndexOfScene(sceneName) != -1;
    }

    /// <summary>
    /// Default used by the parameterless constructor, including the new bank that Clone creates
    /// before CopyFrom runs.
    /// </summary>
    private string name = "BankName";

    public SceneBank()
    {
    }

    public SceneBank(string bankName)
    {
        name = bankName;
    }

    private AvaloniaList<SceneItem> scenes = new AvaloniaList<SceneItem>();

    // Names the callers of src/SceneBank.cs use (that copy is left out).
    public void RefreshPreviews() => UpdateScenePreviews();

    /// <summary>
    /// Returns the same result as GetAllResources under a second name.
    /// </summary>
    public List<string> CollectResources() => GetAllResources();
}
