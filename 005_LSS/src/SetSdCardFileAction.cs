/*
 * Undoable assignment of an SD card file, by its index on the first SD card, to either a scene
 * address or a show index. Each constructor sets one target and marks the other as unset,
 * SceneKey.Unset or -1. Execute and InvExecute write a duplicate of the file entry back into its
 * slot with the new or the remembered targets. RememberOrigValue must therefore run before Execute
 * for undo to restore the previous values. The command also saves and loads its targets as XML
 * elements.
 */
using FenbeRa.Xml;
using System.Xml;
using LSS.GUI.NewDesign.SDCards;
using LSS.GUI.SDCards;
using LSS.GUI.NewDesign.Shell;
using ReactiveUI;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SetSdCardFileAction : CommandBase2
{
    /// <summary>
    /// -1 means no file has been chosen.
    /// </summary>
    private int _sdCardFileIndex = -1;
    private SceneKey _sceneAddress = SceneKey.Unset;
    private int _showIndex = -1;

    public SetSdCardFileAction()
    {
        IncludeInStatistics = false;
    }

    public SetSdCardFileAction(int sdCardFileIndex, SceneKey sceneAddress)
    {
        _showIndex = -1;
        
        _sdCardFileIndex = sdCardFileIndex;
        _sceneAddress = sceneAddress;
    }

    public SetSdCardFileAction(int sdCardFileIndex, int showIndex)
    {
        _sceneAddress = SceneKey.Unset;
        
        _sdCardFileIndex = sdCardFileIndex;
        _showIndex = showIndex;
    }

    public override string TypeName => "SetSDCardFile"; // never localize this
    public override string DisplayName => "Set SD card file";
    public override ActionKind ActionType => ActionKind.Edit;
    
    /// <summary>
    /// Setting a different value raises change notifications for both this property and
    /// SDCardFileIndexPlusOne; setting the same value raises none.
    /// </summary>
    public int SDCardFileIndex
    {
        get
        {
            return _sdCardFileIndex;
        }
        set
        {
            if(_sdCardFileIndex == value)
                return;

            _sdCardFileIndex = value;
            
            this.RaisePropertyChanged(nameof(SDCardFileIndex));
            this.RaisePropertyChanged(nameof(SDCardFileIndexPlusOne));
        }
    }
    
    /// <summary>
    /// One-based display value: index 0 shows as 1, and the unset -1 shows as 0.
    /// </summary>
    public int SDCardFileIndexPlusOne
    {
        get
        {
            return _sdCardFileIndex + 1;
        }
    }

    /// <summary>
    /// Resets the file index and the show index to -1.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        _sdCardFileIndex = -1;
        _showIndex = -1;
    }

    public override void Copy(CommandBase2 cmd)
    {
        base.Copy(cmd);
        var other = cmd as SetSdCardFileAction;
        
        _sdCardFileIndex = other._sdCardFileIndex;
        _sceneAddress = other._sceneAddress;
        _showIndex = other._showIndex;
    }

    public override CommandBase2 Clone()
    {
        var sc = new SetSdCardFileAction();
        sc.Copy(this);

        return sc;
    }

    public override string GenerateDescription(MainViewModel context)
    {
        var sdCard = context.WESDCards.FirstCard;
        var file = sdCard.Files[_sdCardFileIndex];
        
        var banks = context.WEBanks;

        var slot = banks.GetScene(_sceneAddress);

        return "Set " + slot.Name + " to " + file.Title;
    }

    public override void Execute(MainViewModel context)
    {
        var sdCard = context.WESDCards.FirstCard;
        // A duplicate of the entry is changed and then stored through SetFileSlot; the entry in
        // the list is not edited in place.
        var file = sdCard.Files[_sdCardFileIndex].Duplicate();

        file.SceneAddr = _sceneAddress;
        file.ShowIndex = _showIndex;
        
        sdCard.SetFileSlot(_sdCardFileIndex, file);
    }

    /// <summary>
    /// Restores the targets captured by RememberOrigValue or CopyOrigValue; if neither ran, they
    /// are SceneKey.Unset and -1.
    /// </summary>
    public override void InvExecute(MainViewModel context)
    {
        var sdCard = context.WESDCards.FirstCard;
        var file = sdCard.Files[_sdCardFileIndex].Duplicate();

        file.SceneAddr = _oldSceneAddress;
        file.ShowIndex = _oldShowIndex;
        
        sdCard.SetFileSlot(_sdCardFileIndex, file);
    }

    /// <summary>
    /// The file's targets from before Execute, filled by RememberOrigValue or CopyOrigValue.
    /// </summary>
    private SceneKey _oldSceneAddress = SceneKey.Unset;
    private int _oldShowIndex = -1;
    
    /// <summary>
    /// Reads the current targets of the file at _sdCardFileIndex, so it has to run while the file
    /// still holds its previous values.
    /// </summary>
    public override void RememberOrigValue(MainViewModel context)
    {
        var sdCard = context.WESDCards.FirstCard;
        var file = sdCard.Files[_sdCardFileIndex];
        
        _oldSceneAddress = file.SceneAddr;
        _oldShowIndex = file.ShowIndex;
    }

    /// <summary>
    /// Takes the remembered originals from another command with the same TypeName and returns true;
    /// otherwise it changes nothing and returns false.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 cmd)
    {
        if (!CompareProperty(cmd))
            return false;

        var sla = (SetSdCardFileAction) cmd;

        _oldSceneAddress = sla._oldSceneAddress;
        _oldShowIndex = sla._oldShowIndex;

        return true;
    }

    public override bool CompareProperty(CommandBase2 se)
    {
        return (se.TypeName == TypeName);
    }

    /// <summary>
    /// Writes FileIndex, then a nested SceneAddress element filled by SceneKey.Save, then
    /// ShowIndex.
    /// </summary>
    public override void Save(XmlSaveFile file, XmlElement node)
    {
        XmlUtils.AppendElement(file.XmlDoc, node, "FileIndex", _sdCardFileIndex.ToString());

        var elemSceneAddr = file.XmlDoc.CreateElement("SceneAddress");
        _sceneAddress.Save(file, elemSceneAddr);
        node.AppendChild(elemSceneAddr);
        
        XmlUtils.AppendElement(file.XmlDoc, node, "ShowIndex", _showIndex.ToString());
    }

    /// <summary>
    /// Tries each child as FileIndex, then SceneAddress, then ShowIndex; the integer fields are
    /// read with limits -1 and int.MaxValue, and children with other names are ignored.
    /// </summary>
    public override bool Load(XmlLoadFile file, XmlNode node)
    {
        int numSuccess = 0;
        XmlNode child = null;
        foreach (XmlNode n in node.ChildNodes)
        {
            child = n;

            if (XmlUtils.TryToLoadInt(child, "FileIndex", -1, int.MaxValue, ref _sdCardFileIndex))
                numSuccess++;
            else if (child.Name == "SceneAddress" && _sceneAddress.Load(file, child))
                numSuccess++;
            else if (XmlUtils.TryToLoadInt(child, "ShowIndex", -1, int.MaxValue, ref _showIndex))
                numSuccess++;
        }

        return (numSuccess == 2);
    }
}
