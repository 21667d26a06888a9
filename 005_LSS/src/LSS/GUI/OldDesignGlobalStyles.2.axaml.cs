/*
 * Builds a ComboBox control template in code and returns its root for use as the template's visual
 * tree. A two-column grid stacks several layers in child order, so later children draw over
 * earlier ones: the background and highlight borders, the placeholder and the selected-item
 * presenter, the drop-down glyph, a hover border, and finally a popup holding the item list. Each
 * named element is registered in the name scope taken from the service provider, so the control
 * and style selectors can find it by name. Most appearance values come from template bindings to
 * the ComboBox or from dynamic theme resources.
 */
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using System;

namespace LSS.GUI;

public partial class OldDesignGlobalStyles : Styles
{
    private partial class ButtonSpinnerTemplateClosure
    {
        /// <summary>
        /// Returns a DataValidationErrors root, so validation errors on the ComboBox can be shown
        /// around the whole template; the layout grid is its content.
        /// </summary>
        public static object BuildComboBoxTemplate(IServiceProvider serviceProvider)
        {
            // Every named element below is registered in this scope, and names must be unique
            // within one template instance.
            var nameScope = (INameScope)serviceProvider.GetService(typeof(INameScope));

            var root = new DataValidationErrors();
            var layoutGrid = new Grid();
            root.Content = layoutGrid;
            // Column 1 sizes to the glyph border and column 0 takes the rest; at 200 pixels wide
            // with a 32-pixel glyph border, the content column gets 168.
            layoutGrid.ColumnDefinitions = new ColumnDefinitions("*,Auto");

            var background = new Border();
            layoutGrid.Children.Add(background);
            background.Name = "Background";
            nameScope.Register("Background", background);
            // Values set at Template priority can still be overridden by style setters and local
            // values, which lets theme styles change these defaults.
            background.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
            background.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);
            background.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            background.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            background.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            background.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            // The minimum width follows the theme resource, so a resource change updates it
            // without rebuilding the template.
            background.Bind(Layoutable.MinWidthProperty, new DynamicResourceExtension("ComboBoxThemeMinWidth").ProvideValue(serviceProvider));

