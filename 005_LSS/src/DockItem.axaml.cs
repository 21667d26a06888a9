/*
 * Builds Avalonia visual trees in code for templates: a two-column dock item header, a separator
 * preview rectangle and a plain border. Each builder gets a XAML service context from
 * LoadMacOsDockStyles, records its root control as the context's IntermediateRootValue, then binds
 * the root and its children back to the templated parent and returns the root.
 * TemplatedParentBinding supplies the relative-source bindings that read the dock item through the
 * templated parent's Content, used by the header tree.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using NP.Ava.UniDock;

public sealed partial class XamlNamespaceProviders
{
    private sealed partial class TemplateBuilders
    {
        public static object BuildDockTemplate(IServiceProvider serviceProvider)
        {
            // The context must exist before any child is built, since name registration and markup
            // extensions below resolve through it.
            XamlParentStackHost.XamlServiceContext<Styles> context = LoadMacOsDockStyles(serviceProvider);

            // Both columns are Auto, so the grid is as wide as the header plus the button row,
            // with no stretching column.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            context.IntermediateRootValue = grid;

            grid.Bind(Panel.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            // Template priority lets a local value or a style trigger on the grid override this
            // DataContext.
            grid.Bind(StyledElement.DataContextProperty, TemplatedParentBinding("Content", BindingPriority.Template));

            var contextMenu = new ContextMenu();
            // The same ContextMenu instance is used for this whole built tree and becomes the
            // grid's menu at Template priority below.
            contextMenu.Classes.Add("LogicalChildrenVisibility");

            var restoreItem = new MenuItem();
            contextMenu.Items.Add(restoreItem);
            restoreItem.Classes.Add("RestoreDefaultLocation");
            restoreItem.Classes.Add("RestoreDefaultLocationStatic");

            grid.SetValue(Control.ContextMenuProperty, contextMenu, BindingPriority.Template);

            var contentPresenter = new DockContentPresenter();
            grid.Children.Add(contentPresenter);
            contentPresenter.Name = "PART_ContentPresenter";
            // Registering the name in the context's name scope, not just setting Name, is what
            // lets the templated control look the presenter up as a template part.
            context.NameScope.Register("PART_ContentPresenter", contentPresenter);
            contentPresenter.IsHeader = true;
            contentPresenter.Bind(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            contentPresenter.Bind(ContentPresenter.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            // These header bindings all walk through the templated parent's Content; bindings
            // created without a priority argument get LocalValue priority, which outranks style
            // setters, while the two given Template priority can be overridden.
            contentPresenter.Bind(DockContentPresenter.OwningDockItemProperty, TemplatedParentBinding("Content"));
            contentPresenter.Bind(DockContentPresenter.DockDataContextProperty, TemplatedParentBinding("Content.DockDataContext", BindingPriority.Template));
            contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, TemplatedParentBinding("Content.HeaderTemplate"));
            contentPresenter.Bind(ContentPresenter.ContentProperty, TemplatedParentBinding("Content.Header", BindingPriority.Template));
            contentPresenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            contentPresenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
            contentPresenter.Bind(Layoutable.MarginProperty, new TemplateBinding(Layoutable.MarginProperty));
            contentPresenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));

            var buttonPanel = new StackPanel();
            grid.Children.Add(buttonPanel);
            // Column 1 places the buttons to the right of the presenter, which stays in the
            // default column 0.
            buttonPanel.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            buttonPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            buttonPanel.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // Margin 6 on the left keeps the buttons apart from the header; 2 on the other sides.
            buttonPanel.SetValue(Layoutable.MarginProperty, new Thickness(6, 2, 2, 2), BindingPriority.Template);

            var helpButton = new Button();
            buttonPanel.Children.Add(helpButton);
            helpButton.Name = "TabCustomButton";
            context.NameScope.Register("TabCustomButton", helpButton);
            helpButton.Classes.Add("HelpButton");

            // The attached-property path is given in XAML form, so the extension is provided with
            // the context as its service provider; the resulting binding targets the templated
            // parent.
            var foregroundBinding = new ReflectionBindingExtension("(np:DockAttachedProperties.IconButtonForeground)")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            }.ProvideValue(context);
            helpButton.Bind(TemplatedControl.ForegroundProperty, foregroundBinding);
            helpButton.SetValue(ToolTip.TipProperty, "Help", BindingPriority.Template);

            return grid;
        }

        public static object BuildSeparatorPreview(IServiceProvider serviceProvider)
        {
            XamlParentStackHost.XamlServiceContext<Styles> context = LoadMacOsDockStyles(serviceProvider);

            var rectangle = new Rectangle();
            context.IntermediateRootValue = rectangle;

            // StaticResource lookup needs a parent and target property on the context; pushing the
            // rectangle and setting Fill first gives it both, and both are cleared after, in
            // reverse order, so the context is left as it was.
            context.PushParent(rectangle);
            context.CurrentProperty = Shape.FillProperty;
            object fill = new StaticResourceExtension("DockSeparatorPreviewColor").ProvideValue(context);
            context.CurrentProperty = null;
            rectangle.SetValue(Shape.FillProperty, fill);
            context.PopParent();

            return rectangle;
        }

        public static object BuildBorderTemplate(IServiceProvider serviceProvider)
        {
            XamlParentStackHost.XamlServiceContext<Styles> context = LoadMacOsDockStyles(serviceProvider);

            var border = new Border();
            context.IntermediateRootValue = border;

            // Brush, thickness and background all follow the templated control, so styling the
            // owner restyles this border.
            border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));

            return border;
        }

        /// <summary>
        /// Priority defaults to LocalValue; pass Template when styles or local values on the
        /// element should be able to win.
        /// </summary>
        private static Binding TemplatedParentBinding(string path, BindingPriority priority = BindingPriority.LocalValue)
        {
            return new Binding(path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Priority = priority
            };
        }
    }
}
