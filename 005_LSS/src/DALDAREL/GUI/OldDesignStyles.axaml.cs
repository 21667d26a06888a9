/*
 * Builds, in code, the visual tree of a tab control template: a three-row grid whose first row
 * holds the tab headers, whose second row is a thin separator line and whose third row shows the
 * selected tab's content. Each part draws its panel, brush, padding, alignment and content through
 * template bindings to the templated control. The items presenter and content presenter are also
 * registered under their PART_ names in the template's name scope, when one is available.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace LSS.GUI;

public partial class OldDesignGlobalStyles : Styles
{
    private partial class ButtonSpinnerTemplateClosure
    {
        /// <summary>
        /// Called with the service provider of the template being built; returns the root grid as
        /// an object.
        /// </summary>
        public static object BuildTabTemplate(IServiceProvider serviceProvider)
        {
            // The as cast yields null when no INameScope service is offered; both Register calls
            // use ?. so the tree is still built, just without registered parts.
            var nameScope = serviceProvider.GetService(typeof(INameScope)) as INameScope;

            // Root: header row, separator row, content row
            var root = new Grid();
            // The two Auto rows take only the height of the headers and of the 2-pixel separator;
            // the Star row gets all remaining height for the content.
            root.RowDefinitions = new RowDefinitions
            {
                new RowDefinition(new GridLength(0d, GridUnitType.Auto)),
                new RowDefinition(new GridLength(0d, GridUnitType.Auto)),
                new RowDefinition(new GridLength(1d, GridUnitType.Star))
            };
            // The WindowHeaderColor resource is resolved once, at build time, through the same
            // provider and applied as the root background at Template priority.
            var headerColor = new StaticResourceExtension("WindowHeaderColor").ProvideValue(serviceProvider);
            BindingHelpers.SetPanelBackground(root, BindingPriority.Template, headerColor);

            // Header strip holding the tab headers
            var headerGrid = new Grid();
            root.Children.Add(headerGrid);
            headerGrid.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
            // The 8-pixel first column stays empty as a left indent, so the headers in column 1
            // start 8 pixels in.
            headerGrid.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(8d, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1d, GridUnitType.Star))
            };

            var itemsPresenter = new ItemsPresenter();
            headerGrid.Children.Add(itemsPresenter);
            itemsPresenter.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            itemsPresenter.Name = "PART_ItemsPresenter";
            nameScope?.Register("PART_ItemsPresenter", itemsPresenter);
            itemsPresenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty));
            itemsPresenter.Bind(DockPanel.DockProperty, new TemplateBinding(TabControl.TabStripPlacementProperty));

            // Separator line in the border colour
            var separator = new Rectangle();
            root.Children.Add(separator);
            separator.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
            separator.SetValue(Layoutable.HeightProperty, 2d, BindingPriority.Template);
            // The line takes its colour from the control's BorderBrush, so changing that brush
            // recolours the separator.
            separator.Bind(Shape.FillProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));

            // Content area showing the selected tab
            var contentBorder = new Border();
            root.Children.Add(contentBorder);
            contentBorder.SetValue(Grid.RowProperty, 2, BindingPriority.Template);
            contentBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));

            var contentHost = new ContentPresenter();
            contentBorder.Child = contentHost;
            contentHost.Name = "PART_SelectedContentHost";
            nameScope?.Register("PART_SelectedContentHost", contentHost);
            contentHost.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            contentHost.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(TabControl.HorizontalContentAlignmentProperty));
            contentHost.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(TabControl.VerticalContentAlignmentProperty));
            // Content and content template both follow the control's selected item, so the host
            // swaps what it shows whenever the selection changes.
            BindingHelpers.SetPresenterContentBinding(contentHost, BindingPriority.Template, new TemplateBinding(TabControl.SelectedContentProperty));
            contentHost.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(TabControl.SelectedContentTemplateProperty));

            return root;
        }
    }
}
