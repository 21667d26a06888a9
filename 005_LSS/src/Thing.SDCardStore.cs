using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using MathUtils = FenbeRa.Mathematics.MathUtils;

public sealed class SDCardStore : ReactiveObject, IModule
{
    public string Name => "SDCards";
    
    public SDCardStore()
    {
    }
    
    /// <summary>
    /// This throws when no cards are loaded, so check SDCards.Count first.
    /// </summary>
    public SdCard FirstCard => mSDCards[0];
    public IAvaloniaReadOnlyList<SdCard> SDCards => mSDCards;
    AvaloniaList<SdCard> mSDCards = new AvaloniaList<SdCard>();
    
    public void Init(){}
    public void CloseSoftware(){}
    public void Preclear(){}
    public void Clear() => mSDCards.Clear();
    /// <summary>
    /// a_newObj must be an SDCardStore. Each card is cloned, so the two stores never share card
    /// objects.
    /// </summary>
    public void Copy(IModule a_newObj)
    {
        Clear();
        SDCardStore manager = a_newObj as SDCardStore;
        foreach (var sd in manager.SDCards)
            mSDCards.Add(sd.Clone());
    }

    public void Save(XmlSaveFile a_saveFile, XmlElement a_element)
    {
        foreach (var sd in mSDCards)
        {
            XmlElement sdElement = a_saveFile.XmlDoc.CreateElement("SDCard");
            sd.SaveXml(a_saveFile, sdElement);
            a_element.AppendChild(sdElement);
        }
    }

    public void Load(XmlLoadFile a_loadFile, XmlNode a_parent)
    {
        // Old cards are dropped first, so input with no valid SDCard elements leaves the store
        // empty. Cards whose LoadXml fails are skipped, so indexes can shift.
        Clear();
        foreach (XmlNode child in a_parent.ChildNodes)
        {
            if (child.Name != "SDCard")
                continue;
            SdCard sd = new SdCard();
            if (sd.LoadXml(a_loadFile, child))
                mSDCards.Add(sd);
        }
    }
    
    public void ProcessEachCard(MappingContext a_context)
    {
        foreach (SdCard sd in mSDCards)
            sd.SyncDevices(a_context);
    }

    /// <summary>
    /// This is raised on top of the list's own change events so bindings on SDCards refresh.
    /// </summary>
    public void AddCard(SdCard newCard)
    {
        mSDCards.Add(newCard);
        this.RaisePropertyChanged(nameof(SDCards));
    }
    
    public void InsertCard(int i, SdCard newCard)
    {
        mSDCards.Insert(i, newCard);
        this.RaisePropertyChanged(nameof(SDCards));
    }

    public void RemoveCardAt(int i)
    {
        mSDCards.RemoveAt(i);
        this.RaisePropertyChanged(nameof(SDCards));
    }

    /// <summary>
    /// Cards are scanned in order, then files within each card, and the first match is returned.
    /// FileDragItem.Unset is returned when there is none. GetFile reverses this mapping.
    /// </summary>
    public FileDragItem FindFileLocation(SdCardFile content)
    {
        for (int sdIndex = 0; sdIndex < mSDCards.Count; sdIndex++)
        {
            SdCard sd = mSDCards[sdIndex];
            int foundIndex = Array.FindIndex(sd.Files, (file) => file == content);
            if (foundIndex != -1) return new FileDragItem(sdIndex, foundIndex);
        }
        return FileDragItem.Unset;
    }

    public SdCardFile GetFile(FileDragItem path)
    {
        // Out-of-range indexes return null instead of throwing.
        if (path.SDCardIndex < 0 || mSDCards.Count <= path.SDCardIndex)
            return null;
        var sd = mSDCards[path.SDCardIndex];
        if (path.FileIndex < 0 || sd.Files.Length <= path.FileIndex)
            return null;
        return sd.Files[path.FileIndex];;
    }

}
