/*
 * Represents one file slot of an SdCard that points either at a scene, by SceneAddress, or at a
 * show, by index. SceneAddress.Empty and -1 mean unset. The scene, show, title and preview are
 * looked up through ApplicationController's context on each read rather than stored, so the
 * setters raise changes for all of them. SaveXml and LoadXml persist both values as child
 * elements.
 */
using ReactiveUI;
using System;
using FenbeRa.Xml;
using System.Xml;
using Avalonia.Media.Imaging;
// ReSharper disable BuiltInTypeReferenceStyle

public sealed class SdCardFile : ReactiveObject
{
    private SdCard _sceneDefinition;
    private SceneAddress _sceneAdress = SceneAddress.Empty;
    private int _showIndex = -1;

    public SdCardFile() { }

    /// <summary>
    /// Position in the parent card's Files array, or -1 if absent. ParentSDCard must be set before
    /// this or FileTitle is read.
    /// </summary>
    public int Index => Array.IndexOf(ParentSDCard.Files, this);

    public SdCard ParentSDCard
    {
        get => _sceneDefinition;
        set => _sceneDefinition = value;
    }

    public SceneAddress SceneAddr
    {
        get => _sceneAdress;
        set
        {
            if (_sceneAdress == value)
                return;

            _sceneAdress = value;
            this.RaisePropertyChanged(nameof(SceneAddr));
            this.RaisePropertyChanged(nameof(Scene));
            this.RaisePropertyChanged(nameof(PreviewImageSource));
            this.RaisePropertyChanged(nameof(Title));
            this.RaisePropertyChanged(nameof(IsEmpty));
            this.RaisePropertyChanged(nameof(IsNotEmpty));

        }
    }

    public int ShowIndex
    {
        get => _showIndex;
        set
        {
            if (_showIndex == value)
                return;

            _showIndex = value;
            this.RaisePropertyChanged(nameof(ShowIndex));
            this.RaisePropertyChanged(nameof(Show));
            this.RaisePropertyChanged(nameof(PreviewImageSource));
            this.RaisePropertyChanged(nameof(Title));
            this.RaisePropertyChanged(nameof(IsEmpty));
            this.RaisePropertyChanged(nameof(IsNotEmpty));

        }
    }

    /// <summary>
    /// True only when neither a scene nor a show is assigned.
    /// </summary>
    public bool IsEmpty => _sceneAdress == SceneAddress.Empty && _showIndex == -1;

    public bool IsNotEmpty => !IsEmpty;

    public SceneItem Scene => ApplicationController.GetInstance().Context.WEBanks.GetScene(_sceneAdress);

    public Show Show => ApplicationController.GetInstance().Context.WEShows.GetShow(_showIndex);

    /// <summary>
    /// A resolved scene takes precedence over a show; a missing name or an unresolved target yields
    /// "".
    /// </summary>
    public string Title
    {
        get
        {
            var scene = Scene;
            if (scene != null)
                return scene.Name ?? "";

            var show = Show;
            if (show != null)
                return show.Name ?? "";

            return "";
        }
    }

    /// <summary>
    /// One-based for display, so Index 0 gives "File 1".
    /// </summary>
    public string FileTitle => $"File {Index + 1}";

    /// <summary>
    /// Looks up only the values that are set, scene first, and returns null when nothing resolves.
    /// </summary>
    public Bitmap? PreviewImageSource
    {
        get
        {
            if (_sceneAdress != SceneAddress.Empty)
            {
                var scene = ApplicationController.GetInstance().Context.WEBanks.GetScene(_sceneAdress);
                if(scene != null)
                    return scene.PreviewImageSource;
            }

            if (_showIndex != -1)
            {
                var show = ApplicationController.GetInstance().Context.WEShows.GetShow(_showIndex);
                if(show != null)
                    return show.PreviewImageSource;
            }

            return null;
        }
    }

    /// <summary>
    /// Makes shallow copy.
    /// </summary>
    /// <returns></returns>
    public SdCardFile Duplicate()
    {
        // Copies the scene address and show index but not ParentSDCard.
        SdCardFile f = new SdCardFile();
        f.CopyFrom(this);
        return f;
    }
    
    /// <summary>
    /// Writes the fields directly, so no change notifications are raised.
    /// </summary>
    public void CopyFrom(SdCardFile value)
    {
        _sceneAdress = value._sceneAdress;
        _showIndex = value._showIndex;   
    }

    public void Reset()
    {
        _sceneAdress.Clear();
        _showIndex = -1;
    }

    public void SaveXml(XmlSaveFile saveFile, XmlElement element)
    {
        var eItem = saveFile.XmlDoc.CreateElement("SceneAddress");
        _sceneAdress.Save(saveFile, eItem);
        element.AppendChild(eItem);

        XmlUtils.AppendElement(saveFile.XmlDoc, element, "ShowIndex", _showIndex.ToString());
    }

    public void LoadXml(XmlLoadFile loadFile, XmlNode element)
    {
        XmlNode? child = null;
        // Resetting first means an element without SceneAddress or ShowIndex leaves that value
        // unset instead of keeping the old one.
        Reset();
        foreach (XmlNode xnode in element.ChildNodes)
        {
            child = xnode;
            if (child.Name == "SceneAddress")
                _sceneAdress.Load(loadFile, child);

            // Called for every child, with the full int range as bounds.
            XmlUtils.TryToLoadInt(child, "ShowIndex", int.MinValue, int.MaxValue, ref _showIndex);
        }
    }
}
