using Avalonia.Collections;
using LSS.Data.Scenes.MultiScenes;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using static FenbeRa.Xml.XmlUtils;

/// <summary>
/// A named, ordered list of scenes. A scene added through this class gets its Bank pointed back at
/// this bank. Each mutation raises the derived lists' names, because those lists are rebuilt on
/// every read.
/// </summary>
[ByteMarker(1)]
[ByteTag(0)]
public sealed class SceneBank : ReactiveObject, IXmlPersistable
{
    private string name;
    private AvaloniaList<Scene> scenes;

    public string Name
    {
        get => name;
        set
        {
            if (name == value)
            {
                return;
            }
            name = value;
            this.RaisePropertyChanged(nameof(Name));
            this.RaisePropertyChanged(nameof(NameReadonly));
        }
    }

    /// <summary>
    /// This has the same value as Name. The Name setter raises both names, so bindings to either
    /// one refresh.
    /// </summary>
    public string NameReadonly => name;

    public int Count => scenes.Count;

    public bool IsEmpty => scenes.Count == 0;

    /// <summary>
    /// Gets the scene in this bank.
    /// </summary>
    public IAvaloniaReadOnlyList<Scene> Scenes => scenes;

    /// <summary>
    /// Returns a read-only list with all scenes plus an OFF scene.
    /// </summary>
    public IAvaloniaReadOnlyList<Scene> ScenesWithOff
    {
        get
        {
            // A fresh list is built on every read, with the OFF scene always last, so it holds
            // Count + 1 entries. Later changes to the bank do not appear in a list already handed
            // out.
            AvaloniaList<Scene> listScenes = new AvaloniaList<Scene>();
            for (int i = 0; i < scenes.Count; i++)
            {
                listScenes.Add(scenes[i]);
            }
            listScenes.Add((Scene)OffScene.GetInstance());
            return listScenes;
        }
    }

    public IAvaloniaReadOnlyList<Scene> NonMultiScenes
    {
        get
        {
            Scene scene = null;

            AvaloniaList<Scene> list = new AvaloniaList<Scene>();

            // Keeps bank order and drops every MultiScene.
            foreach (Scene sceneIterator in scenes)
            {
                scene = sceneIterator;
                if (scene is MultiScene)
                {
                    continue;
                }

                list.Add(scene);
            }

            return list;
        }
    }

