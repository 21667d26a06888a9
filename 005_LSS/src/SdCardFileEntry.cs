/*
 * One file slot of an SD card export, pointing either at a scene by address or at a show by index.
 * When both are unset the slot is empty. Title and preview image are looked up live from the
 * application's current banks and shows, so changing either reference raises notifications for
 * every property derived from it. Reading XML clears the slot first, so an absent element leaves
 * that reference unset. Duplicate and CopyFrom copy only the two references, not the parent export
 * settings.
 */
global using SdCardFile = SdCardFileEntry;
using System;
using System.Xml;
using Avalonia.Media.Imaging;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class SdCardFileEntry : ReactiveObject
{
    #region Constants and fields

    private ExportSettings parentSdCard;
    private SceneKey sceneAddress = SceneKey.Unset;
    private int showIndex = -1;

    #endregion

    #region Public Properties

    /// <summary>
    /// The entry's position in its parent's Files array, found with Array.IndexOf. It is -1 when
    /// the entry is not in the array. ParentSDCard must be set before this is read.
    /// </summary>
    public int Index => Array.IndexOf(parentSdCard.Files, this);

    public ExportSettings ParentSDCard
    {
        get => parentSdCard;
        set => parentSdCard = value;
    }

    public SceneKey SceneAddr
    {
        get => sceneAddress;
        set
        {
            // An equal value returns before any notification is raised.
            if (sceneAddress == value)
                return;

            sceneAddress = value;
            this.RaisePropertyChanged(nameof(SceneAddr));
            // Scene, PreviewImageSource, Title and IsEmpty all depend on sceneAddress, so they are
            // announced together with SceneAddr.
            this.RaisePropertyChanged(nameof(Scene));
            this.RaisePropertyChanged(nameof(PreviewImageSource));
            this.RaisePropertyChanged(nameof(Title));
            this.RaisePropertyChanged(nameof(IsEmpty));
            this.RaisePropertyChanged(nameof(IsNotEmpty));
        }
    }

    public int ShowIndex
    {
        get => showIndex;
        set
        {
            if (showIndex == value)
                return;

            showIndex = value;
            this.RaisePropertyChanged(nameof(ShowIndex));
            this.RaisePropertyChanged(nameof(Show));
            this.RaisePropertyChanged(nameof(PreviewImageSource));
            this.RaisePropertyChanged(nameof(Title));
            this.RaisePropertyChanged(nameof(IsEmpty));
            this.RaisePropertyChanged(nameof(IsNotEmpty));
        }
    }

    /// <summary>
    /// A slot with either reference set counts as not empty.
    /// </summary>
    public bool IsEmpty => SceneAddr == SceneKey.Unset && showIndex == -1;

    public bool IsNotEmpty => !IsEmpty;

    public Scene Scene => ApplicationHost.GetInstance().Context.WEBanks.GetScene(sceneAddress);

    public ScenePreview Show => ApplicationHost.GetInstance().Context.WEShows.GetShow(showIndex);

    public string Title
    {
        get
        {
            // The scene takes priority. When the address resolves, the show is not consulted even
            // if an index is set.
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
    /// The label is one-based: index 0 shows as "File 1", and an entry missing from its parent's
    /// array shows as "File 0".
    /// </summary>
    public string FileTitle => $"File {Index + 1}";

    public Bitmap? PreviewImageSource
    {
        get
        {
            // The same priority as Title. The show is tried when the address is unset or its
            // lookup returns null.
            if (sceneAddress != SceneKey.Unset)
            {
                var scene = ApplicationHost.GetInstance().Context.WEBanks.GetScene(sceneAddress);
                if (scene != null)
                    return scene.PreviewImageSource;
            }

            if (showIndex != -1)
            {
                var show = ApplicationHost.GetInstance().Context.WEShows.GetShow(showIndex);
                if (show != null)
                    return show.PreviewImageSource;
            }

            return null;
        }
    }

    #endregion

    #region Public Methods

    public SdCardFileEntry Duplicate()
    {
        var copy = new SdCardFileEntry();
        // The copy has no parent, so Index on it needs ParentSDCard set first.
        copy.CopyFrom(this);
        return copy;
    }

    public void CopyFrom(SdCardFileEntry other)
    {
        // Plain field assignment, so no change notifications are raised, unlike through the
        // setters.
        sceneAddress = other.sceneAddress;
        showIndex = other.showIndex;
    }

    public void Clear()
    {
        // The key is reset in place rather than reassigned, and no notifications are raised.
        sceneAddress.Reset();
        showIndex = -1;
    }

    public void WriteXml(XmlSaveFile file, XmlElement parent)
    {
        var sceneAddressEl = file.XmlDoc.CreateElement("SceneAddress");
        sceneAddress.Save(file, sceneAddressEl);
        parent.AppendChild(sceneAddressEl);
        // ShowIndex is written as decimal text, next to the SceneAddress element.
        XmlUtils.AppendElement(file.XmlDoc, parent, "ShowIndex", showIndex.ToString());
    }

    public void ReadXml(XmlLoadFile file, XmlNode node)
    {
        // Clearing first means a reference missing from the XML ends up unset instead of keeping
        // its previous value.
        Clear();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name == "SceneAddress")
                sceneAddress.Load(file, child);

            // The whole int range is accepted, so a saved -1 loads back as unset.
            XmlUtils.TryToLoadInt(child, "ShowIndex", int.MinValue, int.MaxValue, ref showIndex);
        }
    }

    #endregion

    // Names the SdCardFile callers use (joined from src/SdCardFile.cs).
    public void Reset() => Clear();
    public void SaveXml(XmlSaveFile saveFile, XmlElement element) => WriteXml(saveFile, element);
    public void LoadXml(XmlLoadFile loadFile, XmlNode element) => ReadXml(loadFile, element);
}
