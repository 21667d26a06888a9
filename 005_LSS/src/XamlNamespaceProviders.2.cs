/*
 * Builds two control trees in code: a compass panel that layers drop-side targets under a compass,
 * and a dock item header with a context menu, content and a buttons area. Each builder gets a XAML
 * service context from LoadMacOsDockStyles and makes a new Grid its intermediate root. It
 * registers the named parts in that context's name scope and creates each child inside a
 * BeginInit/EndInit pair. Each child is added to its parent before its properties and bindings are
 * set, and each child finishes EndInit before its container does. Template bindings pull values
 * from the templated parent, and the root grid is returned as object.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using NP.Ava.UniDock;
using NP.Ava.Visuals.Behaviors;
using IServiceProvider = System.IServiceProvider;

public sealed partial class XamlNamespaceProviders
{
    private sealed partial class TemplateBuilders
    {
        /// <summary>
        /// Returns a 2x2 grid whose five drop-side controls and compass all share cells. Each of
        /// the five takes its DockSide one-way from the templated parent, so every drop target
        /// reports the same current side.
        /// </summary>
        public static object BuildCompassPanel(IServiceProvider serviceProvider)
        {
            // The root is set on the context before BeginInit so services resolved during
            // initialization see this grid as the intermediate root.
            XamlParentStackHost.XamlServiceContext<Avalonia.Styling.Styles> context = LoadMacOsDockStyles(serviceProvider);
            Grid compassPanel = new Grid();
            context.IntermediateRootValue = compassPanel;
            ((ISupportInitialize)compassPanel).BeginInit();
            compassPanel.Name = "CompassPanel";
            // Setting Name alone does not add the grid to the template's name scope, so it is also
            // registered explicitly to make it findable by name lookups in that scope.
            context.NameScope.Register("CompassPanel", compassPanel);
            // Two equal rows and two equal columns; each cell is half the panel in each direction.
            compassPanel.RowDefinitions = new RowDefinitions("*,*");
            compassPanel.ColumnDefinitions = new ColumnDefinitions("*,*");

            // Spanning two rows and two columns, this control covers the whole panel.
            DropDockSideControl leftSide = new DropDockSideControl();
            ((ISupportInitialize)leftSide).BeginInit();
            compassPanel.Children.Add(leftSide);
            leftSide.SelectDockSide = DockKind.Left;
            // Template priority lets a local value on the element override these spans, while
            // style setters cannot.
            leftSide.SetValue(Grid.RowSpanProperty, 2, BindingPriority.Template);
            leftSide.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);
            leftSide.Bind(DockAttachedProperties.DockSideProperty, new TemplateBinding(DropPanelWithCompass.DockSideProperty).ProvideValue());
            ((ISupportInitialize)leftSide).EndInit();

            // With the default row 0 and a column span of 2, this control fills the first row.
            DropDockSideControl bottomSide = new DropDockSideControl();
            ((ISupportInitialize)bottomSide).BeginInit();
            compassPanel.Children.Add(bottomSide);
            bottomSide.SelectDockSide = DockKind.Bottom;
            bottomSide.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);
            bottomSide.Bind(DockAttachedProperties.DockSideProperty, new TemplateBinding(DropPanelWithCompass.DockSideProperty).ProvideValue());
            ((ISupportInitialize)bottomSide).EndInit();

            // Row 1 with a column span of 2, so this control fills the second row.
            DropDockSideControl topSide = new DropDockSideControl();
            ((ISupportInitialize)topSide).BeginInit();
            compassPanel.Children.Add(topSide);
            topSide.SelectDockSide = DockKind.Top;
            topSide.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
            topSide.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);
            topSide.Bind(DockAttachedProperties.DockSideProperty, new TemplateBinding(DropPanelWithCompass.DockSideProperty).ProvideValue());
            ((ISupportInitialize)topSide).EndInit();

            // The default column 0 with a row span of 2, so this control fills the first column.
            DropDockSideControl rightSide = new DropDockSideControl();
            ((ISupportInitialize)rightSide).BeginInit();
            compassPanel.Children.Add(rightSide);
            rightSide.SelectDockSide = DockKind.Right;
            rightSide.SetValue(Grid.RowSpanProperty, 2, BindingPriority.Template);
            rightSide.Bind(DockAttachedProperties.DockSideProperty, new TemplateBinding(DropPanelWithCompass.DockSideProperty).ProvideValue());
            ((ISupportInitialize)rightSide).EndInit();

            // Column 1 with a row span of 2, so this control fills the second column.
            DropDockSideControl centerSide = new DropDockSideControl();
            ((ISupportInitialize)centerSide).BeginInit();
            compassPanel.Children.Add(centerSide);
            centerSide.SelectDockSide = DockKind.Center;
            centerSide.SetValue(Grid.RowSpanProperty, 2, BindingPriority.Template);
            centerSide.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            centerSide.Bind(DockAttachedProperties.DockSideProperty, new TemplateBinding(DropPanelWithCompass.DockSideProperty).ProvideValue());
            ((ISupportInitialize)centerSide).EndInit();

            // Added last, so it is drawn above all five drop-side controls in the shared cells.
            DockCompass compass = new DockCompass();
            ((ISupportInitialize)compass).BeginInit();
            compassPanel.Children.Add(compass);
            compass.SetValue(Grid.RowSpanProperty, 2, BindingPriority.Template);
            compass.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);
            // The compass is positioned by the parent's compass alignment values while it spans
            // the whole grid.
            compass.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(DropPanelWithCompass.CompassHorizontalAlignmentProperty).ProvideValue());
            compass.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(DropPanelWithCompass.CompassVerticalAlignmentProperty).ProvideValue());
            compass.Bind(DockCompass.ShowHullProperty, new TemplateBinding(DropPanelWithCompass.ShowHullProperty).ProvideValue());
            compass.Bind(DockCompass.AllowCenterDockingProperty, new TemplateBinding(DropPanelWithCompass.AllowCenterDockingProperty).ProvideValue());
            compass.Bind(DockCompass.AllowHorizontalDockingProperty, new TemplateBinding(DropPanelWithCompass.AllowHorizontalDockingProperty).ProvideValue());
            compass.Bind(DockCompass.AllowVerticalDockingProperty, new TemplateBinding(DropPanelWithCompass.AllowVerticalDockingProperty).ProvideValue());
            // Unlike the drop-side controls, the compass binds DockSide two-way to the templated
            // parent, so a change on the compass is written back to the parent.
            compass.Bind(DockAttachedProperties.DockSideProperty, new Binding("DockSide")
            {
                Mode = BindingMode.TwoWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            });
            // Pointer detection is on only when both inputs are true. For example, a visible
            // parent with a compass whose IsAttached is false gives false.
            compass.Bind(DockCompass.StartOrEndPointerDetectionProperty, new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings =
                {
                    new Binding("IsVisible")
                    {
                        // The parent's IsVisible is only read, never written back.
                        Mode = BindingMode.OneWay,
                        RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                    },
                    new Binding("IsAttached")
                    {
                        Mode = BindingMode.OneWay,
                        RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                    }
                }
            });
            ((ISupportInitialize)compass).EndInit();

            ((ISupportInitialize)compassPanel).EndInit();
            // Typed as object so the caller can use it as a generic template build result.
            return compassPanel;
        }

        /// <summary>
        /// Returns a grid whose background fills the whole header. Its padding becomes the margin
        /// of an inner grid, so the content and the buttons are inset together.
        /// </summary>
        public static object BuildDockItemHeader(IServiceProvider serviceProvider)
        {
            XamlParentStackHost.XamlServiceContext<Avalonia.Styling.Styles> context = LoadMacOsDockStyles(serviceProvider);
            Grid headerPanel = new Grid();
            context.IntermediateRootValue = headerPanel;
            ((ISupportInitialize)headerPanel).BeginInit();
            headerPanel.Name = "PART_HeaderPanel";
            context.NameScope.Register("PART_HeaderPanel", headerPanel);
            headerPanel.Bind(Panel.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue());

            // The context menu is attached to the header panel, so right-clicking anywhere on the
            // header can open it.
            ContextMenu contextMenu = new ContextMenu();
            ((ISupportInitialize)contextMenu).BeginInit();
            headerPanel.SetValue(Control.ContextMenuProperty, contextMenu, BindingPriority.Template);
            contextMenu.Classes.Add("LogicalChildrenVisibility");

            // The item sets no header or command here. Only its two class names distinguish it, so
            // its look and behavior depend on whatever targets those classes.
            MenuItem restoreMenuItem = new MenuItem();
            ((ISupportInitialize)restoreMenuItem).BeginInit();
            contextMenu.Items.Add(restoreMenuItem);
            restoreMenuItem.Classes.Add("RestoreDefaultLocation");
            restoreMenuItem.Classes.Add("RestoreDefaultLocationStatic");
            ((ISupportInitialize)restoreMenuItem).EndInit();
            ((ISupportInitialize)contextMenu).EndInit();

            // The inner grid has no row or column definitions, so the header content and the
            // buttons overlap in a single cell.
            Grid contentGrid = new Grid();
            ((ISupportInitialize)contentGrid).BeginInit();
            headerPanel.Children.Add(contentGrid);
            contentGrid.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue());

            ContentPresenter header = new ContentPresenter();
            ((ISupportInitialize)header).BeginInit();
            contentGrid.Children.Add(header);
            // Registered under the name "Header" so name lookups in the template scope can find
            // the presenter.
            header.Name = "Header";
            context.NameScope.Register("Header", header);
            // The content, its template and its alignment all flow from the templated
            // ContentControl.
            header.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty).ProvideValue());
            header.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty).ProvideValue());
            header.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty).ProvideValue());
            header.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty).ProvideValue());
            ((ISupportInitialize)header).EndInit();

            // Added after the header presenter, so it is drawn on top of any header content that
            // reaches the right edge.
            TemplatedControl buttonsControl = new TemplatedControl();
            ((ISupportInitialize)buttonsControl).BeginInit();
            contentGrid.Children.Add(buttonsControl);
            buttonsControl.Name = "ButtonsControl";
            context.NameScope.Register("ButtonsControl", buttonsControl);
            buttonsControl.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);
            buttonsControl.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // HandleEventBehavior is given PointerPressedEvent as its event on the buttons area.
            buttonsControl.SetValue(HandleEventBehavior.TheEventProperty, InputElement.PointerPressedEvent, BindingPriority.Template);
            // The buttons' visual tree comes entirely from the parent's ButtonsTemplate, so this
            // control shows nothing if that template is null.
            buttonsControl.Bind(TemplatedControl.TemplateProperty, new TemplateBinding(DockItemHeaderControl.ButtonsTemplateProperty).ProvideValue());
            ((ISupportInitialize)buttonsControl).EndInit();

            ((ISupportInitialize)contentGrid).EndInit();
            ((ISupportInitialize)headerPanel).EndInit();
            // As with the compass panel, the outer grid is returned only after every child has
            // completed EndInit.
            return headerPanel;
        }
    }
}
