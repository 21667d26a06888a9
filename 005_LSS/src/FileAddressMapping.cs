/*
 * Undoable edit command that points one file on the first SD card at a scene address or a show
 * index. Execute and InvExecute each duplicate the file at FileIndex, set its scene address and
 * show index, and write the duplicate back with SetFile. Execute uses the new values and
 * InvExecute the remembered originals. RememberOrigValue must therefore run before InvExecute can
 * restore anything. Save writes FileIndex, SceneAddress and ShowIndex as child elements, and Load
 * reads them back.
 */
global using SetSdCardFileAction = FileAddressMapping;
using FenbeRa.Xml;

using ReactiveUI;

/// <summary>
/// Set SD card file
/// </summary>
public sealed class FileAddressMapping : IEditCommand
{
    /// <summary>
    /// Starts at -1, and Clear sets it back to -1; every card access indexes Files with this value.
    /// </summary>
    private int FileIndex = -1;
    private SceneAddress SceneAddr = SceneAddress.Unset;
    private int ShowIndex = -1;
    /// <summary>
    /// The original scene address and show index are filled by RememberOrigValue or CopyOrigValue
    /// and used only by InvExecute.
    /// </summary>
    private SceneAddress OriginalSceneAddr = SceneAddress.Unset;
    private int OriginalShowIndex = -1;

    #region Properties

    public override string TypeName => "SetSDCardFile";

    public override string DisplayName => "Set SD card file";

    public override ActionKind ActionType => ActionKind.Edit;

    public int SDCardFileIndex
    {
        get => FileIndex;
        // Both notifications fire because the one-based property is derived from the same field.
        set
        {
            if (FileIndex == value)
            {
                return;
            }
            FileIndex = value;
            this.RaisePropertyChanged(nameof(SDCardFileIndex));
            this.RaisePropertyChanged(nameof(SDCardFileIndexPlusOne));
        }
    }

    /// <summary>
    /// One-based form of the index: 0 reads as 1, and the unset value -1 reads as 0.
    /// </summary>
    public int SDCardFileIndexPlusOne => FileIndex + 1;

    #endregion

    #region Construction

    public FileAddressMapping()
    {
        // Only this constructor turns off IncludeInStatistics; the other two leave it at the base
        // default.
        IncludeInStatistics = false;
    }

    /// <summary>
    /// Sets the scene address only, so ShowIndex stays -1.
    /// </summary>
    public FileAddressMapping(int fileIndex, SceneAddress sceneAddr)
    {
        FileIndex = fileIndex;
        SceneAddr = sceneAddr;
    }

    /// <summary>
    /// Sets the show index only, so SceneAddr stays unset.
    /// </summary>
    public FileAddressMapping(int fileIndex, int showIndex)
    {
        FileIndex = fileIndex;
        ShowIndex = showIndex;
    }

    #endregion

    #region Methods

    public override void Clear()
    {
        base.Clear();
        FileIndex = -1;
        ShowIndex = -1;
    }

    public override void Copy(IEditCommand act)
    {
        base.Copy(act);

        FileAddressMapping source = act as FileAddressMapping;

        FileIndex = source.FileIndex;
    }

    public override IEditCommand Clone()
    {
        FileAddressMapping newAction = new FileAddressMapping();

        newAction.Copy(this);

        return newAction;
    }

    /// <summary>
    /// The title comes from the first card's file at FileIndex, and the scene name from the banks
    /// looked up by SceneAddr.
    /// </summary>
    public override string GenerateDescription(ActionContext context)
    {
        SdCard card = context.WESDCards.FirstCard;
        SdCardFile file = card.Files[FileIndex];
        BankCollection banks = context.WEBanks;
        SceneItem scene = banks.GetScene(SceneAddr);

        return "Set " + scene.Name + " to " + file.Title;
    }

    public override void Execute(ActionContext processData)
    {
        SdCard card = processData.WESDCards.FirstCard;
        // The change is made on a duplicate and stored through SetFile, so the file object already
        // on the card is not edited in place.
        SdCardFile file = card.Files[FileIndex].Duplicate();

        file.SceneAddr = SceneAddr;
        file.ShowIndex = ShowIndex;

        card.SetFile(FileIndex, file);
    }

    public override void InvExecute(ActionContext processData)
    {
        SdCard card = processData.WESDCards.FirstCard;
        SdCardFile file = card.Files[FileIndex].Duplicate();

        file.SceneAddr = OriginalSceneAddr;
        file.ShowIndex = OriginalShowIndex;

        card.SetFile(FileIndex, file);
    }

    public override void RememberOrigValue(ActionContext processData)
    {
        // Reads the file as it is now, so this must run before Execute overwrites it.
        SdCard card = processData.WESDCards.FirstCard;
        SdCardFile file = card.Files[FileIndex];

        OriginalSceneAddr = file.SceneAddr;
        OriginalShowIndex = file.ShowIndex;
    }

    /// <summary>
    /// Takes the originals from another command that matches by TypeName, so this command's undo
    /// returns to that command's starting state.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand obj)
    {
        if (!CompareProperty(obj))
        {
            return false;
        }

        FileAddressMapping act = (FileAddressMapping)obj;

        OriginalSceneAddr = act.OriginalSceneAddr;
        OriginalShowIndex = act.OriginalShowIndex;

        return true;
    }

    public override bool CompareProperty(IEditCommand obj)
    {
        // Matching uses TypeName only, so any instance of this command matches, whatever its file
        // index.
        return obj.TypeName == TypeName;
    }

    public override void Save(XmlSaveFile file, System.Xml.XmlElement dataIe)
    {
        XmlUtils.AppendElement(file.XmlDoc, dataIe, "FileIndex", FileIndex.ToString());

        System.Xml.XmlElement sceneIe = file.XmlDoc.CreateElement("SceneAddress");
        SceneAddr.Save(file, sceneIe);
        dataIe.AppendChild(sceneIe);

        XmlUtils.AppendElement(file.XmlDoc, dataIe, "ShowIndex", ShowIndex.ToString());
    }

    public override bool Load(XmlLoadFile file, System.Xml.XmlNode rootIe)
    {
        // Each recognised child element adds one to the count, and Load reports success only when
        // the count is exactly two.
        int loaded = 0;

        foreach (System.Xml.XmlNode ie in rootIe.ChildNodes)
        {
            // Integer values are accepted from -1 up to int.MaxValue.
            if (XmlUtils.TryToLoadInt(ie, "FileIndex", -1, int.MaxValue, ref FileIndex))
            {
                loaded++;
                continue;
            }

            if (ie.Name == "SceneAddress" && SceneAddr.Load(file, ie))
            {
                loaded++;
            }
            else if (XmlUtils.TryToLoadInt(ie, "ShowIndex", -1, int.MaxValue, ref ShowIndex))
            {
                loaded++;
            }
        }

        return loaded == 2;
    }

    #endregion
}