            var highlightBackground = new Border();
            layoutGrid.Children.Add(highlightBackground);
            highlightBackground.Name = "HighlightBackground";
            nameScope.Register("HighlightBackground", highlightBackground);
            highlightBackground.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
            highlightBackground.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);
            highlightBackground.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ComboBoxBackgroundUnfocused").ProvideValue(serviceProvider));
            highlightBackground.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ComboBoxBackgroundBorderBrushUnfocused").ProvideValue(serviceProvider));
            highlightBackground.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
            highlightBackground.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
            // This border starts hidden and spans both columns like Background; styles can reveal
            // it to draw over the base background.
            highlightBackground.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);

            var placeholderTextBlock = new TextBlock();
            layoutGrid.Children.Add(placeholderTextBlock);
            placeholderTextBlock.Name = "PlaceholderTextBlock";
            nameScope.Register("PlaceholderTextBlock", placeholderTextBlock);
            placeholderTextBlock.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
            placeholderTextBlock.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ComboBox.HorizontalContentAlignmentProperty));
            placeholderTextBlock.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(ComboBox.VerticalContentAlignmentProperty));
            placeholderTextBlock.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            placeholderTextBlock.Bind(TextBlock.TextProperty, new TemplateBinding(ComboBox.PlaceholderTextProperty));
            placeholderTextBlock.Bind(TextBlock.ForegroundProperty, new TemplateBinding(ComboBox.PlaceholderForegroundProperty));
            // The placeholder shows only while SelectionBoxItem is null, so it and the selected
            // content never appear together.
            placeholderTextBlock.Bind(Visual.IsVisibleProperty, new TemplateBinding(ComboBox.SelectionBoxItemProperty) { Converter = ObjectConverters.IsNull });

            var contentPresenter = new ContentControl();
            layoutGrid.Children.Add(contentPresenter);
            contentPresenter.Name = "ContentPresenter";
            nameScope.Register("ContentPresenter", contentPresenter);
            // The content is set through a helper at Template priority rather than a plain Bind;
            // the presenter mirrors the ComboBox's SelectionBoxItem and shares the placeholder's
            // padding so both sit in the same place.
            BindingHelpers.SetContentControlContentBinding(contentPresenter, BindingPriority.Template, new TemplateBinding(ComboBox.SelectionBoxItemProperty));
            contentPresenter.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
            contentPresenter.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            contentPresenter.Bind(ContentControl.HorizontalContentAlignmentProperty, new TemplateBinding(ComboBox.HorizontalContentAlignmentProperty));
            // SelectionBoxItemTemplate decides how the selected item is drawn inside the box.
            contentPresenter.Bind(ContentControl.ContentTemplateProperty, new TemplateBinding(ComboBox.SelectionBoxItemTemplateProperty));
            contentPresenter.Bind(ContentControl.VerticalContentAlignmentProperty, new TemplateBinding(ComboBox.VerticalContentAlignmentProperty));

            var dropDownOverlay = new Border();
            layoutGrid.Children.Add(dropDownOverlay);
            dropDownOverlay.Name = "DropDownOverlay";
            nameScope.Register("DropDownOverlay", dropDownOverlay);
            dropDownOverlay.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            dropDownOverlay.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
            // Starts hidden and right-aligned in the glyph column, leaving styles to turn it on.
            dropDownOverlay.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right, BindingPriority.Template);

            var dropDownGlyphBorder = new Border();
            layoutGrid.Children.Add(dropDownGlyphBorder);
            dropDownGlyphBorder.Name = "DropDownGlyphBorder";
            nameScope.Register("DropDownGlyphBorder", dropDownGlyphBorder);
            dropDownGlyphBorder.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);

            var glyphGrid = new Grid();
            dropDownGlyphBorder.Child = glyphGrid;
            // The star columns on each side share the leftover width equally, which centers the
            // Auto-sized glyph in its border.
            glyphGrid.ColumnDefinitions = new ColumnDefinitions("*,Auto,*");

            var dropDownGlyph = new PathIcon();
            glyphGrid.Children.Add(dropDownGlyph);
            dropDownGlyph.Name = "DropDownGlyph";
            nameScope.Register("DropDownGlyph", dropDownGlyph);
            dropDownGlyph.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            dropDownGlyph.SetValue(Layoutable.UseLayoutRoundingProperty, false, BindingPriority.Template);
            // The glyph ignores hit testing, so clicks pass through it to the elements beneath.
            dropDownGlyph.SetValue(InputElement.IsHitTestVisibleProperty, false, BindingPriority.Template);
            // The path geometry is parsed again on each template build and fixed at Template
            // priority, so a style can replace the icon data.
            dropDownGlyph.SetValue(PathIcon.DataProperty, Geometry.Parse("M1939 486L2029 576L1024 1581L19 576L109 486L1024 1401L1939 486Z"), BindingPriority.Template);

            var hoverBorder = new Border();
            layoutGrid.Children.Add(hoverBorder);
            // This border has no name and is found only by its "hover" class; added after the
            // content, it draws on top of both columns.
            hoverBorder.Classes.Add("hover");
            hoverBorder.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
            hoverBorder.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);

            var popup = new Popup();
            // A Popup inside the grid takes no layout space of its own; its child is shown in a
            // separate overlay when open.
            layoutGrid.Children.Add(popup);
            // The PART_ prefix follows the convention templated controls use to find the parts
            // they need, such as the popup and items presenter.
            popup.Name = "PART_Popup";
            nameScope.Register("PART_Popup", popup);
            popup.SetValue(Popup.WindowManagerAddShadowHintProperty, false, BindingPriority.Template);
            // The two-way binding lets light dismiss, enabled below, write false back to
            // IsDropDownOpen when the user clicks outside.
            popup.Bind(Popup.IsOpenProperty, new TemplateBinding(ComboBox.IsDropDownOpenProperty) { Mode = BindingMode.TwoWay });
            // Binding MinWidth to the ComboBox's rendered width keeps the drop-down at least as
            // wide as the box itself.
            popup.Bind(Layoutable.MinWidthProperty, new Binding("Bounds.Width") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            popup.Bind(Layoutable.MaxHeightProperty, new TemplateBinding(ComboBox.MaxDropDownHeightProperty));
            // The popup is placed relative to the Background border, which spans both columns, so
            // it lines up with the full control.
            BindingHelpers.SetPopupPlacementTarget(popup, BindingPriority.Template, background);
            popup.SetValue(Popup.IsLightDismissEnabledProperty, true, BindingPriority.Template);
            // InheritsTransform lets the popup follow transforms applied to the ComboBox.
            popup.SetValue(Popup.InheritsTransformProperty, true, BindingPriority.Template);

            var popupBorder = new Border();
            popup.Child = popupBorder;
            popupBorder.Name = "PopupBorder";
            nameScope.Register("PopupBorder", popupBorder);
            popupBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ComboBoxDropDownBackground").ProvideValue(serviceProvider));
            popupBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ComboBoxDropDownBorderBrush").ProvideValue(serviceProvider));
            popupBorder.Bind(Border.BorderThicknessProperty, new DynamicResourceExtension("ComboBoxDropdownBorderThickness").ProvideValue(serviceProvider));
            popupBorder.Bind(Decorator.PaddingProperty, new DynamicResourceExtension("ComboBoxDropdownBorderPadding").ProvideValue(serviceProvider));
            popupBorder.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            // Colors, thickness, padding and corner radius of the drop-down all come from dynamic
            // resources, so theme changes reach an open popup too.
            popupBorder.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("OverlayCornerRadius").ProvideValue(serviceProvider));

            var scrollViewer = new ScrollViewer();
            popupBorder.Child = scrollViewer;
            // These template bindings read the ScrollViewer attached properties set on the
            // ComboBox, so scrolling is configured on the ComboBox itself.
            scrollViewer.Bind(ScrollViewer.HorizontalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty));
            scrollViewer.Bind(ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty));
            scrollViewer.Bind(ScrollViewer.IsDeferredScrollingEnabledProperty, new TemplateBinding(ScrollViewer.IsDeferredScrollingEnabledProperty));

            var itemsPresenter = new ItemsPresenter();
            scrollViewer.Content = itemsPresenter;
            itemsPresenter.Name = "PART_ItemsPresenter";
            nameScope.Register("PART_ItemsPresenter", itemsPresenter);
            itemsPresenter.Bind(Layoutable.MarginProperty, new DynamicResourceExtension("ComboBoxDropdownContentMargin").ProvideValue(serviceProvider));
            // The ComboBox's ItemsPanel reaches the presenter, which creates the item containers
            // inside the scroll viewer.
            itemsPresenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty));

            // The caller receives the root only; named parts are reachable through the registered
            // name scope.
            return root;
        }
    }
}
