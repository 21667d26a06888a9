/*
 * Builds, in code, the parts an Avalonia style sheet for docking UI uses: colour brushes taken
 * from static resources, a parsed geometry, and control templates for header buttons, a window
 * edit toggle, a floating-window button row, a stable-group indicator and a border. Every public
 * builder takes the XAML service provider, which supplies resource lookups, the name scope and the
 * context for reflection bindings. The template builders wrap a content builder in a
 * ControlTemplate, handing it to the runtime's deferred factory instead of calling it directly.
 * Each control is set up between BeginInit and EndInit, with children and properties added inside
 * that bracket.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace LSS.GUI
{
  public partial class DockStyles: Avalonia.Styling.Styles
  {
    public DockStyles()
    {
      // Fills this Styles collection from the paired XAML; it has to run in the constructor so the
      // styles exist before the instance is used.
      AvaloniaXamlLoader.Load(this);
    }

    private partial class DockLayoutBuilder
    {
      public static object BuildPinGeometry(IServiceProvider serviceProvider)
      {
        // Each call parses a new Geometry from path mini-language text; the embedded newlines and
        // tabs only act as separators, and the text holds two figures, each begun by its own M
        // command.
        return Geometry.Parse("\n\t\t\tM7,4\n\t\t\tC7,2.9 8,2 9.5,2\n\t\t\tC11,2 12,3 12,4.2\n\t\t\tC12,5.1 11.5,5.8 10.8,6.3\n\t\t\tC9.9,6.9 9.5,7.3 9.5,8.3\n\t\t\tL9.5,9 H8 L8,8.3\n\t\t\tC8,7.2 8.7,6.6 9.5,6.2\n\t\t\tC10.2,5.8 10.6,5.4 10.6,4.6\n\t\t\tC10.6,3.8 9.9,3.2 9,3.2\n\t\t\tC8.1,3.2 7.5,3.7 7.4,4.5\n\t\t\tZ\n\t\t\tM9,12\n\t\t\tA1,1 0 1,1 9,10\n\t\t\tA1,1 0 1,1 9,12\n\t\t");
      }

      /// <summary>
      /// The four brush builders differ only in the colour resource key; each call returns a new
      /// brush, so no brush instance is shared between uses.
      /// </summary>
      public static object BuildMouseOverBrush(IServiceProvider serviceProvider)
      {
        return CreateBrush(serviceProvider, "DockMouseOverColor");
      }

      public static object BuildSelectedBrush(IServiceProvider serviceProvider)
      {
        return CreateBrush(serviceProvider, "DockSelectedColor");
      }

      public static object BuildHeaderBrush(IServiceProvider serviceProvider)
      {
        return CreateBrush(serviceProvider, "DockHeaderColor");
      }

      public static object BuildSeparatorBrush(IServiceProvider serviceProvider)
      {
        return CreateBrush(serviceProvider, "DockSeparatorColor");
      }

      public static object BuildHeaderTemplate(IServiceProvider serviceProvider)
      {
        // The template content is the two-button panel built by the next method.
        return CreateTemplate(serviceProvider, BuildHeaderButtonsPanel);
      }

      public static object BuildHeaderButtonsPanel(IServiceProvider serviceProvider)
      {
        var panel = new StackPanel();
        panel.BeginInit();
        // Template priority overrides ordinary style setters, but local values and style triggers
        // still win over it.
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);

        var helpButton = new Button();
        helpButton.BeginInit();
        panel.Children.Add(helpButton);
        // The name is set on the element and registered in the current name scope, so template
        // code can look the button up by this name.
        RegisterName(serviceProvider, "CustomHeaderButton", helpButton);
        helpButton.SetValue(ToolTip.TipProperty, "Help", BindingPriority.Template);
        helpButton.Classes.Add("HelpButton");
        helpButton.EndInit();

        var closeButton = new Button();
        closeButton.BeginInit();
        panel.Children.Add(closeButton);
        RegisterName(serviceProvider, "CloseButton", closeButton);
        closeButton.Classes.Add("CloseButton");
        closeButton.EndInit();

        panel.EndInit();
        return panel;
      }

      public static object BuildWindowIconTemplate(IServiceProvider serviceProvider)
      {
        return CreateTemplate(serviceProvider, BuildWindowIconToggle);
      }

      public static object BuildWindowIconToggle(IServiceProvider serviceProvider)
      {
        var toggle = new ToggleButton();
        toggle.BeginInit();
        toggle.Classes.Add("WindowIconButton");
        toggle.Classes.Add("IconButton");
        toggle.Classes.Add("IconToggleButton");
        // The icon data comes from the "Pencil" resource, applied at template priority like the
        // tooltip.
        BindingHelpers.ApplyIconData(toggle, BindingPriority.Template, ProvideResource(serviceProvider, "Pencil"));
        toggle.SetValue(ToolTip.TipProperty, "Edit", BindingPriority.Template);

        // The toggle is visible only while the dock manager attached to the nearest Window
        // ancestor reports IsInEditableState; the np prefix is resolved through the service
        // provider.
        var visibilityBinding = new ReflectionBindingExtension("$parent[Window].(np:DockAttachedProperties.TheDockManager).IsInEditableState");
        toggle.Bind(Visual.IsVisibleProperty, visibilityBinding.ProvideValue(serviceProvider));

        var checkedBinding = new ReflectionBindingExtension("$parent[Window].(np:DockAttachedProperties.IsInDockEditableState)");
        // TwoWay, so clicking the toggle writes IsInDockEditableState back to the window, and
        // changes made there update the check state.
        checkedBinding.Mode = BindingMode.TwoWay;
        toggle.Bind(ToggleButton.IsCheckedProperty, checkedBinding.ProvideValue(serviceProvider));

        toggle.EndInit();
        return toggle;
      }

      public static object BuildFloatingButtonsTemplate(IServiceProvider serviceProvider)
      {
        return CreateTemplate(serviceProvider, BuildFloatingButtonsPanel);
      }

      public static object BuildFloatingButtonsPanel(IServiceProvider serviceProvider)
      {
        var panel = new StackPanel();
        panel.BeginInit();
        RegisterName(serviceProvider, "FloatingWindowButtonsPanel", panel);
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);

        var editToggle = new TemplatedControl();
        editToggle.BeginInit();
        panel.Children.Add(editToggle);
        // Both children are bare TemplatedControls whose whole look comes from resource templates;
        // their order in Children sets their left-to-right order.
        BindingHelpers.ApplyControlTemplate(editToggle, BindingPriority.Template, ProvideResource(serviceProvider, "DockEditToggleButtonTemplate"));
        editToggle.EndInit();

        var windowButtons = new TemplatedControl();
        windowButtons.BeginInit();
        panel.Children.Add(windowButtons);
        BindingHelpers.ApplyControlTemplate(windowButtons, BindingPriority.Template, ProvideResource(serviceProvider, "CustomWindowButtonsTemplate"));
        windowButtons.EndInit();

        panel.EndInit();
        return panel;
      }

      public static object BuildIndicatorTemplate(IServiceProvider serviceProvider)
      {
        return CreateTemplate(serviceProvider, BuildIndicatorGrid);
      }

      public static object BuildIndicatorGrid(IServiceProvider serviceProvider)
      {
        var grid = new Grid();
        grid.BeginInit();
        // Alpha is zero, so the background is transparent but not null, which lets the grid take
        // pointer hits over its whole area and show the tooltip over empty space.
        grid.SetValue(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
        grid.SetValue(ToolTip.TipProperty, "Stable Group", BindingPriority.Template);

        var visibilityBinding = new ReflectionBindingExtension();
        // The indicator shows only when the nearest IDockGroup ancestor has IsStableGroup set to
        // true.
        visibilityBinding.Path = "$parent[np:IDockGroup].IsStableGroup";
        grid.Bind(Visual.IsVisibleProperty, visibilityBinding.ProvideValue(serviceProvider));

        var icon = new Path();
        icon.BeginInit();
        grid.Children.Add(icon);
        BindingHelpers.ApplyPathData(icon, BindingPriority.Template, ProvideResource(serviceProvider, "Anchor"));
        icon.Classes.Add("DockIndicatorIcon");
        icon.EndInit();

        grid.EndInit();
        return grid;
      }

      public static object BuildBorder(IServiceProvider serviceProvider)
      {
        var border = new Border();
        border.BeginInit();
        // TemplateBindings forward the templated parent's border thickness, border brush and
        // background, so setting them on the parent restyles this border.
        border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        border.EndInit();
        return border;
      }

      private static SolidColorBrush CreateBrush(IServiceProvider serviceProvider, string colorKey)
      {
        var brush = new SolidColorBrush();
        // The brush colour is set from the resource found under colorKey in the service provider's
        // scope.
        BindingHelpers.ApplySolidColorBrushColor(brush, ProvideResource(serviceProvider, colorKey));
        return brush;
      }

      private static ControlTemplate CreateTemplate(IServiceProvider serviceProvider, Func<IServiceProvider, object> buildContent)
      {
        // buildContent is not called here; it goes with the provider to the deferred factory,
        // which produces the content later.
        return new ControlTemplate
        {
          Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(buildContent, serviceProvider)
        };
      }

      private static object ProvideResource(IServiceProvider serviceProvider, string key)
      {
        // The key is resolved as a static resource through the provider at the moment this runs.
        return new StaticResourceExtension(key).ProvideValue(serviceProvider);
      }

      private static void RegisterName(IServiceProvider serviceProvider, string name, StyledElement element)
      {
        element.Name = name;
        // If the provider is null or has no INameScope, the element still gets its Name but is not
        // registered anywhere.
        var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;
        nameScope?.Register(name, element);
      }
    }
  }
}
