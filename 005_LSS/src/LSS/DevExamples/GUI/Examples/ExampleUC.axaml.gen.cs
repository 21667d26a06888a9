/*
 * Builds the complete visual tree and style set of ExampleUC in code. The result is a dark panel
 * with a text box, a spin box, a list of objects and a list of groups, each bound to paths under
 * AppContext on the control itself. InitializeComponent2 receives the instance to fill and a
 * service provider. It wraps construction in BeginInit/EndInit, registers named controls in a
 * fresh NameScope, and attaches that scope to the root only at the end. Every data binding finds
 * the root through that scope by the name selfUC. User actions leave through handlers on the
 * instance, and both lists get their item views lazily from ExampleItemTemplates.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using FenbeRa.GUIUtils;

namespace LSS.DevExamples.GUI.Examples {
    
    
    public partial class ExampleUC : global::LSS.GUI.DockWidget {
        
        /// <summary>
        /// The serviceProvider is not used for the controls themselves; it is passed on to the two
        /// item template factories so that item views built later get the same context.
        /// </summary>
        private static void InitializeComponent2(IServiceProvider serviceProvider, ExampleUC rootInstance) {
            // One scope holds every name registered below. The SelfBinding helper resolves element
            // names through it, so it must exist before any binding is created.
            var nameScope = new NameScope();

            // Every data binding in the panel goes through this helper. The source is the element
            // named selfUC, which is the root itself, so a path such as
            // AppContext.WEExamples.ExampleList reads the AppContext property of this control. The
            // scope is held only weakly, so the binding does not keep the scope alive by itself.
            Binding SelfBinding(string path) => new Binding(path) {
                ElementName = "selfUC",
                NameScope = new WeakReference<INameScope>(nameScope)
            };

            // Looks in the panel's resource scope first and falls back to the application. Without
            // an application or the resource it returns null, and the setter then gets a null brush. A colour
            // resource is given as its brush, as compiled markup converts it.
            object FindStaticResource(string key) {
                if (!rootInstance.TryFindResource(key, out var value))
                    Application.Current?.TryFindResource(key, out value);
                return value is Color color ? new ImmutableSolidColorBrush(color) : value;
            }

            IImage LoadAsset(string path) => new Bitmap(AssetLoader.Open(new Uri("avares://LSS4" + path)));

            // Batches property initialisation until EndInit at the end, so the control is not
            // reported as initialised while its tree is half built.
            rootInstance.BeginInit();
            // The name and its registration are what SelfBinding's ElementName "selfUC" resolves
            // to. Renaming one without the other leaves every binding without a source.
            rootInstance.Name = "selfUC";
            nameScope.Register("selfUC", rootInstance);
            // The brush takes one packed ARGB value, with the leading byte as alpha. The same rule
            // makes the 0x00FFFFFF brushes used below fully transparent.
            rootInstance.Background = new ImmutableSolidColorBrush(0xFF333333u);

            // These styles sit on the root, so they reach every descendant. When two styles match
            // the same control and set the same property, the one added later wins; Avalonia
            // orders styles this way rather than by selector specificity. For example, a Label
            // first gets width 120 here, and a Label with class formItemLabel then gets width 60
            // from the next style, because that style comes later.
            var styles = rootInstance.Styles;
            styles.Add(new Style(x => x.OfType<Label>()) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 120d)
                }
            });
            styles.Add(new Style(x => x.OfType<Label>().Class("formItemLabel")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 60d),
                    new Setter(TemplatedControl.FontSizeProperty, 11d)
                }
            });
            // Only tooltip-classed TextBlocks inside a selected list item are affected. Outside a
            // selected item, the text keeps the foreground it inherits.
            styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<TextBlock>().Class("tooltip")) {
                Setters = {
                    new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFF000000u))
                }
            });
            // This is the base size for every Button in the panel. Class styles added after it
            // override it. A normalButton first matches this 20 by 20 style and then the later 90
            // by 28 style, so it ends up 90 by 28.
            styles.Add(new Style(x => x.OfType<Button>()) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 20d),
                    new Setter(Layoutable.HeightProperty, 20d),
                    new Setter(Layoutable.MarginProperty, new Thickness(2d)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0d)),
                    new Setter(TemplatedControl.FontSizeProperty, 10d)
                }
            });
            // The delete button has no border, and its background is transparent, so only its icon
            // shows.
            styles.Add(new Style(x => x.OfType<Button>().Class("delete")) {
                Setters = {
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d)),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))
                }
            });
            // The border brush is looked up once, while the styles are built. If BorderColor is
            // found neither on the panel nor on the application, the setter receives null.
            styles.Add(new Style(x => x.OfType<Button>().Class("normalButton")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 90d),
                    new Setter(Layoutable.HeightProperty, 28d),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1d)),
                    new Setter(TemplatedControl.BorderBrushProperty, FindStaticResource("BorderColor")),
                    new Setter(Layoutable.MarginProperty, new Thickness(2d))
                }
            });
            // Square icon buttons of 22 by 22 with square corners. The insert button below uses
            // this class, and the size overrides the base 20 by 20 because this style is later.
            styles.Add(new Style(x => x.OfType<Button>().Class("tinyButton")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 22d),
                    new Setter(Layoutable.HeightProperty, 22d),
                    new Setter(Layoutable.MarginProperty, new Thickness(2d)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0d)),
                    new Setter(TemplatedControl.FontSizeProperty, 12d),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0d)),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(TemplatedControl.BorderBrushProperty, FindStaticResource("BorderColor"))
                }
            });
            // The selector reaches through the button's control template to its ContentPresenter,
            // so the hover colours apply to the part that is actually drawn. The Button's own
            // Background setting is not what changes on hover.
            styles.Add(new Style(x => x.OfType<Button>().Class("tinyButton").Class(":pointerover").Template().OfType<ContentPresenter>()) {
                Setters = {
                    new Setter(ContentPresenter.BorderBrushProperty, FindStaticResource("HighlightedColor2")),
                    new Setter(ContentPresenter.BackgroundProperty, FindStaticResource("HighlightedColor"))
                }
            });
            styles.Add(new Style(x => x.OfType<Button>().Class("tinyButton").Class(":disabled").Template().OfType<ContentPresenter>()) {
                Setters = {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(ContentPresenter.BorderBrushProperty, FindStaticResource("BorderColor"))
                }
            });
            // Sets the size of icons inside tiny buttons to 12 by 12, leaving 5 units on each side
            // within the 22 by 22 button.
            styles.Add(new Style(x => x.OfType<Button>().Class("tinyButton").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 12d),
                    new Setter(Layoutable.HeightProperty, 12d)
                }
            });
            // This class is a wider variant of tinyButton for short text captions: 60 wide and 22
            // high, with the same flat, square look.
            styles.Add(new Style(x => x.OfType<Button>().Class("tinyButtonWithText")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 60d),
                    new Setter(Layoutable.HeightProperty, 22d),
                    new Setter(TemplatedControl.FontSizeProperty, 12d),
                    new Setter(Layoutable.MarginProperty, new Thickness(2d)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0d)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0d)),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(TemplatedControl.BorderBrushProperty, FindStaticResource("BorderColor"))
                }
            });
            styles.Add(new Style(x => x.OfType<Button>().Class("tinyButtonWithText").Class(":pointerover").Template().OfType<ContentPresenter>()) {
                Setters = {
                    new Setter(ContentPresenter.BorderBrushProperty, FindStaticResource("HighlightedColor2")),
                    new Setter(ContentPresenter.BackgroundProperty, FindStaticResource("HighlightedColor"))
                }
            });
            styles.Add(new Style(x => x.OfType<Button>().Class("tinyButton").Class(":disabled").Template().OfType<ContentPresenter>()) {
                Setters = {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(ContentPresenter.BorderBrushProperty, FindStaticResource("BorderColor"))
                }
            });
            // A larger icon button at 28 by 28 with font size 14. The next two styles give it the
            // same hover colours as tinyButton and 16 by 16 icons.
            styles.Add(new Style(x => x.OfType<Button>().Class("smallButton")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 28d),
                    new Setter(Layoutable.HeightProperty, 28d),
                    new Setter(Layoutable.MarginProperty, new Thickness(2d)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0d)),
                    new Setter(TemplatedControl.FontSizeProperty, 14d),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0d)),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(TemplatedControl.BorderBrushProperty, FindStaticResource("BorderColor"))
                }
            });
            styles.Add(new Style(x => x.OfType<Button>().Class("smallButton").Class(":pointerover").Template().OfType<ContentPresenter>()) {
                Setters = {
                    new Setter(ContentPresenter.BorderBrushProperty, FindStaticResource("HighlightedColor2")),
                    new Setter(ContentPresenter.BackgroundProperty, FindStaticResource("HighlightedColor"))
                }
            });
            styles.Add(new Style(x => x.OfType<Button>().Class("smallButton").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 16d),
                    new Setter(Layoutable.HeightProperty, 16d)
                }
            });
            // Keeps the presenter behind the edit button transparent while hovered, so hover
            // feedback comes only from the icon swap below.
            styles.Add(new Style(x => x.OfType<Button>().Class("edit").Class(":pointerover").Template().OfType<ContentPresenter>()) {
                Setters = {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))
                }
            });
            // The icon of an edit button comes entirely from styles, not from the button's
            // content. The pointerover style after it replaces the source while hovered.
            styles.Add(new Style(x => x.OfType<Button>().Class("edit").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 14d),
                    new Setter(Layoutable.HeightProperty, 14d),
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/edit-white-dark.png"))
                }
            });
            // This style is declared after the plain edit icon style, so while hovered its source
            // wins over the one set there.
            styles.Add(new Style(x => x.OfType<Button>().Class("edit").Class(":pointerover").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/edit-white.png"))
                }
            });
            styles.Add(new Style(x => x.OfType<Button>().Class("delete").Class(":pointerover").Template().OfType<ContentPresenter>()) {
                Setters = {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))
                }
            });
            // The delete icon works the same way as the edit icon: a 10 by 10 image whose source
            // is swapped by the later pointerover style.
            styles.Add(new Style(x => x.OfType<Button>().Class("delete").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 10d),
                    new Setter(Layoutable.HeightProperty, 10d),
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/deleteIconWhite.png"))
                }
            });
            styles.Add(new Style(x => x.OfType<Button>().Class("delete").Class(":pointerover").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/deleteIconHighlightedWhite.png"))
                }
            });
            // This class is applied to the Borders that frame both lists. The style gives them a
            // one-unit border and a 2-unit margin.
            styles.Add(new Style(x => x.OfType<Border>().Class("ListBoxPanel")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF000000u)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF999999u)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1d)),
                    new Setter(Layoutable.MarginProperty, new Thickness(2d))
                }
            });

            // There are five rows. The text row and the spin row size to their content, the object
            // list gets a fixed height of 200, and the group list takes whatever height remains.
            var rootGrid = new Grid {
                RowDefinitions = new RowDefinitions("Auto,Auto,200,*,Auto"),
                Margin = new Thickness(4d)
            };
            // Assigning Content makes the grid the single child of the panel. Every other control
            // is then reached by adding it to this grid or to one of its sub-grids.
            rootInstance.Content = rootGrid;

            // Text row
            var textGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            // The label column is Auto, and the text box column is star. The text box therefore
            // fills what is left after the Label, whose width is 120 from the root Label style.
            Grid.SetRow(textGrid, 0);
            rootGrid.Children.Add(textGrid);

            var textLabel = new Label { Content = "Example text" };
            Grid.SetColumn(textLabel, 0);
            textGrid.Children.Add(textLabel);

            // Registering the name lets lookups by name find the text box in the scope, which is
            // attached to the root at the end.
            var exampleTextBox = new TextBox { Name = "exampleTextBox" };
            Grid.SetColumn(exampleTextBox, 1);
            exampleTextBox.Classes.Add("standard");
            nameScope.Register("exampleTextBox", exampleTextBox);
            // The text comes from the example workspace object reached through AppContext. If any
            // step of the path is null, the binding has no value to show.
            exampleTextBox.Bind(TextBox.TextProperty, SelfBinding("AppContext.WEExamples.ExampleWorkspaceObject.ExampleTextReadonly"));
            // PropertyChanged fires for every Avalonia property of the text box, not only Text.
            // The handler receives all of them.
            exampleTextBox.PropertyChanged += rootInstance.exampleTextBox_PropertyChanged;
            textGrid.Children.Add(exampleTextBox);

            // Spinbox row
            var numberGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            Grid.SetRow(numberGrid, 1);
            rootGrid.Children.Add(numberGrid);

            var numberLabel = new Label { Content = "Example spinbox" };
            Grid.SetColumn(numberLabel, 0);
            numberGrid.Children.Add(numberLabel);

            // Values are limited to the range 0 to 50, and the buttons step by 0.1. The format
            // shows two decimals: a value of 3.14159 is displayed as 3.14, and stepping up from
            // 49.95 stops at 50.
            var exampleNumericUpDown = new NumericUpDown {
                Name = "exampleNumericUpDown",
                Background = new ImmutableSolidColorBrush(0xFF0088FFu),
                FormatString = "0.00",
                Increment = 0.1m,
                Minimum = 0m,
                Maximum = 50m
            };
            Grid.SetColumn(exampleNumericUpDown, 1);
            nameScope.Register("exampleNumericUpDown", exampleNumericUpDown);
            // The value shown is the number from the example workspace object. Changes made by the
            // user are reported through the ValueChanged handler on the next line.
            exampleNumericUpDown.Bind(NumericUpDown.ValueProperty, SelfBinding("AppContext.WEExamples.ExampleWorkspaceObject.ExampleDoubleNumberReadonly"));
            exampleNumericUpDown.ValueChanged += rootInstance.exampleNumericUpDown_ValueChanged;
            // Sets the HandleWheelWhenNotFocused attached value of NumberEditBehavior to true for
            // this spin box.
            NumberEditBehavior.SetHandleWheelWhenNotFocused(exampleNumericUpDown, true);
            numberGrid.Children.Add(exampleNumericUpDown);

            // List of objects
            var objectsGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto") };
            Grid.SetRow(objectsGrid, 2);
            rootGrid.Children.Add(objectsGrid);

            // The header label is wrapped in a Border that has no class, so none of the Border
            // class styles in this file apply to it.
            var objectsHeader = new Border { Child = new Label { Content = "List of objects" } };
            Grid.SetRow(objectsHeader, 0);
            objectsGrid.Children.Add(objectsHeader);

            // The ListBoxPanel class gives this frame its background, border and margin. Row 1 is
            // star, so the list inside fills the 200-unit row minus the header and the buttons.
            var objectsPanel = new Border();
            Grid.SetRow(objectsPanel, 1);
            objectsPanel.Classes.Add("ListBoxPanel");
            objectsGrid.Children.Add(objectsPanel);

            // The list of objects, with a single selection whose selected item is connected to
            // AppContext.SelExampleListItem through BindingHelpers.
            var exampleListBox = new ListBox { Name = "exampleListBox" };
            nameScope.Register("exampleListBox", exampleListBox);
            // The items come from AppContext.WEExamples.ExampleList. Each item is shown with the
            // item template set further down.
            exampleListBox.Bind(ItemsControl.ItemsSourceProperty, SelfBinding("AppContext.WEExamples.ExampleList"));
            BindingHelpers.BindSelectedItem(exampleListBox, SelfBinding("AppContext.SelExampleListItem"));
            exampleListBox.SelectionChanged += rootInstance.exampleListBox_SelectionChanged;
            exampleListBox.SelectionMode = SelectionMode.Single;
            // With a transparent background, the list lets the ListBoxPanel background of its
            // frame show through.
            exampleListBox.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            // With horizontal scrolling disabled, items are measured to the visible width instead
            // of unbounded width. Wrap panels inside items therefore wrap instead of growing
            // sideways.
            ScrollViewer.SetHorizontalScrollBarVisibility(exampleListBox, ScrollBarVisibility.Disabled);
            exampleListBox.BorderThickness = new Thickness(0d);
            // Turns on drop events for the list, which lets items be dropped onto it.
            DragDrop.SetAllowDrop(exampleListBox, true);
            exampleListBox.Margin = new Thickness(0d);
            exampleListBox.Padding = new Thickness(4d, 0d, 4d, 0d);

            // These styles belong to the list, so they affect only controls inside it. Being
            // nearer to those controls than the root styles, they take precedence where both set
            // the same property.
            var listStyles = exampleListBox.Styles;
            listStyles.Add(new Style(x => x.OfType<Button>()) {
                Setters = {
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu))
                }
            });
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Label>().Class("subItemLabel")) {
                Setters = {
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu))
                }
            });
            // Inside a selected item, the edit and delete icons switch to their dark and black
            // image files. The same happens to the label foreground set a few styles below.
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Button>().Class("edit").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/edit-dark.png"))
                }
            });
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Button>().Class("edit").Class(":pointerover").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/edit-dark.png"))
                }
            });
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Button>().Class("delete").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/deleteIconBlack.png"))
                }
            });
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Button>().Class("delete").Class(":pointerover").Descendant().OfType<Image>()) {
                Setters = {
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/deleteIconHighlightedBlack.png"))
                }
            });
            // The subItemLabel foreground set here for selected items comes after the general
            // subItemLabel style, so it overrides that style's foreground.
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Label>().Class("subItemLabel")) {
                Setters = {
                    new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF000000u))
                }
            });
            // Each subItemBorder inside an exampleListBoxItem grid starts with a background and
            // border of the same colour, so the border only becomes visible when the hover or
            // selection style changes its brush.
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Border>().Class("subItemBorder")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF282828u)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1d)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF282828u))
                }
            });
            // Fixes the height of each wrap panel inside a sub-item border at 25 and removes its
            // margin.
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Border>().Class("subItemBorder").Descendant().OfType<WrapPanel>()) {
                Setters = {
                    new Setter(Layoutable.MarginProperty, new Thickness(0d)),
                    new Setter(Layoutable.HeightProperty, 25d)
                }
            });
            // The hover and selection styles both match a selected item under the pointer. The
            // selection style is declared after this one, so its brushes win in that case.
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Border>().Class("subItemBorder")) {
                Setters = {
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF999999u)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF484848u))
                }
            });
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Grid>().Class("exampleListBoxItem").Descendant().OfType<Border>().Class("subItemBorder")) {
                Setters = {
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFCCCCCCu))
                }
            });
            // Every item of the list gets zero margin and padding and a fully transparent
            // background (an ARGB value of 0). The look of an item then comes from its template's
            // borders, not from the ListBoxItem.
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>()) {
                Setters = {
                    new Setter(Layoutable.MarginProperty, new Thickness(0d)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0d)),
                    new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0u))
                }
            });
            // The list's scroll bars may hide themselves when not in use.
            listStyles.Add(new Style(x => x.OfType<ScrollBar>()) {
                Setters = {
                    new Setter(ScrollBar.AllowAutoHideProperty, true)
                }
            });
            // By default, the subTopMargin strip inside an item is one unit high and transparent.
            // The style after it changes the brush when the ListBoxItem itself carries the
            // subTopMargin class. Because that style is later, it wins for the same Panel.
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Panel>().Class("subTopMargin")) {
                Setters = {
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(Layoutable.HeightProperty, 1d)
                }
            });
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class("subTopMargin").Descendant().OfType<Panel>().Class("subTopMargin")) {
                Setters = {
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu)),
                    new Setter(Layoutable.HeightProperty, 1d)
                }
            });
            // The subBottomMargin strip follows the same two-step rule as subTopMargin:
            // transparent by default, and given the other brush when the item carries the
            // subBottomMargin class.
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Panel>().Class("subBottomMargin")) {
                Setters = {
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(Layoutable.HeightProperty, 1d)
                }
            });
            listStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class("subBottomMargin").Descendant().OfType<Panel>().Class("subBottomMargin")) {
                Setters = {
                    new Setter(Panel.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFFu)),
                    new Setter(Layoutable.HeightProperty, 1d)
                }
            });

            // The template has no data type, so it is used for every item. The factory defers
            // building: ExampleItemTemplates.BuildView runs once for each item view created, not
            // here.
            exampleListBox.ItemTemplate = new DataTemplate {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(ExampleItemTemplates.BuildView, serviceProvider)
            };
            // The list becomes the only child of the framed border. That is why it gets no grid
            // row of its own.
            objectsPanel.Child = exampleListBox;

            // The star column between the Auto columns pushes anything in column 3 to the right
            // edge.
            var objectsButtonsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto") };
            Grid.SetRow(objectsButtonsGrid, 2);
            objectsGrid.Children.Add(objectsButtonsGrid);

            // The "+" button uses the tinyButton class, so it is 22 by 22 with the tinyButton
            // hover colours. Clicks go to insertListItemButton_OnClick.
            var insertListItemButton = new Button { Name = "insertListItemButton" };
            nameScope.Register("insertListItemButton", insertListItemButton);
            insertListItemButton.Click += rootInstance.insertListItemButton_OnClick;
            Grid.SetColumn(insertListItemButton, 0);
            insertListItemButton.Classes.Add("tinyButton");
            insertListItemButton.Content = "+";
            objectsButtonsGrid.Children.Add(insertListItemButton);

            // List of groups
            var groupsGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto") };
            // Row 3 of the root grid is star, so the group list grows and shrinks with the panel,
            // while the object list above it stays at 200.
            Grid.SetRow(groupsGrid, 3);
            rootGrid.Children.Add(groupsGrid);

            var groupsHeader = new Border { Child = new Label { Content = "List of groups" } };
            Grid.SetRow(groupsHeader, 0);
            groupsGrid.Children.Add(groupsHeader);

            var groupsPanel = new Border();
            Grid.SetRow(groupsPanel, 1);
            groupsPanel.Classes.Add("ListBoxPanel");
            // The vertical padding of 6 gives the groups some space inside the frame, at the top
            // and bottom of the list.
            groupsPanel.Padding = new Thickness(0d, 6d, 0d, 6d);
            groupsGrid.Children.Add(groupsPanel);

            // Works like the object list: single selection, with the selected item connected to
            // AppContext.SelExampleGroup through BindingHelpers, and items from
            // AppContext.WEExamples.ExampleGroups.
            var exampleGroupListBox = new ListBox { Name = "exampleGroupListBox" };
            nameScope.Register("exampleGroupListBox", exampleGroupListBox);
            exampleGroupListBox.Bind(ItemsControl.ItemsSourceProperty, SelfBinding("AppContext.WEExamples.ExampleGroups"));
            BindingHelpers.BindSelectedItem(exampleGroupListBox, SelfBinding("AppContext.SelExampleGroup"));
            exampleGroupListBox.SelectionChanged += rootInstance.exampleGroupListBox_SelectionChanged;
            exampleGroupListBox.SelectionMode = SelectionMode.Single;
            exampleGroupListBox.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
            ScrollViewer.SetHorizontalScrollBarVisibility(exampleGroupListBox, ScrollBarVisibility.Disabled);
            exampleGroupListBox.BorderThickness = new Thickness(0d);
            DragDrop.SetAllowDrop(exampleGroupListBox, true);
            exampleGroupListBox.Margin = new Thickness(0d);
            exampleGroupListBox.Padding = new Thickness(4d, 0d, 4d, 0d);

            var groupStyles = exampleGroupListBox.Styles;
            // Each group item gets a 2-unit margin and no padding or border. The look of a group
            // item comes from the groupListBoxItem Border its template is expected to produce.
            groupStyles.Add(new Style(x => x.OfType<ListBoxItem>()) {
                Setters = {
                    new Setter(Layoutable.MarginProperty, new Thickness(2d)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0d)),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0d))
                }
            });
            groupStyles.Add(new Style(x => x.OfType<ListBoxItem>().Child().OfType<Border>().Class("groupListBoxItem")) {
                Setters = {
                    new Setter(Layoutable.MarginProperty, new Thickness(0d)),
                    new Setter(Decorator.PaddingProperty, new Thickness(4d)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF333333u)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF777777u)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1d))
                }
            });
            // The selected and hover styles set the same background property. Hover is declared
            // later, so a selected group under the pointer shows the hover background.
            groupStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Border>().Class("groupListBoxItem")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF555555u))
                }
            });
            groupStyles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Child().OfType<Border>().Class("groupListBoxItem")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF666666u))
                }
            });
            // This selector needs a Grid with the groupListBoxItem class, while the styles above
            // need a Border with that class. It only takes effect for item content built as such a
            // Grid.
            groupStyles.Add(new Style(x => x.OfType<ListBoxItem>().Child().OfType<Grid>().Class("groupListBoxItem").Descendant().OfType<Border>().Class("subItemBorder")) {
                Setters = {
                    new Setter(Layoutable.MarginProperty, new Thickness(0d)),
                    new Setter(Layoutable.HeightProperty, 25d)
                }
            });
            groupStyles.Add(new Style(x => x.OfType<ScrollBar>()) {
                Setters = {
                    new Setter(ScrollBar.AllowAutoHideProperty, true)
                }
            });
            // Only Borders inside the group list match here. The groupsPanel frame is the list's
            // parent, so it keeps the root ListBoxPanel look.
            groupStyles.Add(new Style(x => x.OfType<Border>().Class("ListBoxPanel")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(0d)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0d))
                }
            });

            // Group items use ExampleItemTemplates.BuildContent instead of BuildView, and the
            // build is again deferred until an item needs a view.
            exampleGroupListBox.ItemTemplate = new DataTemplate {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(ExampleItemTemplates.BuildContent, serviceProvider)
            };
            groupsPanel.Child = exampleGroupListBox;

            var groupsButtonsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto") };
            Grid.SetRow(groupsButtonsGrid, 2);
            groupsGrid.Children.Add(groupsButtonsGrid);

            // The three group buttons have no name and are not registered in the scope. Their only
            // links to the rest of the panel are their click handlers and bindings.
            var addGroupButton = new Button();
            addGroupButton.Click += rootInstance.insertGroupListItemButton_OnClick;
            Grid.SetColumn(addGroupButton, 0);
            addGroupButton.Classes.Add("normalButton");
            addGroupButton.Content = "Add group";
            groupsButtonsGrid.Children.Add(addGroupButton);

            var removeGroupButton = new Button();
            removeGroupButton.Click += rootInstance.removeGroupListItemButton_OnClick;
            Grid.SetColumn(removeGroupButton, 1);
            removeGroupButton.Classes.Add("normalButton");
            // Removal is enabled only while AppContext.IsAnyExampleGroupSelected is true. If the
            // binding yields no value, IsEnabled keeps its default.
            removeGroupButton.Bind(InputElement.IsEnabledProperty, SelfBinding("AppContext.IsAnyExampleGroupSelected"));
            removeGroupButton.Content = "Remove group";
            groupsButtonsGrid.Children.Add(removeGroupButton);

            var addObjectButton = new Button();
            addObjectButton.Click += rootInstance.addObjectListItemButton_OnClick;
            // Column 3 sits after the star spacer, so Add object is aligned to the right, apart
            // from the two group buttons.
            Grid.SetColumn(addObjectButton, 3);
            addObjectButton.Classes.Add("normalButton");
            // Add object has the same enabling rule as Remove group, since both act on the
            // selected group.
            addObjectButton.Bind(InputElement.IsEnabledProperty, SelfBinding("AppContext.IsAnyExampleGroupSelected"));
            addObjectButton.Content = "Add object";
            groupsButtonsGrid.Children.Add(addObjectButton);

            // Ends the batch opened by BeginInit. It comes after every child is added and every
            // binding is set, so the control is complete when it is reported as initialised.
            rootInstance.EndInit();
            // The scope is attached to the root only after the tree is built. Lookups by name on
            // the control find these registrations from here on.
            NameScope.SetNameScope(rootInstance, nameScope);
            // Completing the scope marks registration as finished, after all names have been
            // added.
            nameScope.Complete();
        }
    }
}