    /// <summary>
    /// Returns true if <see cref="scenes"/> contains a scene of type <paramref name="type"/>.
    /// </summary>
    public bool HasSceneType(System.Type type)
    {
        Scene sceneChild = null;

        foreach (Scene sceneBankChild in scenes)
        {
            sceneChild = sceneBankChild;
            // The match is decided by each scene's ContainsSceneType, not by comparing scene types
            // here.
            if (!sceneChild.ContainsSceneType(type))
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <returns><paramref name="name"/>, with its counter incremented until no scene in <see cref="scenes"/> has that name.</returns>
    public string MakeUniqueName(string name)
    {
        // Trailing whitespace is stripped before the first check, so "Intro " is compared as
        // "Intro". A name that is already free comes back without a counter change.
        name = FilePaths.RemoveLastWhiteSpaces(name);
        while (true)
        {
            if (SceneNameExists(name))
            {
                name = FilePaths.IncrementCounterForName(name);
                continue;
            }
            break;
        }
        return name;
    }

    /// <summary>
    /// Returns true if a scene with provided name exists in this scene bank.
    /// </summary>
    public bool SceneNameExists(string name)
    {
        Scene scene = null;

        foreach (Scene sceneIterator in Scenes)
        {
            scene = sceneIterator;
            // Plain string comparison, exact and case-sensitive.
            if (scene.Name != name)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Saves the DTO to an <see cref="XmlDocument"/>.
    /// </summary>
    public void Save(XmlSaveFile xmlSaveFile, XmlElement xmlElement)
    {
        Scene DTOScene = null;
        // Name is written first, then the scenes in bank order, so a reload restores that order.
        AppendElement(xmlSaveFile.XmlDoc, xmlElement, "Name", name);

        foreach (Scene DTOSceneIterator in scenes)
        {
            DTOScene = DTOSceneIterator;
            PluginUtils.SavePlugin("Scene", DTOScene, xmlSaveFile, xmlElement);
        }
    }

    /// <summary>
    /// Loads the DTO from an <see cref="XmlDocument"/>.
    /// </summary>
    public bool Load(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
    {
        XmlNode xmlNodeChild = null;
        EZLogger.Info("Load bank");

        // Scenes are appended to whatever the bank already holds, and nothing is cleared first.
        // Name goes to the field, so no notification is raised.
        foreach (XmlNode xmlChild in xmlNode.ChildNodes)
        {
            xmlNodeChild = xmlChild;
            if (xmlNodeChild.Name == "Name")
            {
                name = xmlNodeChild.InnerText;
            }

            // The Name child is offered to the plugin loader too. Only children that load as a
            // Scene are added.
            if (PluginUtils.TryToLoadPlugin("Scene", xmlLoadFile, xmlNodeChild, typeof(Scene), Assembly.GetExecutingAssembly(), out IPlugin DTOPlugin))
            {
                Scene DTOScene = (Scene)DTOPlugin;
                scenes.Add(DTOScene);
                DTOScene.Bank = this;
            }
        }

        // Always true. A child that fails to load is skipped rather than failing the bank.
        return true;
    }

    /// <summary>
    /// Update tous les apercu des scenes contenu dans cette banque
    /// </summary>
    public void RefreshPreviews()
    {
        Scene DTOScene = null;

        foreach (Scene DTOSceneIterator in Scenes)
        {
            DTOScene = DTOSceneIterator;
            // gpd is called only for scenes that already have a preview image. UpdateScenePreview
            // runs for every scene.
            if (DTOScene.PreviewImage != null)
            {
                DTOScene.gpd();
            }
            DTOScene.UpdateScenePreview(false);
        }
    }

    /// <summary>
    /// Returns all file resources required by the scenes in this bank.
    /// </summary>
    public List<string> CollectResources()
    {
        Scene DTOScene = null;
        List<string> pathsList = new List<string>();

        foreach (Scene DTOSceneIterator in scenes)
        {
            DTOScene = DTOSceneIterator;
            pathsList.AddRange(DTOScene.GetResources());
        }

        return pathsList;
    }

    public void ApplyToScenes(int speedRatio)
    {
        Scene DTOScene = null;

        foreach (Scene DTOSceneIterator in scenes)
        {
            DTOScene = DTOSceneIterator;
            DTOScene.__n79e5b4b2cce66e1a3bfd1405(speedRatio);
        }

        // The scene count is unchanged, so IsEmpty is not raised here.
        this.RaisePropertyChanged(nameof(Scenes));
        this.RaisePropertyChanged(nameof(ScenesWithOff));
        this.RaisePropertyChanged(nameof(NonMultiScenes));
    }

    /// <summary>
    /// Ajoute une scene a la fin des scenes.
    /// </summary>
    public void AddScene(Scene scene)
    {
        // Bank is set after the scene is in the list.
        scenes.Add(scene);
        scene.Bank = this;
        this.RaisePropertyChanged(nameof(Scenes));
        this.RaisePropertyChanged(nameof(ScenesWithOff));
        this.RaisePropertyChanged(nameof(NonMultiScenes));
        this.RaisePropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// Ajoute une scene a la position "position".
    /// </summary>
    public void InsertScene(int index, Scene scene)
    {
        // index may be 0 to Count, and Count appends.
        scenes.Insert(index, scene);
        scene.Bank = this;
        this.RaisePropertyChanged(nameof(Scenes));
        this.RaisePropertyChanged(nameof(ScenesWithOff));
        this.RaisePropertyChanged(nameof(NonMultiScenes));
        this.RaisePropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// Enleve la scene de l'index specifie.
    /// </summary>
    internal void RemoveSceneAt(int index, bool lib)
    {
        Scene scene = scenes[index];
        // gpm runs here only when lib is true, while RemoveScene always runs it.
        if (lib)
        {
            scene.gpm();
        }
        scenes.Remove(scene);
        this.RaisePropertyChanged(nameof(Scenes));
        this.RaisePropertyChanged(nameof(ScenesWithOff));
        this.RaisePropertyChanged(nameof(NonMultiScenes));
        this.RaisePropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// Enleve la scene specifie
    /// </summary>
    internal void RemoveScene(Scene scene)
    {
        scene.gpm();
        scenes.Remove(scene);
        this.RaisePropertyChanged(nameof(Scenes));
        this.RaisePropertyChanged(nameof(ScenesWithOff));
        this.RaisePropertyChanged(nameof(NonMultiScenes));
        this.RaisePropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// Enleve toutes les scenes
    /// </summary>
    internal void ClearScenes()
    {
        Scene scene = null;
        // gpm must reach every scene before Clear. The list cannot change while it is being
        // enumerated.
        foreach (Scene sceneIterator in scenes)
        {
            scene = sceneIterator;
            scene.gpm();
        }
        scenes.Clear();
        this.RaisePropertyChanged(nameof(Scenes));
        this.RaisePropertyChanged(nameof(ScenesWithOff));
        this.RaisePropertyChanged(nameof(NonMultiScenes));
        this.RaisePropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// Custom <see cref="Clone"/> method. Doesn't implement <see cref="ICloneable"/> interface in order to return an <see cref="SceneBank"/>
    /// instead of object.
    /// </summary>
    public SceneBank Clone()
    {
        SceneBank DTOSceneBank = new SceneBank();
        DTOSceneBank.CopyFrom(this);

        return DTOSceneBank;
    }

    /// <summary>
    /// Copies <paramref name="bank"/> values into this.
    /// </summary>
    public void CopyFrom(SceneBank bank)
    {
        // Scenes currently held go through ClearScenes, so gpm runs on each of them before the
        // copy.
        ClearScenes();

        // This is assigned to the field, so no Name notification is raised.
        name = bank.name;
        foreach (Scene DTOSceneChild in bank.scenes)
        {
            // Each scene is copied through gpl and re-parented to this bank. The source bank's
            // scenes keep their own Bank.
            Scene DTOStoneClone = DTOSceneChild.gpl();
            DTOStoneClone.Bank = this;
            scenes.Add(DTOStoneClone);
        }

        this.RaisePropertyChanged(nameof(Scenes));
        this.RaisePropertyChanged(nameof(ScenesWithOff));
        this.RaisePropertyChanged(nameof(NonMultiScenes));
        this.RaisePropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// Returns index of <paramref name="scene"/> in this <see cref="SceneBank"/>.
    /// </summary>
    public int IndexOfScene(Scene scene)
    {
        return scenes.IndexOf(scene);
    }

    /// <summary>
    /// Returns the index of the scene with provided name in this scene bank.
    /// </summary>
    public int IndexOfSceneName(string sceneName)
    {
        // Returns the first match, or -1 when there is none. The comparison is exact and
        // case-sensitive.
        for (int i = 0; i < Scenes.Count; i++)
        {
            if (scenes[i].Name == sceneName)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns true if a scene with provided name exists in this scene bank.
    /// </summary>
    public bool HasSceneNamed(string sceneName)
    {
        return IndexOfSceneName(sceneName) != -1;
    }

}
