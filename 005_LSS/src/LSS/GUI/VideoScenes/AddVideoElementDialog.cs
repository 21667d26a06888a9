/*
 * Shows a list of video element types and reports the chosen one through the ClickOk event,
 * passing the string form of the chosen item's DataContext. A double-tap on an item or the OK
 * button raises ClickOk and then closes the window. Cancel closes without raising it.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using ReactiveUI;

namespace LSS.GUI.VideoScenes;

public partial class AddVideoElementDialog : Window
{

    public delegate void ClickOkEventHandler(string type);

    public event AddVideoElementDialog.ClickOkEventHandler ClickOk;
    
    public AddVideoElementDialog()
	{
		ShowInTaskbar = false;

        InitializeComponent();
    }

    private void OnDoubleTapped(object sender, TappedEventArgs e)
    {
	    if (!(sender is ListBoxItem listBoxItem))
			return;

	    var typName = listBoxItem.DataContext.ToString();
        
	    ClickOk(typName);
        
	    Close();
    }

    private void okButton_OnClick(object sender, RoutedEventArgs args)
    {
	   var items = videoElementsTypeListbox.SelectedItems;


	   // Selected entries are cast to ListBoxItem, so the list box holds ListBoxItem containers
	   // whose DataContext carries the type; only the first selection is used.
	   var listItem = (ListBoxItem)items[0];

	   var type = listItem.DataContext.ToString();

	   ClickOk(type);
        
	   Close();

    }

    private void cancelButton_OnClick(object sender, RoutedEventArgs args)
    {
	    Close();
    }
}
