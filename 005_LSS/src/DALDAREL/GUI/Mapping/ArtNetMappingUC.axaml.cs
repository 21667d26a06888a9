/*
 * Builds, in code, the visual tree for one device row of the ArtNet mapping view: a bordered
 * two-row grid with a description label and edit and delete buttons above a single-selection list
 * of strips. BuildMappingView wraps the incoming service provider in a MappingViewContext and
 * takes the owning ArtNetMappingUC from its root object provider. It wires the buttons' Click and
 * the list's SelectionChanged to that control's handlers. AddStripListStyles gives the strip list
 * its own styles, whose image setters load bitmaps through the same context acting as a type
 * descriptor context. The list's item template hands each strip's layout to BuildMappingLayout
 * with the same services.
 */
namespace LSS.GUI.Mapping
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Presenters;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Interactivity;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml;
    using Avalonia.Markup.Xaml.Converters;
    using Avalonia.Markup.Xaml.Templates;
    using Avalonia.Markup.Xaml.XamlIl.Runtime;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Styling;

    public partial class ArtNetMappingUC : DockWidget
    {
        private partial class MappingViewBuilder
        {
            /// <summary>
            /// Builds the visual tree for one device row in code. The data context is expected to
            /// be a device view model exposing IsValid, Description, AStrips and SelectedStrip. The
            /// root control is resolved from the service provider so that button clicks and
            /// selection changes reach handlers on the owning ArtNetMappingUC.
            /// </summary>
            /// <summary>
            /// The context a device row is built in: the services of the one it is made in (the
            /// owning ArtNetMappingUC as root object), and the type descriptor context the row's
            /// image setters load their assets through.
            /// </summary>
            private sealed class MappingViewContext : XamlRuntime.XamlContext<ArtNetMappingUC>, ITypeDescriptorContext
            {
                public MappingViewContext(IServiceProvider serviceProvider) : base(serviceProvider) { }

                /// <summary>
                /// The ITypeDescriptorContext members are minimal: Instance exposes the root
                /// object, so a converter given this context sees the owning ArtNetMappingUC; there
                /// is no container or property descriptor, and OnComponentChanging always returns
                /// false.
                /// </summary>
                public IContainer? Container => null;
                public object? Instance => RootObject;
                public PropertyDescriptor? PropertyDescriptor => null;
                public bool OnComponentChanging() => false;
                public void OnComponentChanged() { }
            }

            /// <summary>
            /// Each call makes a fresh context over the given provider, so every built row has its
            /// own context.
            /// </summary>
            private static MappingViewContext CreateContext(IServiceProvider serviceProvider) => new(serviceProvider);

            /// <summary>
            /// Marked unsafe only because the item template takes the address of BuildMappingLayout
            /// as a function pointer. The root Border is returned as object.
            /// </summary>
            public static unsafe object BuildMappingView(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                // The same context object serves both roles; the casts only change the static type
                // and create nothing new.
                var services = (IServiceProvider)context;
                var typeContext = (ITypeDescriptorContext)context;
                // If the provider has no IRootObjectProvider, GetService returns null and reading
                // RootObject throws NullReferenceException; a root of another type throws
                // InvalidCastException.
                var root = (ArtNetMappingUC)((IRootObjectProvider)services.GetService(typeof(IRootObjectProvider))).RootObject;

                var border = new Border();
                border.Classes.Add("groupListBoxItem");
                // The leading "!" negates the bound IsValid, so the "invalid" class is present
                // only while IsValid is false; the style added next changes the background only
                // while that class is set.
                border.BindClass("invalid", new Binding("!IsValid"), null);
                border.Styles.Add(CreateStyle(
                    x => x.OfType<Border>().Class("invalid"),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFAA8080))));

                // Row 0 holds the controls and row 1 holds the strip list; both are Auto, so the
                // row is as tall as its content. The fully transparent brush still counts as a
                // background, so empty areas of the grid stay hit-testable.
                var outerGrid = new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,Auto"),
                    Background = new ImmutableSolidColorBrush(0x00FFFFFF)
                };
                border.Child = outerGrid;

                // The star column 1 holds nothing and takes the spare width, which pushes the
                // buttons in columns 2 and 3 to the right edge while the label stays in column 0.
                var controlsGrid = new Grid
                {
                    Height = 38,
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
                };
                controlsGrid.Classes.Add("controls");
                Grid.SetRow(controlsGrid, 0);
                outerGrid.Children.Add(controlsGrid);

                var descriptionLabel = new Label
                {
                    Margin = new Thickness(0),
                    Height = 38,
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.Classes.Add("subItemLabel");
                // With no explicit source, the binding reads Description from the row's data
                // context, the device view model.
                descriptionLabel.Bind(ContentControl.ContentProperty, new Binding("Description"));
                controlsGrid.Children.Add(descriptionLabel);

                // Both buttons go to the root control's handlers, so every row reports to the same
                // ArtNetMappingUC; CreateDeviceButton binds each button's CommandParameter to the
                // row's data context, which lets one handler serve all rows.
                controlsGrid.Children.Add(CreateDeviceButton("editDevice", 2, root.OnEditDevice));
                controlsGrid.Children.Add(CreateDeviceButton("deleteDevice", 3, root.OnRemoveDevice));

                var listBoxPanel = new Border();
                Grid.SetRow(listBoxPanel, 1);
                listBoxPanel.Classes.Add("ListBoxPanel");
                outerGrid.Children.Add(listBoxPanel);

                var stripList = new ListBox
                {
                    Name = "lbStrips",
                    SelectionMode = SelectionMode.Single,
                    Background = new ImmutableSolidColorBrush(0x00FFFFFF)
                };
                // Registration under "lbStrips" happens only when the provider supplies an
                // INameScope; without one it is skipped silently because of the null-conditional
                // call.
                listBoxPanel.Child = stripList;
                (services.GetService(typeof(INameScope)) as INameScope)?.Register("lbStrips", stripList);
                stripList.Bind(ItemsControl.ItemsSourceProperty, new Binding("AStrips"));
                // TwoWay means a click in the list writes SelectedStrip back to the device view
                // model, and a change to SelectedStrip in the view model moves the list's
                // selection.
                stripList.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedStrip") { Mode = BindingMode.TwoWay });
                // Each row's list subscribes the same root handler, so the handler receives events
                // from every device's list and must use the sender to tell them apart.
                stripList.SelectionChanged += root.lbStrips_SelectionChanged;
                // With horizontal scrolling disabled, items are measured against the list's width
                // instead of unlimited width, so content that is too wide has to fit or wrap
                // rather than scroll sideways.
                ScrollViewer.SetHorizontalScrollBarVisibility(stripList, ScrollBarVisibility.Disabled);
                // Makes the list a target for drag-and-drop events; the "dragOverStrip" styles
                // below only show if that class is put on an item.
                DragDrop.SetAllowDrop(stripList, true);
                // Added to the list's own Styles, so these selectors match only inside this list
                // and not elsewhere in the row or the window.
                AddStripListStyles(stripList.Styles, typeContext);
                // The template applies only to items of type ArtNetStripVM. Its content is a
                // deferred factory: each time an item needs its visuals, BuildMappingLayout is
                // called with this row's services, so every item gets a new control tree.
                stripList.ItemTemplate = new DataTemplate
                {
                    DataType = typeof(ArtNetStripVM),
                    Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
                        (IntPtr)(delegate*<IServiceProvider, object>)&BuildMappingLayout,
                        services)
                };

                return border;
            }

            /// <summary>
            /// Builds a 28 by 28 borderless, transparent button at the given grid column. Its
            /// content is an Image with no Source set here, so what it shows depends on styles that
            /// match className.
            /// </summary>
            private static Button CreateDeviceButton(string className, int column, EventHandler<RoutedEventArgs> onClick)
            {
                var button = new Button
                {
                    Width = 28,
                    Height = 28,
                    BorderThickness = new Thickness(0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    CornerRadius = new CornerRadius(0),
                    Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                    Content = new Image()
                };
                Grid.SetColumn(button, column);
                button.Classes.Add(className);
                // A Binding with no path binds to the data context itself, so the parameter is the
                // whole device view model the row was built for.
                button.Bind(Button.CommandParameterProperty, new Binding());
                button.Click += onClick;
                return button;
            }

            /// <summary>
            /// Order matters: when two styles in the same collection set the same property on a
            /// control, the one added later wins. For example, the hover image for "edit" follows
            /// the plain one, and the selected variants follow both. Each call loads eight bitmaps,
            /// so every row built loads its own copies.
            /// </summary>
            private static void AddStripListStyles(Styles styles, ITypeDescriptorContext typeContext)
            {
                // Buttons in the list get a transparent background; hover tints go on the
                // template's ContentPresenter further below.
                styles.Add(CreateStyle(
                    x => x.OfType<Button>(),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Label>().Class("subItemLabel"),
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF))));

                // The Template() step reaches into the button's own template, so the tint is drawn
                // on the ContentPresenter rather than on the Button.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("edit").Class(":pointerover").Template().OfType<ContentPresenter>(),
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x55FFFFFF))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("edit").Descendant().OfType<Image>(),
                    new Setter(Layoutable.WidthProperty, 16d),
                    new Setter(Layoutable.HeightProperty, 16d),
                    new Setter(Image.SourceProperty, LoadImage(typeContext, "/Assets/edit-white-dark.png"))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("edit").Class(":pointerover").Descendant().OfType<Image>(),
                    new Setter(Image.SourceProperty, LoadImage(typeContext, "/Assets/edit-white.png"))));

                // On selected items the hover tint uses a darker brush; it comes after the plain
                // hover style, so it takes precedence when an item is both selected and hovered.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Button>().Class("edit").Class(":pointerover").Template().OfType<ContentPresenter>(),
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x33000000))));

                // The Child() step matches only when the item's direct child is a Grid with the
                // "listBoxItem" class, so these selected-state images depend on the layout
                // BuildMappingLayout builds.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Button>().Class("edit").Descendant().OfType<Image>(),
                    new Setter(Image.SourceProperty, LoadImage(typeContext, "/Assets/edit-dark-black.png"))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Button>().Class("edit").Class(":pointerover").Descendant().OfType<Image>(),
                    new Setter(Image.SourceProperty, LoadImage(typeContext, "/Assets/edit-dark-highlight.png"))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("delete").Class(":pointerover").Template().OfType<ContentPresenter>(),
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x55FFFFFF))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("delete").Descendant().OfType<Image>(),
                    new Setter(Layoutable.WidthProperty, 16d),
                    new Setter(Layoutable.HeightProperty, 16d),
                    new Setter(Image.SourceProperty, LoadImage(typeContext, "/Assets/deleteIconWhite.png"))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("delete").Class(":pointerover").Descendant().OfType<Image>(),
                    new Setter(Image.SourceProperty, LoadImage(typeContext, "/Assets/deleteIconHighlightedWhite.png"))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Button>().Class("delete").Class(":pointerover").Template().OfType<ContentPresenter>(),
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x33000000))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Button>().Class("delete").Descendant().OfType<Image>(),
                    new Setter(Image.SourceProperty, LoadImage(typeContext, "/Assets/deleteIconBlack.png"))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Button>().Class("delete").Class(":pointerover").Descendant().OfType<Image>(),
                    new Setter(Image.SourceProperty, LoadImage(typeContext, "/Assets/deleteIconHighlightedBlack.png"))));

                // Selected items switch the sub-item label from white to black. This overrides the
                // white foreground set earlier for all items, because this style is added later.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Label>().Class("subItemLabel"),
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF000000))));

                // The sub-item border has three looks: normal here, pointer-over next, then
                // selected. Selected is added last, so it wins when an item is both hovered and
                // selected.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Border>().Class("subItemBorder"),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF282828)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF585858))));

                // Fixes the WrapPanel inside the sub-item border at 25 units high with no margin,
                // so wrapped content beyond that height is not given extra room.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Border>().Class("subItemBorder").Descendant().OfType<WrapPanel>(),
                    new Setter(Layoutable.MarginProperty, new Thickness(0)),
                    new Setter(Layoutable.HeightProperty, 25d)));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":pointerover").Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Border>().Class("subItemBorder"),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF999999)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF484848))));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("listBoxItem").Descendant().OfType<Border>().Class("subItemBorder"),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFCCCCCC))));

                // Zero margin and padding let the item's content fill the item; a transparent
                // background keeps the item itself from painting behind the sub-item border.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>(),
                    new Setter(Layoutable.MarginProperty, new Thickness(0)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00000000))));

                // Scroll bars in the list may hide themselves when not in use.
                styles.Add(CreateStyle(
                    x => x.OfType<ScrollBar>(),
                    new Setter(ScrollBar.AllowAutoHideProperty, true)));

                // "subTopMargin" panels are 1 unit high and transparent by default; the next style
                // turns them white only when the item itself carries the "subTopMargin" class,
                // drawing a thin line above that item.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Panel>().Class("subTopMargin"),
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                    new Setter(Layoutable.HeightProperty, 1d)));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class("subTopMargin").Descendant().OfType<Panel>().Class("subTopMargin"),
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                    new Setter(Layoutable.HeightProperty, 1d)));

                // Same pattern for the bottom line: transparent by default, white when the item
                // carries "dragOverStrip".
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Descendant().OfType<Panel>().Class("subBottomMargin"),
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                    new Setter(Layoutable.HeightProperty, 1d)));

                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class("dragOverStrip").Descendant().OfType<Panel>().Class("subBottomMargin"),
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                    new Setter(Layoutable.HeightProperty, 1d)));

                // A dragged-over item also gets a grey background on its "subItemGrid", alongside
                // the white bottom line.
                styles.Add(CreateStyle(
                    x => x.OfType<ListBoxItem>().Class("dragOverStrip").Descendant().OfType<Grid>().Class("subItemGrid"),
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0xFFAAAAAA))));
            }

            /// <summary>
            /// Adds the setters to a new Style in the order given; passing no setters yields a
            /// style that matches but changes nothing.
            /// </summary>
            private static Style CreateStyle(Func<Selector, Selector> selector, params Setter[] setters)
            {
                var style = new Style(selector);
                foreach (var setter in setters)
                {
                    style.Add(setter);
                }
                return style;
            }

            private static IImage LoadImage(ITypeDescriptorContext typeContext, string path)
            {
                // The context is passed to BitmapTypeConverter so it can resolve the asset path
                // through the context's services; invariant culture keeps conversion independent
                // of the user's locale.
                return (IImage)new BitmapTypeConverter().ConvertFrom(typeContext, CultureInfo.InvariantCulture, path);
            }
        }
    }
}
