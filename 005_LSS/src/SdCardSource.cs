/*
 * Keeps an ordered list of SD card export settings as a named module. Load and Save map each card
 * to one SDCard XML element, Copy duplicates another source's cards, and the lookups turn a file
 * into a card index and file index pair and back again. AddCard, InsertCard and RemoveCardAt raise
 * a change of SDCards, and every alias below forwards to AddCard or SaveCardsTo.
 */
global using SDCardStore = SdCardSource;
using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class SdCardSource : ReactiveObject, IModule
{
	private AvaloniaList<ExportSettings> sdCards = new AvaloniaList<ExportSettings>();

	public string Name => "SDCards";

	/// <summary>
	/// Reads index 0 of the list, so it throws when no card exists.
	/// </summary>
	public ExportSettings FirstCard => sdCards[0];

	public IAvaloniaReadOnlyList<ExportSettings> SDCards => sdCards;

	public void Init()
	{
	}

	public void CloseSoftware()
	{
	}

	public void Preclear()
	{
	}

	public void Clear()
	{
		sdCards.Clear();
	}

	public void Copy(IModule module)
	{
		// Replaces the current cards rather than adding to them. The module must be an
		// SdCardSource, because the as cast gives null for any other type.
		Clear();
		SdCardSource source = module as SdCardSource;
		foreach (ExportSettings sDCard in source.SDCards)
		{
			sdCards.Add(sDCard.Duplicate());
		}
	}

	public void Save(XmlSaveFile xml, XmlElement parent)
	{
		foreach (ExportSettings sDCard in sdCards)
		{
			// Writes one SDCard element per card, in list order, and the card fills in the element
			// itself.
			XmlElement xml2 = xml.XmlDoc.CreateElement("SDCard");
			sDCard.SaveXml(xml, xml2);
			parent.AppendChild(xml2);
		}
	}

	public void Load(XmlLoadFile xml, XmlNode node)
	{
		Clear();
		// Children with other names are skipped, and a card whose LoadXml returns false is not
		// added.
		foreach (XmlNode childNode in node.ChildNodes)
		{
			if (childNode.Name == "SDCard")
			{
				ExportSettings card = new ExportSettings();
				if (card.LoadXml(xml, childNode))
				{
					sdCards.Add(card);
				}
			}
		}
	}

	public void SaveCardsTo(NetMappingManager mappingManager)
	{
		foreach (ExportSettings sDCard in sdCards)
		{
			// Each card syncs its devices into the mapping manager, in list order.
			sDCard.SyncDevicesToMapping(mappingManager);
		}
	}

	public void AddCard(ExportSettings card)
	{
		sdCards.Add(card);
		this.RaisePropertyChanged("SDCards");
	}

	// Names the callers use for AddCard and SaveCardsTo.
	public void AddSDCard(ExportSettings card) => AddCard(card);
	public void Add(ExportSettings card) => AddCard(card);
	public void SetMapping(NetMappingManager mappingManager) => SaveCardsTo(mappingManager);
	public void CloneStripsFromDcards(NetMappingManager mappingManager) => SaveCardsTo(mappingManager);
	public void add(ExportSettings card) => AddCard(card);
	// The short names of WorkspaceLoader.2 (gjn, gjm, where WorkspaceLoader has AddSDCard and
	// SetMapping) and MainWindow (iag).
	public void gjn(ExportSettings card) => AddCard(card);
	public void iag(ExportSettings card) => AddCard(card);
	public void gjm(NetMappingManager mappingManager) => SaveCardsTo(mappingManager);

	public void InsertCard(int index, ExportSettings item)
	{
		sdCards.Insert(index, item);
		this.RaisePropertyChanged("SDCards");
	}

	public void RemoveCardAt(int index)
	{
		sdCards.RemoveAt(index);
		this.RaisePropertyChanged("SDCards");
	}

	public SdFileLocation FindFile(SdCardFileEntry file)
	{
		for (int i = 0; i < sdCards.Count; i++)
		{
			ExportSettings card = sdCards[i];
			// Compares with ==, and the first card holding the file wins. For example, a file that
			// is third on the second card gives SdFileLocation(1, 2).
			int num = Array.FindIndex(card.Files, (SdCardFileEntry p) => p == file);
			if (num != -1)
			{
				return new SdFileLocation(i, num);
			}
		}
		return SdFileLocation.Empty;
	}

	public SdCardFileEntry GetFile(SdFileLocation location)
	{
		// Both indices are bounds-checked, and a location outside either range gives null. Indices
		// shift after InsertCard or RemoveCardAt, so an older location can point to a different
		// card's file.
		if (location.SDCardIndex < 0 || sdCards.Count <= location.SDCardIndex)
		{
			return null;
		}
		ExportSettings card = sdCards[location.SDCardIndex];
		if (location.FileIndex < 0 || card.Files.Length <= location.FileIndex)
		{
			return null;
		}
		return card.Files[location.FileIndex];
	}
}
