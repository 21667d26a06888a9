/*
 * Shows a list of layer types and reports the chosen one to subscribers of ClickOk, then closes. A
 * choice is made by double-clicking an item or by selecting one and pressing OK.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace LSS.GUI.MultiScenes;

public partial class AddMultiSceneLayeDialog : Window
{
    #region Events

    public delegate void ClickOkEventHandler(string type);

    public event ClickOkEventHandler ClickOk;

    #endregion

    #region Constructor

    public AddMultiSceneLayeDialog()
    {
        ShowInTaskbar = false;
        InitializeComponent();
    }

    #endregion

    #region Event

    private void OnListItemPointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Single clicks only select; a double click confirms.
        if (e.ClickCount != 2)
        {
            return;
        }

        if (sender is ListBoxItem layer)
        {
            // The reported type is the item's DataContext converted to text.
            var type = layer.DataContext!.ToString();
            ClickOk(type);
            Close();
        }
    }

    #endregion

    #region Button Click

    private void okButton_OnClick(object? sender, RoutedEventArgs args)
    {
        var item = layersTypeListbox.SelectedItems;

        // Uses the first selected entry, which the cast expects to be a ListBoxItem.
        var layer = (ListBoxItem)item[0]!;
        var type = layer.DataContext!.ToString();
        ClickOk(type);
        Close();
    }

    private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }

    #endregion
}
