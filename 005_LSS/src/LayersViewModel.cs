/*
 * Module that owns two multi-scene layers, foreground and background, and stores them in the
 * project XML. Save writes each layer under its own child element. Load finds those elements by
 * name, loads each one found and starts it playing. Clear stops each layer before clearing it, and
 * Copy clears this module and then copies both layers from another.
 */
global using LayersScene = LayersViewModel;
using System;
using LSS.Data;
using LSS.Data.Scenes.MultiScenes;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class LayersViewModel : ReactiveObject,
    IModule
{
    MultiScene _foreground = new MultiScene();
    MultiScene _background = new MultiScene();

    public LayersViewModel()
    {

    }

    public String Name
    {
        get { return "Layers"; }
    }

    public MultiScene Foreground
    {
        get { return this._foreground; }
    }

    public MultiScene Background
    {
        get { return this._background; }
    }

    public void Init()
    {
    }

    public void CloseSoftware()
    {
    }

    public void Save(XmlSaveFile file, System.Xml.XmlElement node)
    {
        var foreground = file.XmlDoc.CreateElement("Foreground");
        this._foreground.Save(file, foreground);
        node.AppendChild(foreground);

        var background = file.XmlDoc.CreateElement("Background");
        this._background.Save(file, background);
        node.AppendChild(background);
    }

    /// <summary>
    /// A missing element leaves that layer as it was and does not restart it; an element that
    /// appears twice is loaded and played twice.
    /// </summary>
    public void Load(XmlLoadFile file, System.Xml.XmlNode node)
    {
        foreach (System.Xml.XmlNode nChild in node.ChildNodes)
        {
            if (nChild.Name == "Foreground")
            {
                this._foreground.Load(file, nChild);
                this._foreground.Play();
            }

            if (nChild.Name == "Background")
            {
                this._background.Load(file, nChild);
                this._background.Play();
            }
        }
    }

    public void Preclear()
    {
    }

    public void Clear()
    {
        this._foreground.Stop();
        this._foreground.Clear();
        this._background.Stop();
        _background.Clear();
    }

    public void Copy(IModule grp)
    {
        this.Clear();

        // grp must be a LayersViewModel; otherwise m is null and the copy throws
        // NullReferenceException.
        var m = grp as LayersViewModel;

        Foreground.Copy(m.Foreground);
        this.Background.Copy(m.Background);
    }
}
