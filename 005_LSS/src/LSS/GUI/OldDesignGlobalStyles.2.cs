/*
 * Builds the visual trees for control templates used by these global styles. Each static method
 * takes a service provider, creates its controls in code, ties their properties to the templated
 * parent with template bindings, and returns the root as an object. Two methods return a bordered
 * content presenter, and one returns the tab control layout of a tab strip, a separator line and
 * the selected content. The methods share no state; only the tab builder looks up a name scope
 * from the provider and registers its named parts in it.
 */
namespace LSS.GUI
{
    using System;
    using Avalonia;
    using Avalonia.Data;
    using Avalonia.Controls;
    using Avalonia.Controls.Shapes;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Presenters;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    
    
    public partial class OldDesignGlobalStyles : Avalonia.Styling.Styles
    {
        
        private partial class ButtonSpinnerTemplateClosure
        {
            
            /// <summary>
            /// Returns a Border that takes the background, border brush, border thickness, width
            /// and height of the templated parent, with a ContentPresenter inside that shows the
            /// parent's Content, centred vertically.
            /// </summary>
            public static object BuildContentBorderTemplate(System.IServiceProvider serviceProvider)
            {
                Border border = new Border();
                Avalonia.AvaloniaObjectExtensions.Bind(border, Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue(), null);
                // Corner radius is a fixed zero rather than bound to the parent, so the border
                // keeps square corners whatever corner radius the parent sets.
                border.SetValue(Border.CornerRadiusProperty, new CornerRadius(0, 0, 0, 0), BindingPriority.Template);
                Avalonia.AvaloniaObjectExtensions.Bind(border, Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(), null);
                Avalonia.AvaloniaObjectExtensions.Bind(border, Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue(), null);
                // Width and Height follow the parent, so an explicit size on the parent sizes the
                // border; if the parent leaves them unset (NaN), the border sizes itself to its
                // content.
                Avalonia.AvaloniaObjectExtensions.Bind(border, Layoutable.WidthProperty, new TemplateBinding(Layoutable.WidthProperty).ProvideValue(), null);
                Avalonia.AvaloniaObjectExtensions.Bind(border, Layoutable.HeightProperty, new TemplateBinding(Layoutable.HeightProperty).ProvideValue(), null);
                
                ContentPresenter presenter = new ContentPresenter();
                border.Child = presenter;
                // The reflection binding resolves the path "Content" on the templated parent at
                // run time; the service provider is passed so the extension can produce its
                // Binding.
                Binding contentBinding = new ReflectionBindingExtension("Content")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                }.ProvideValue(serviceProvider);
                BindingHelpers.SetPresenterContent(presenter, BindingPriority.Template, contentBinding);
                presenter.SetValue(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                
                return border;
            }
            
            /// <summary>
            /// Builds the same border as BuildContentBorderTemplate; the only difference is the
            /// content binding path.
            /// </summary>
            public static object BuildNamedContentBorderTemplate(System.IServiceProvider serviceProvider)
            {
                Border border = new Border();
                Avalonia.AvaloniaObjectExtensions.Bind(border, Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue(), null);
                border.SetValue(Border.CornerRadiusProperty, new CornerRadius(0, 0, 0, 0), BindingPriority.Template);
                Avalonia.AvaloniaObjectExtensions.Bind(border, Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(), null);
                Avalonia.AvaloniaObjectExtensions.Bind(border, Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue(), null);
                Avalonia.AvaloniaObjectExtensions.Bind(border, Layoutable.WidthProperty, new TemplateBinding(Layoutable.WidthProperty).ProvideValue(), null);
                Avalonia.AvaloniaObjectExtensions.Bind(border, Layoutable.HeightProperty, new TemplateBinding(Layoutable.HeightProperty).ProvideValue(), null);
                
                ContentPresenter presenter = new ContentPresenter();
                border.Child = presenter;
                // The path "Content.Name" makes the presenter show the Name of the object in the
                // parent's Content rather than that object itself; if Content is null, the path
                // cannot resolve and the presenter gets no content from it.
                Binding contentBinding = new ReflectionBindingExtension("Content.Name")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                }.ProvideValue(serviceProvider);
                BindingHelpers.SetPresenterContent(presenter, BindingPriority.Template, contentBinding);
                presenter.SetValue(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                
                return border;
            }
            
