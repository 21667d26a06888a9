/*
 * Builds, in code, the control trees for two dock templates: a root grid for a floating window and
 * the header strip of a stacked dock group. BuildRootGrid makes a grid whose data context is the
 * enclosing FloatingWindow and attaches a context menu holding one classed menu item.
 * BuildHeaderGrid stacks a DockItemHeaderControl above a thin separator and binds the header's
 * visibility, colours and data context to the nearest StackDockGroup ancestor. Each control is
 * filled between BeginInit and EndInit, and inner controls finish before their parents.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using NP.Ava.UniDock;
using NP.Ava.Visuals.Behaviors;

namespace LSS.GUI;

public partial class DockStyles : Styles
{
    private partial class DockLayoutBuilder
    {
        public static object BuildRootGrid(IServiceProvider serviceProvider)
        {
            var rootGrid = new Grid();
            rootGrid.BeginInit();
            // The alpha byte is zero, so the brush is fully transparent but not null, which lets
            // the grid take pointer input such as the right-click that opens its context menu.
            rootGrid.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            // With no Path, the binding gives the FloatingWindow ancestor itself as the data
            // context.
            rootGrid.Bind(StyledElement.DataContextProperty, new Binding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(FloatingWindow) }
            });

            var contextMenu = new ContextMenu();
            contextMenu.BeginInit();
            rootGrid.ContextMenu = contextMenu;
            contextMenu.Classes.Add("LogicalChildrenVisibility");

            var restoreItem = new MenuItem();
            restoreItem.BeginInit();
            contextMenu.Items.Add(restoreItem);
            restoreItem.Classes.Add("RestoreDefaultLocation");
            restoreItem.EndInit();

            contextMenu.EndInit();
            rootGrid.EndInit();
            return rootGrid;
        }

        public static object BuildHeaderGrid(IServiceProvider serviceProvider)
        {
            // When no name scope is available, the names below are still set on the controls but
            // are not registered.
            var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;

            var headerGrid = new Grid();
            headerGrid.BeginInit();
            // Row 0 holds the header and row 1 the separator; both rows size to their content.
            headerGrid.RowDefinitions = new RowDefinitions
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            };
            headerGrid.Bind(Visual.IsVisibleProperty, new Binding
            {
                Path = "ShowHeader",
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(StackDockGroup) }
            });

            var header = new DockItemHeaderControl();
            header.BeginInit();
            headerGrid.Children.Add(header);
            header.Name = "PART_Header";
            nameScope?.Register("PART_Header", header);
            // Template priority lets a value set at a higher priority on the header override this
            // data context.
            header.Bind(StyledElement.DataContextProperty, new Binding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(StackDockGroup) },
                Priority = BindingPriority.Template
            });
            header.Bind(TemplatedControl.BackgroundProperty, new Binding
            {
                Path = "HeaderBackground",
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(StackDockGroup) }
            });
            header.Bind(TemplatedControl.ForegroundProperty, new Binding
            {
                Path = "HeaderForeground",
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(StackDockGroup) }
            });
            header.SetValue(DragHeaderBehavior.IsSetProperty, true, BindingPriority.Template);
            header.Bind(FindPartBehavior.AncestorObjectProperty, new Binding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(StackDockGroup) }
            });
            // The header height is fixed at 22, whatever its content measures.
            header.SetValue(Layoutable.HeightProperty, 22d, BindingPriority.Template);

            // Each time the template is applied, BuildContent runs with the outer service provider
            // captured here, not the factory's own argument, and gets a fresh name scope.
            var buttonsTemplate = new ControlTemplate
            {
                Content = (Func<IServiceProvider, object>)(_ =>
                    new TemplateResult<Control>((Control)BuildContent(serviceProvider), new NameScope()))
            };
            header.SetValue(DockItemHeaderControl.ButtonsTemplateProperty, buttonsTemplate, BindingPriority.Template);
            header.EndInit();

            var separator = new Grid();
            separator.BeginInit();
            headerGrid.Children.Add(separator);
            separator.Name = "Separator";
            nameScope?.Register("Separator", separator);
            // Puts the separator in the second row under the header, at a fixed height of 2.
            separator.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
            separator.SetValue(Layoutable.HeightProperty, 2d, BindingPriority.Template);
            separator.EndInit();

            headerGrid.EndInit();
            return headerGrid;
        }
    }
}
