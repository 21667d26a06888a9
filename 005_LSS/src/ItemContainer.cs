/*
 * `ItemContainer` holds a name and a list of `PropertyDefinition` items. `AddItem` sets each
 * item's parent back to this container. `Reset`, `ResetAll` and `DisposeItems` call `Initialize`
 * on every item and empty the list, and only `ResetAll` also blanks the name.
 */
global using ItemCollection2 = ItemContainer;
using System.Collections.Generic;

public sealed class ItemContainer
{
	private readonly List<PropertyDefinition> _items = new List<PropertyDefinition>();
	private string _name;

	public ItemContainer(string name)
	{
		_name = name;
	}

	public void Reset()
	{
		ResetCore();
	}

	private void ResetCore()
	{
		ResetAll();
	}

	public void DisposeItems()
	{
		// `Initialize` runs on every item before the list is emptied, while the items can still be
		// reached; the name is left as it was.
		foreach (PropertyDefinition item in _items)
			item.Initialize();
		_items.Clear();
	}

	public void ResetAll()
	{
		DisposeItems();
		_name = "";
	}

	public void AddItem(PropertyDefinition item)
	{
		_items.Add(item);
		item.SetParent(this);
	}

	public List<PropertyDefinition> GetItems()
	{
		// Returns the live list, not a copy, so callers' changes affect the container directly.
		return _items;
	}

	// Names the ItemCollection2 callers use (joined from src/LSS/ItemCollection2.cs).
	public List<PropertyDefinition> GetEntries() => GetItems();
	public void ClearEntries() => DisposeItems();
}
