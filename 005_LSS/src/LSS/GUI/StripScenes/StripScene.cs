using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using FenbeRa.Xml;
using LSS.Data.Scenes.StripScene;

namespace LSS.GUI.StripScenes;

/// <summary>
/// The strip animations that a .ptscene file holds: a strip scene of their own (LedStripScene),
/// each animation keyed by the id of its strip, written as that scene's XML.
/// </summary>
public sealed class StripScene
{
    public static readonly AddingFilter AddingFilter = new();

    private readonly LedStripScene scene;

    public StripScene(AntiWatchIgnoreObj? antiWoof = null)
        : this(new LedStripScene())
    {
    }

    internal StripScene(LedStripScene scene)
    {
        this.scene = scene;
    }

    public int Index { get; private set; }

    public IReadOnlyList<StripAnimation> Animations => scene.Animations;

    public void SetIndex(int index)
    {
        Index = index;
    }

    public void AddAnimation(StripAnimation animation)
    {
        scene.Animations.Add(animation);
    }

    /// <summary>
    /// Holds the animation list for the caller until Unlock, so it is read whole.
    /// </summary>
    public void LockAsRoot()
    {
        Monitor.Enter(scene.Animations);
    }

    public void Unlock()
    {
        Monitor.Exit(scene.Animations);
    }

    public StripSceneSerializeModel GetSerializeModel(AntiWatchIgnoreObj antiWoof)
    {
        return new StripSceneSerializeModel(scene);
    }
}

/// <summary>
/// A strip scene ready to be written: Serialize gives the text of a .ptscene file.
/// </summary>
public sealed class StripSceneSerializeModel
{
    public const string RootName = "PTScene";

    private readonly LedStripScene scene;

    public StripSceneSerializeModel(LedStripScene scene)
    {
        this.scene = scene;
    }

    public string Serialize()
    {
        var doc = new XmlDocument();
        var root = doc.CreateElement(RootName);
        doc.AppendChild(root);
        scene.Save(new XmlSaveFile(doc, ""), root);
        return doc.OuterXml;
    }
}

/// <summary>
/// Marks a scene built only to be written out, which the workspace does not take in.
/// </summary>
public sealed class AntiWatchIgnoreObj
{
}

/// <summary>
/// Held while objects are built that the workspace must not take in as its own (a scene made only
/// for an export). Nothing in this program takes in new scenes, commands or window contexts as they
/// are made, so holding it changes nothing; it is released when the returned object is disposed.
/// </summary>
public sealed class AddingFilter
{
    public IDisposable Lock()
    {
        return new Release();
    }

    private sealed class Release : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

public static class StripAnimationsWorkspace
{
    public static readonly AddingFilter AddingFilter = new();
}

public static class StripCommand
{
    public static readonly AddingFilter AddingFilter = new();
}

public static class StripSceneEditorWindowContext
{
    public static readonly AddingFilter AddingFilter = new();
}
