/*
 * Fills an EthernetUC with its visual tree, and supplies a scrolling template whose content is an
 * items presenter.
 */
#nullable disable
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using LSS4AvaloniaApp;
using System;

namespace LSS.GUI.Mapping
{
  public partial class EthernetUC : ChildWidget
  {
    private static void Populate(EthernetUC control)
    {
      // A registered populateHandler replaces the default tree building entirely; otherwise
      // BuildControlTree runs with a root service provider created without a parent.
      if (populateHandler != null)
      {
        populateHandler(control);
      }
      else
      {
        BuildControlTree(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), control);
      }
    }

    private partial class EthernetViewBuilders
    {
      public static object BuildContent(IServiceProvider serviceProvider)
      {
        ScrollViewer scrollViewer = new ScrollViewer();
        // At template priority, a local value set on the ScrollViewer still takes precedence over
        // these defaults.
        scrollViewer.SetValue(ScrollViewer.AllowAutoHideProperty, false, BindingPriority.Template);
        scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto, BindingPriority.Template);
        // With horizontal scrolling disabled, the presented items are limited to the viewport
        // width and scroll only vertically.
        scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled, BindingPriority.Template);
        scrollViewer.Content = new ItemsPresenter();
        return scrollViewer;
      }
    }
  }
}
