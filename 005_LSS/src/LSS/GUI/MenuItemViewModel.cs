/*
 * Plain menu entry model with a header, child items and enable and check flags. Both constructors
 * create an empty child list and set every flag to false, so a new item is disabled until
 * IsEnabled is set.
 */
using Avalonia.Input;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using Spectra;
using System.Collections.Generic;

namespace LSS.GUI
{
  public class MenuItemViewModel
  {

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

    public string Header { get; set; }

    public IList<MenuItemViewModel> Items { get; set; }

    public bool IsEnabled { get; set; }

    public bool IsCheckable { get; set; }

    public bool IsChecked { get; set; }
  }
}