            /// <summary>
            /// Lays out the tab control as a three-row grid and registers the two parts that the
            /// tab control finds by name.
            /// </summary>
            public static object BuildTabControlTemplate(System.IServiceProvider serviceProvider)
            {
                // The scope is null when the provider is null or offers no INameScope; the
                // null-conditional Register calls are then skipped, so the parts keep their names
                // but are not registered in any scope.
                INameScope nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;
                
                Grid root = new Grid();
                // Rows are Auto, Auto and Star: the strip and separator take their natural heights
                // and the content takes the rest. For example, at 400 px total with a 30 px strip
                // and the 2 px separator, the content row gets 368 px.
                root.RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(new GridLength(0, GridUnitType.Auto)),
                    new RowDefinition(new GridLength(0, GridUnitType.Auto)),
                    new RowDefinition(new GridLength(1, GridUnitType.Star))
                };
                // The root's background comes from the static resource "WindowHeaderColor", so
                // that colour shows behind the tab strip.
                object headerBackground = new StaticResourceExtension("WindowHeaderColor").ProvideValue(serviceProvider);
                BindingHelpers.SetPanelBackground(root, BindingPriority.Template, headerBackground);
                
                // Tab strip
                Grid headerGrid = new Grid();
                root.Children.Add(headerGrid);
                headerGrid.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
                // A fixed 8 px first column indents the tab items from the left edge; the items
                // sit in the star column.
                headerGrid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(8, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                };
                
                ItemsPresenter itemsPresenter = new ItemsPresenter();
                headerGrid.Children.Add(itemsPresenter);
                itemsPresenter.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
                // The tab control finds its items host by this exact name, so renaming the part
                // breaks how tab headers are hosted.
                itemsPresenter.Name = "PART_ItemsPresenter";
                nameScope?.Register("PART_ItemsPresenter", itemsPresenter);
                Avalonia.AvaloniaObjectExtensions.Bind(itemsPresenter, ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty).ProvideValue(), null);
                // The Dock attached value mirrors the parent's TabStripPlacement.
                Avalonia.AvaloniaObjectExtensions.Bind(itemsPresenter, DockPanel.DockProperty, new TemplateBinding(TabControl.TabStripPlacementProperty).ProvideValue(), null);
                
                // Separator line
                Rectangle separator = new Rectangle();
                root.Children.Add(separator);
                separator.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
                // The separator is 2 px high and filled with the parent's border brush, so it
                // follows any BorderBrush change on the tab control.
                separator.SetValue(Layoutable.HeightProperty, 2d, BindingPriority.Template);
                Avalonia.AvaloniaObjectExtensions.Bind(separator, Shape.FillProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(), null);
                
                // Selected content
                Border contentBorder = new Border();
                root.Children.Add(contentBorder);
                contentBorder.SetValue(Grid.RowProperty, 2, BindingPriority.Template);
                Avalonia.AvaloniaObjectExtensions.Bind(contentBorder, Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue(), null);
                
                ContentPresenter contentHost = new ContentPresenter();
                contentBorder.Child = contentHost;
                // The tab control finds the presenter for the selected page by this exact name.
                contentHost.Name = "PART_SelectedContentHost";
                nameScope?.Register("PART_SelectedContentHost", contentHost);
                Avalonia.AvaloniaObjectExtensions.Bind(contentHost, ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue(), null);
                Avalonia.AvaloniaObjectExtensions.Bind(contentHost, ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(TabControl.HorizontalContentAlignmentProperty).ProvideValue(), null);
                Avalonia.AvaloniaObjectExtensions.Bind(contentHost, ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(TabControl.VerticalContentAlignmentProperty).ProvideValue(), null);
                // Content and ContentTemplate both come from the tab control's selected-item
                // properties, so changing the selected tab swaps what this presenter shows.
                BindingHelpers.SetPresenterContentBinding(contentHost, BindingPriority.Template, new TemplateBinding(TabControl.SelectedContentProperty).ProvideValue());
                Avalonia.AvaloniaObjectExtensions.Bind(contentHost, ContentPresenter.ContentTemplateProperty, new TemplateBinding(TabControl.SelectedContentTemplateProperty).ProvideValue(), null);
                
                // The caller gets the grid as the template's root.
                return root;
            }
        }
    }
}
