/*
 * A plain data holder for one menu entry: its header text, child entries that form a menu tree,
 * and enabled, checkable and checked flags. The properties raise no change notification. Both
 * constructors start with an empty child list and all flags false, so a new item stays disabled
 * until IsEnabled is set.
 */
using System.Collections.Generic;

namespace LSS.GUI;

public class MenuItemViewModel
{
	private string header;

	private IList<MenuItemViewModel> items;

	private bool isEnabled;

	private bool isCheckable;

	private bool isChecked;

	public MenuItemViewModel()
	{
		Header = "";

		Items = new List<MenuItemViewModel>();

		IsEnabled = false;
		IsCheckable = false;
		IsChecked = false;
	}

	public MenuItemViewModel(string header)
	{
		Header = header;

		Items = new List<MenuItemViewModel>();

		IsEnabled = false;
		IsCheckable = false;
		IsChecked = false;
	}

	public string Header
	{
		get => header;
		set => header = value;
	}

	public IList<MenuItemViewModel> Items
	{
		get => items;
		set => items = value;
	}

	public bool IsEnabled
	{
		get => isEnabled;
		set => isEnabled = value;
	}

	public bool IsCheckable
	{
		get => isCheckable;
		set => isCheckable = value;
	}

	public bool IsChecked
	{
		get => isChecked;
		set => isChecked = value;
	}
}
