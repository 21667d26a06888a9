/*
 * A small window that collects an animation name and an animation type. The OK button stays
 * disabled while the name is empty. On OK, it passes both values to the ClickOk subscribers and
 * then closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

using LSS;
using FenbeRa.SystemUtils;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;

namespace LSS.GUI.AnimationLibrary;

public partial class ALNewAnimationDialog : Window
{
	/// <summary>
	/// Subscribers receive the typed name and the text of the selected type entry.
	/// </summary>
	public delegate void ClickOkEventHandler(string name, string type);
	public event ClickOkEventHandler ClickOk;
	public ALNewAnimationDialog()
	{
		ShowInTaskbar = false;
		InitializeComponent();
		nameTextbox.Text = "";
	}

	/// <summary>
	/// Same setup as the parameterless constructor, but the name box starts with the given text.
	/// </summary>
	public ALNewAnimationDialog(string name)
	{
		ShowInTaskbar = false;
		InitializeComponent();
		nameTextbox.Text = name;
	}

	private void nameTextbox_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Reacts only to changes of the Text property; all other property changes on the box are
		// ignored.
		if (!(e.Property.Name != "Text"))
		{
			// The button state is changed while holding the shared write lock from LockManager.
			using (LockManager.Instance.WriteLock())
			{
				okButton.IsEnabled = nameTextbox.Text.Length != 0;
			}
		}
	}

	private void okButton_OnClick(object sender, RoutedEventArgs args)
	{
		var items = animationTypeListbox.SelectedItems;
		ListBoxItem item = (ListBoxItem)items[0];
		// The type is the list item's content turned into a string, so it equals the label shown
		// in the list.
		string selectedType = item.Content.ToString();
		// Subscribers run before Close, while the dialog is still open.
		ClickOk(nameTextbox.Text, selectedType);
		Close();
	}

	private void cancelButton_OnClick(object sender, RoutedEventArgs args)
	{
		Close();
	}
}
