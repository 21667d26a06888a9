/*
 * Wraps two MultiScene instances, a foreground and a background, as a module named "Layers". Save
 * writes them as Foreground and then Background child elements. Load matches children by name,
 * loading each scene and then playing it. Clear stops each scene before clearing it, and Copy
 * clears this module before copying both scenes from another LayersScene.
 */
using LSS.Data.Scenes.MultiScenes;
using FenbeRa.Xml;
using ReactiveUI;
using System.Xml;

public sealed class LayersScene : ReactiveObject, IModule
{
    #region Tracing
    public string Name
    {
        get
        {
            return "Layers";
        }
    }

    #endregion


    #region Scenes


    private MultiScene _foreground = new();
    public MultiScene Foreground => _foreground;

    private MultiScene _background = new();
    public MultiScene Background => _background;

    #endregion

    public void Init() { }
    public void CloseSoftware() { }


    #region save/load
    public void Save(XmlSaveFile parentsaveFile, XmlElement parent)
    {
        XmlElement foreground = parentsaveFile.XmlDoc.CreateElement("Foreground");
        _foreground.Save(parentsaveFile, foreground);
        parent.AppendChild(foreground);


        // The foreground variable is reused here to hold the Background element.
        foreground = parentsaveFile.XmlDoc.CreateElement("Background");
        _background.Save(parentsaveFile, foreground);
        parent.AppendChild(foreground);

    }

    public void Load(XmlLoadFile parentloadFile, XmlNode parent)
    {
        // Nothing is cleared first, so a scene whose element is absent keeps its current content
        // and playback state.
        foreach (XmlNode node in parent.ChildNodes)
        {
            if (node.Name == "Foreground")
            {
                _foreground.Load(parentloadFile, node);
                _foreground.Play();
            }

            if (node.Name == "Background")
            {
                _background.Load(parentloadFile, node);
                _background.Play();
            }
        }
    }
    #endregion


    public void Preclear() { }
    public void Clear()
    {
        _foreground.Stop();
        _foreground.ClearWithoutDeep();
        _background.Stop();
        _background.ClearWithoutDeep();
    }


    public void Copy(IModule origObj)
    {
        LayersScene myorig;
        Clear();
        // origObj must be a LayersScene; Clear above has already stopped and emptied both scenes
        // before they are copied.
        myorig = origObj as LayersScene;

        _foreground.CopyFrom(myorig._foreground);
        _background.CopyFrom(myorig._background);

    }

}
