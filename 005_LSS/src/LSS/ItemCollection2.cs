/*
 * Holds a named, ordered list of show elements and sets each element's owner when it is added;
 * Reset and ResetAll initialize every entry, empty the list and blank the name.
 */
using System.Collections.Generic;
using FenbeRa.Xml;


namespace LSS;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class ItemCollection2
{
	private List<ShowElement> entries;

	private string name;

	public ItemCollection2(string name)
	{
		Init();
		this.name = name;
	}

	public void Reset()
	{
		ResetInternal();
	}

	private void Init()
	{
		entries = new List<ShowElement>();
	}

	private void ResetInternal()
	{
		ResetAll();
	}

	public void ClearEntries()
	{
		foreach (ShowElement item in entries)
		{
			item.Initialize();
		}
		entries.Clear();
	}

	public void ResetAll()
	{
		ClearEntries();
		name = "";
	}

	public void AddEntry(ShowElement element)
	{
		entries.Add(element);
		element.SetOwner(this);
	}

	public List<ShowElement> GetEntries()
	{
		return entries;
	}
}
