/*
 * Builds two Avalonia control trees in code: a transparent grid that carries a floating window's
 * context menu, and a two-row dock item header bound to its enclosing StackDockGroup. The header
 * builder passes a XAML service context through the construction. It pushes each element as the
 * current parent before configuring what goes inside it and pops them in reverse order, so names
 * land in the context's name scope and the deferred buttons template sees the right parent chain.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using NP.Ava.UniDock;
using NP.Ava.Visuals.Behaviors;

public sealed partial class XamlNamespaceProviders
{
    private sealed partial class TemplateBuilders
    {
        // area of a floating window whose context menu offers to restore the default location
        public static object BuildContextMenuGrid(IServiceProvider serviceProvider)
        {
            Grid grid = new Grid
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
            };

            // The DataContext becomes the nearest FloatingWindow itself, so bindings inside
            // resolve against that window.
            grid.Bind(StyledElement.DataContextProperty, new Binding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(FloatingWindow) }
            });

            ContextMenu contextMenu = new ContextMenu();
            grid.ContextMenu = contextMenu;
            contextMenu.Classes.Add("LogicalChildrenVisibility");

            // No header or command is set here; the item's look and action come only from its
            // style class.
            MenuItem restoreDefaultLocationItem = new MenuItem();
            contextMenu.Items.Add(restoreDefaultLocationItem);
            restoreDefaultLocationItem.Classes.Add("RestoreDefaultLocation");

            return grid;
        }

        // header of a dock item inside a StackDockGroup, followed by a thin separator row
        public static object BuildDockItemHeader2(IServiceProvider serviceProvider)
        {
            XamlParentStackHost.XamlServiceContext<Styles> context = LoadMacOsDockStyles(serviceProvider);

            // Every binding made here looks up the nearest StackDockGroup ancestor; a null path
            // binds to the group object itself.
            Binding BindToStackDockGroup(string? path, BindingPriority priority = BindingPriority.LocalValue)
            {
                Binding binding = new Binding
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(StackDockGroup) },
                    Priority = priority
                };

                if (path != null)
                {
                    binding.Path = path;
                }

                return binding;
            }

            Grid grid = new Grid();
            // The grid becomes the context root and the first pushed parent; the final PopParent
            // balances this push.
            context.IntermediateRootValue = grid;
            context.PushParent(grid);

            grid.RowDefinitions = new RowDefinitions
            {
                new RowDefinition(new GridLength(0d, GridUnitType.Auto)),
                new RowDefinition(new GridLength(0d, GridUnitType.Auto))
            };

            grid.Bind(Visual.IsVisibleProperty, BindToStackDockGroup("ShowHeader"));

            DockItemHeaderControl header = new DockItemHeaderControl();
            grid.Children.Add(header);
            context.PushParent(header);

            header.Name = "PART_Header";
            context.NameScope.Register("PART_Header", header);

            // Only the DataContext uses Template priority; the other group bindings use the
            // default LocalValue.
            header.Bind(StyledElement.DataContextProperty, BindToStackDockGroup(null, BindingPriority.Template));
            header.Bind(Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty, BindToStackDockGroup("HeaderBackground"));
            header.Bind(Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, BindToStackDockGroup("HeaderForeground"));
            header.SetValue(DragHeaderBehavior.IsSetProperty, true, BindingPriority.Template);
            header.Bind(FindPartBehavior.AncestorObjectProperty, BindToStackDockGroup(null));
            // With both rows Auto, a visible header is 22 plus the 2-high separator, 24 in total.
            header.SetValue(Layoutable.HeightProperty, 22d, BindingPriority.Template);

            ControlTemplate buttonsTemplate = new ControlTemplate();
            context.PushParent(buttonsTemplate);
            // Build runs lazily each time the template is applied, using the context captured
            // while the template was the top parent.
            buttonsTemplate.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(Build, context);
            context.PopParent();
            header.SetValue(DockItemHeaderControl.ButtonsTemplateProperty, buttonsTemplate, BindingPriority.Template);

            // Pops the header so the separator is added with the grid as its parent.
            context.PopParent();

            Grid separator = new Grid();
            grid.Children.Add(separator);

            separator.Name = "Separator";
            context.NameScope.Register("Separator", separator);
            separator.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
            separator.SetValue(Layoutable.HeightProperty, 2d, BindingPriority.Template);

            context.PopParent();

            return grid;
        }
    }
}
