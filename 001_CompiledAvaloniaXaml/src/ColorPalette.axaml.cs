/*
 * Builds the style set for a color palette control and its color list items, filling the given
 * Styles collection in place. A XAML runtime context carries the root object and a stack of parent
 * objects. Markup extensions such as bindings and dynamic resources read that stack when their
 * ProvideValue is called. Each style is pushed before its setter values are resolved and popped
 * before it is added to the collection. Templates are not built here: they hold factories that
 * call PaletteTemplateClosure methods when a template is applied.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Solrazo.ColorPicker;

namespace CompiledAvaloniaXaml
{
    public partial class ColorPickerStyles
    {
        public static unsafe void PopulateStyles(IServiceProvider serviceProvider, Styles styles)
        {
            // The context gets the caller's service provider, a one-element array of extra parent
            // services, and the avares URI that names the resource document this style set belongs
            // to.
            var context = new XamlIlContext.Context<Styles>(serviceProvider, new object[] { SingletonServices.Singleton },
                "avares://Solrazo.ColorPicker/ColorPicker/Themes/Controls/Fluent/ColorPalette.axaml");
            // Root and intermediate root both point at the collection being filled, so resolution
            // during population sees the Styles object as the document root.
            context.RootObject = styles;
            context.IntermediateRoot = styles;
            // This first push is balanced by the PopParent at the very end; every style pushed in
            // between is popped before the next one is pushed.
            context.PushParent(styles);

            var resources = new ResourceDictionary();
            // The merged dictionary comes from fc, given a root service provider built over this
            // same context, and it is attached before any style is added.
            resources.MergedDictionaries.Add((IResourceProvider)fc(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(context)));
            styles.Resources = resources;

            // ColorPalette
            var paletteStyle = new Style(x => x.OfType<ColorPalette>());
            // With the palette style on top of the parent stack, the dynamic resources and
            // bindings resolved below see it as their nearest parent.
            context.PushParent(paletteStyle);

            // The load and save icon templates are exposed as palette properties so the menu icons
            // further down can bind their ContentTemplate to them through the ancestor palette.
            paletteStyle.Add(new Setter(ColorPalette.LoadPaletteIconTemplateProperty, new DataTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&PaletteTemplateClosure.Build_1, context)
            }));

            paletteStyle.Add(new Setter(ColorPalette.SavePaletteIconTemplateProperty, new DataTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&PaletteTemplateClosure.Build_2, context)
            }));

            // One context menu holds add, remove, load and save items, with a separator between
            // remove and load. Each header is bound to a text property on the nearest ColorPalette
            // ancestor, so changing that property updates the menu text.
            var contextMenu = new ContextMenu();

            var addMenuItem = new MenuItem();
            contextMenu.Items.Add(addMenuItem);
            // Each menu item is given a fixed Name so it can be looked up by that name.
            addMenuItem.Name = "PART_AddMenuItem";
            addMenuItem.Bind(HeaderedSelectingItemsControl.HeaderProperty,
                new ReflectionBindingExtension("$parent[local:ColorPalette].AddColorContextMenuText").ProvideValue(context));

            var removeMenuItem = new MenuItem();
            contextMenu.Items.Add(removeMenuItem);
            removeMenuItem.Name = "PART_RemoveMenuItem";
            removeMenuItem.Bind(HeaderedSelectingItemsControl.HeaderProperty,
                new ReflectionBindingExtension("$parent[local:ColorPalette].RemoveColorContextMenuText").ProvideValue(context));

            contextMenu.Items.Add(new Separator());

            var loadPaletteMenuItem = new MenuItem();
            contextMenu.Items.Add(loadPaletteMenuItem);
            loadPaletteMenuItem.Name = "PART_LoadPaletteMenuItem";
            loadPaletteMenuItem.Bind(HeaderedSelectingItemsControl.HeaderProperty,
                new ReflectionBindingExtension("$parent[local:ColorPalette].LoadPaletteContextMenuText").ProvideValue(context));
            var loadPaletteIcon = new ContentControl();
            loadPaletteMenuItem.Icon = loadPaletteIcon;
            loadPaletteIcon.Bind(ContentControl.ContentTemplateProperty,
                new ReflectionBindingExtension("$parent[local:ColorPalette].LoadPaletteIconTemplate").ProvideValue(context));
            // A non-null Content object gives the bound ContentTemplate something to render; with
            // null content the presenter would have nothing to apply the template to.
            loadPaletteIcon.Content = new DataObject();

            var savePaletteMenuItem = new MenuItem();
            contextMenu.Items.Add(savePaletteMenuItem);
            savePaletteMenuItem.Name = "PART_SavePaletteMenuItem";
            savePaletteMenuItem.Bind(HeaderedSelectingItemsControl.HeaderProperty,
                new ReflectionBindingExtension("$parent[local:ColorPalette].SavePaletteContextMenuText").ProvideValue(context));
            var savePaletteIcon = new ContentControl();
            savePaletteMenuItem.Icon = savePaletteIcon;
            savePaletteIcon.Bind(ContentControl.ContentTemplateProperty,
                new ReflectionBindingExtension("$parent[local:ColorPalette].SavePaletteIconTemplate").ProvideValue(context));
            savePaletteIcon.Content = new DataObject();

            // The whole menu built above becomes the value of one ContextMenu setter on the
            // palette style.
            paletteStyle.Add(new Setter(Control.ContextMenuProperty, contextMenu));

            // The items panel is a deferred factory as well, so a panel is created each time the
            // template is applied rather than once here.
            paletteStyle.Add(new Setter(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&PaletteTemplateClosure.Build_3, context)
            }));
            paletteStyle.Add(new Setter(TextBlock.ForegroundProperty,
                new DynamicResourceExtension("SystemControlForegroundBaseHighBrush").ProvideValue(context)));
            // The background brush is made from a packed ARGB value instead of a resource, so it
            // does not change with the theme.
            paletteStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(16777215u)));
            paletteStyle.Add(new Setter(TemplatedControl.BorderBrushProperty,
                new DynamicResourceExtension("SystemControlForegroundBaseHighBrush").ProvideValue(context)));
            paletteStyle.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d, 0d, 0d, 0d)));
            // Horizontal scrolling is turned off and vertical scrolling appears only when needed,
            // so the items wrap into the palette's width.
            paletteStyle.Add(new Setter(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled));
            paletteStyle.Add(new Setter(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto));
            paletteStyle.Add(new Setter(TemplatedControl.FontSizeProperty,
                new DynamicResourceExtension("ControlContentThemeFontSize").ProvideValue(context)));
            paletteStyle.Add(new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&PaletteTemplateClosure.Build_4, context)
            }));

            // The style is popped before it is added, which leaves the Styles collection back on
            // top of the parent stack.
            context.PopParent();
            styles.Add(paletteStyle);

            // ColorListItem
            var itemStyle = new Style(x => x.OfType<ColorListItem>());
            context.PushParent(itemStyle);

            itemStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(16777215u)));
            // The border brush is bound to the item's own Background, so by default the border
            // takes the same color as the fill.
            itemStyle.Add(new Setter(TemplatedControl.BorderBrushProperty,
                new ReflectionBindingExtension("$self.Background").ProvideValue(context)));
            itemStyle.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(2d, 2d, 2d, 2d)));
            itemStyle.Add(new Setter(Layoutable.HeightProperty, 24d));

            // Item width is bound to the palette's Bounds.Width and passed through the converter
            // with the string parameter "10", so item widths follow the palette as it is resized.
            var itemWidthBinding = new ReflectionBindingExtension("$parent[local:ColorPalette].Bounds.Width");
            itemWidthBinding.Converter = (IValueConverter)new DivideDoubleToDoubleConverter().ProvideValue(context);
            itemWidthBinding.ConverterParameter = "10";
            itemStyle.Add(new Setter(Layoutable.WidthProperty, itemWidthBinding.ProvideValue(context)));

            itemStyle.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0d, 0d, 0d, 0d)));
            itemStyle.Add(new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&PaletteTemplateClosure.Build_5, context)
            }));

            context.PopParent();
            styles.Add(itemStyle);

            // ColorListItem.Add
            var addItemStyle = new Style(x => x.OfType<ColorListItem>().Class("Add"));
            context.PushParent(addItemStyle);

            addItemStyle.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(16777215u)));
            addItemStyle.Add(new Setter(TemplatedControl.BorderBrushProperty,
                new ReflectionBindingExtension("$self.Background").ProvideValue(context)));
            addItemStyle.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1d, 1d, 1d, 1d)));
            addItemStyle.Add(new Setter(Layoutable.HeightProperty, 24d));

            var addItemWidthBinding = new ReflectionBindingExtension("$parent[local:ColorPalette].Bounds.Width");
            addItemWidthBinding.Converter = (IValueConverter)new DivideDoubleToDoubleConverter().ProvideValue(context);
            addItemWidthBinding.ConverterParameter = "10";
            addItemStyle.Add(new Setter(Layoutable.WidthProperty, addItemWidthBinding.ProvideValue(context)));

            addItemStyle.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(4d, 4d, 4d, 4d)));
            addItemStyle.Add(new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                    (nint)(delegate*<IServiceProvider, object>)&PaletteTemplateClosure.Build_6, context)
            }));

            context.PopParent();
            styles.Add(addItemStyle);

            // ColorListItem:pointerover /template/ Border
            var pointerOverStyle = new Style(x => x.OfType<ColorListItem>().Class(":pointerover").Template().OfType<Border>());
            context.PushParent(pointerOverStyle);
            pointerOverStyle.Add(new Setter(Border.BorderBrushProperty,
                new DynamicResourceExtension("SystemAccentColor").ProvideValue(context)));
            context.PopParent();
            styles.Add(pointerOverStyle);

            // ColorListItem:pressed /template/ Border
            var pressedStyle = new Style(x => x.OfType<ColorListItem>().Class(":pressed").Template().OfType<Border>());
            context.PushParent(pressedStyle);
            // Pressing changes the template Border's fill; pointer-over and selected change only
            // its border brush.
            pressedStyle.Add(new Setter(Border.BackgroundProperty,
                new DynamicResourceExtension("SystemControlHighlightListMediumBrush").ProvideValue(context)));
            context.PopParent();
            styles.Add(pressedStyle);

            // ColorListItem:selected /template/ Border
            var selectedStyle = new Style(x => x.OfType<ColorListItem>().Class(":selected").Template().OfType<Border>());
            context.PushParent(selectedStyle);
            // Selected uses the same accent resource as pointer-over, so a selected item under the
            // pointer looks no different.
            selectedStyle.Add(new Setter(Border.BorderBrushProperty,
                new DynamicResourceExtension("SystemAccentColor").ProvideValue(context)));
            context.PopParent();
            styles.Add(selectedStyle);

            // Removes the Styles collection pushed at the start, leaving the parent stack empty.
            context.PopParent();
        }
    }
}
