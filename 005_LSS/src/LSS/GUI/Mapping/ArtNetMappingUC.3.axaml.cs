/*
 * Builds the Art-Net mapping panel entirely in code: a header with an activation button and a
 * universe warning, a styled device list, and a footer with search and add buttons. BuildView
 * creates every control, registers each named one in a fresh NameScope, and attaches that scope to
 * the control only at the end, so the name-based accessors and the ElementName binding all depend
 * on the same scope. The device list is bound to the control's DevicesVM, and each ArtNetDeviceVM
 * item is rendered by MappingViewBuilder. Click and selection events are routed to handlers of
 * this class.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using LSS.GUI.Tools;
using System;

namespace LSS.GUI.Mapping
{
    public partial class ArtNetMappingUC : DockWidget
    {
        // The control has no .axaml: its constructor's InitializeComponent is the tree built below.
        private void InitializeComponent() => BuildView(null, this);

        // The named controls of the tree built below that the code reads, found in its name scope (none before it is built).
        private Button bActivation => NameScope.GetNameScope(this)?.Find<Button>("bActivation")!;
        private ContextMenu menuActivation => NameScope.GetNameScope(this)?.Find<ContextMenu>("menuActivation")!;
        private Ellipse eActivationStatus => NameScope.GetNameScope(this)?.Find<Ellipse>("eActivationStatus")!;
        private Label lActivation => NameScope.GetNameScope(this)?.Find<Label>("lActivation")!;
        private TextBlock tbUniWarrning => NameScope.GetNameScope(this)?.Find<TextBlock>("tbUniWarrning")!;
        private ListBox lbDevices => NameScope.GetNameScope(this)?.Find<ListBox>("lbDevices")!;

        /// <summary>
        /// The control is passed in rather than created, because InitializeComponent calls this on
        /// an already constructed instance. serviceProvider is null on that path and is only passed
        /// on to the row context below.
        /// </summary>
        private static void BuildView(IServiceProvider serviceProvider, ArtNetMappingUC control)
        {
            NameScope nameScope = new NameScope();
            // The control registers itself under "selfUC" so the ItemsSource binding below can
            // find it by ElementName within this same scope.
            control.Name = "selfUC";
            nameScope.Register("selfUC", control);

            // Rows are header, list and footer: the Auto rows take only what their content needs,
            // and the list row takes all remaining height.
            Grid mainGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                Margin = new Thickness(4)
            };
            // Setting Content before the children are added is fine, because the rest of the tree
            // is attached to mainGrid by reference.
            control.Content = mainGrid;

            // Header with activation menu and universe warning
            Grid headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto")
            };
            Grid.SetRow(headerGrid, 0);
            mainGrid.Children.Add(headerGrid);

            StackPanel headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            headerGrid.Children.Add(headerPanel);

            Button activationButton = new Button { Name = "bActivation" };
            nameScope.Register("bActivation", activationButton);
            Grid.SetColumn(activationButton, 0);
            activationButton.Classes.Add("tinyButton");
            ToolTip.SetTip(activationButton, "Search for Art-Net device(s) connected to your network");
            // The handler is an instance method, so it is wired through the control argument; this
            // static builder has no "this".
            activationButton.Click += control.bActivation_Click;
            headerPanel.Children.Add(activationButton);

            // The menu opens below the button, aligned to its left edge, on a dark grey
            // background. Its three items carry no handlers here.
            ContextMenu activationMenu = new ContextMenu
            {
                Name = "menuActivation",
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                Background = new ImmutableSolidColorBrush(0xFF666666)
            };
            nameScope.Register("menuActivation", activationMenu);
            activationMenu.Items.Add(new MenuItem { Header = "Item 1" });
            activationMenu.Items.Add(new MenuItem { Header = "Item 2" });
            activationMenu.Items.Add(new MenuItem { Header = "Item 3" });
            activationButton.ContextMenu = activationMenu;

            StackPanel activationContent = new StackPanel { Orientation = Orientation.Horizontal };
            activationButton.Content = activationContent;

            // The dot starts opaque red; code can recolour it through the eActivationStatus
            // accessor. StrokeThickness is 0, so the black stroke is set but not drawn.
            Ellipse activationStatus = new Ellipse
            {
                Name = "eActivationStatus",
                Fill = new ImmutableSolidColorBrush(0xFFFF0000),
                Height = 15,
                Width = 15,
                StrokeThickness = 0,
                Stroke = new ImmutableSolidColorBrush(0xFF000000)
            };
            nameScope.Register("eActivationStatus", activationStatus);
            Grid.SetColumn(activationStatus, 0);
            activationContent.Children.Add(activationStatus);

            Label activationLabel = new Label
            {
                Name = "lActivation",
                Content = "Activation ▼"
            };
            nameScope.Register("lActivation", activationLabel);
            activationContent.Children.Add(activationLabel);

            // The warning is visible from the start, in slightly translucent red (alpha 0xDD), and
            // sits in the header panel next to the activation button. Code can hide it or change
            // its text through the tbUniWarrning accessor.
            TextBlock universeWarning = new TextBlock
            {
                Name = "tbUniWarrning",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new ImmutableSolidColorBrush(0xDDFF0000),
                Margin = new Thickness(5),
                FontWeight = FontWeight.Bold,
                Text = "Too many universes used!"
            };
            nameScope.Register("tbUniWarrning", universeWarning);
            headerPanel.Children.Add(universeWarning);

            // Device list
            Border listPanel = new Border();
            Grid.SetRow(listPanel, 1);
            listPanel.Classes.Add("ListBoxPanel");
            mainGrid.Children.Add(listPanel);

            ListBox devicesList = new ListBox { Name = "lbDevices" };
            nameScope.Register("lbDevices", devicesList);
            listPanel.Child = devicesList;

            // NameScope is given explicitly because the control's own scope is attached only at
            // the end of BuildView. Without it, "selfUC" could not be resolved while the tree is
            // still being built. The weak reference keeps the binding from holding the scope
            // alive.
            devicesList.Bind(ItemsControl.ItemsSourceProperty, new Binding("DevicesVM")
            {
                ElementName = "selfUC",
                NameScope = new WeakReference<INameScope>(nameScope)
            });
            // Unlike the ItemsSource binding, this one names no element, so its "SelectedDevice"
            // path is not tied to selfUC.
            BindingHelpers.BindSelectedItem(devicesList, new Binding("SelectedDevice"));
            devicesList.SelectionMode = SelectionMode.Single;
            devicesList.SelectionChanged += control.lbDevices_SelectionChanged;
            // Alpha 0 makes the background fully transparent, but it is still a brush rather than
            // none.
            devicesList.Background = new ImmutableSolidColorBrush(0x00FFFFFF);
            ScrollViewer.SetHorizontalScrollBarVisibility(devicesList, ScrollBarVisibility.Disabled);
            devicesList.BorderThickness = new Thickness(0);
            // Drops are allowed on the list; the dragOver style further down matches items that
            // carry the dragOver class.
            DragDrop.SetAllowDrop(devicesList, true);
            devicesList.Margin = new Thickness(0);
            devicesList.Padding = new Thickness(4, 0, 4, 0);

            // Order inside this collection matters: when several rules set the same property on
            // one element, the one added later wins. The selected, hover and drag rules below rely
            // on this.
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
            {
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(2)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0))
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Child().OfType<Border>().Class("groupListBoxItem"))
            {
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(0)),
                    new Setter(Decorator.PaddingProperty, new Thickness(4)),
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF333333)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF777777)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1))
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Child().OfType<Border>().Class("groupListBoxItem"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF555555))
                }
            });
            // The edit and delete buttons start hidden. The rule after each hide rule shows them
            // only inside the selected item, so at most one row shows its buttons in this
            // single-selection list.
            devicesList.Styles.Add(new Style(x => x.OfType<Button>().Class("editDevice"))
            {
                Setters =
                {
                    new Setter(Visual.IsVisibleProperty, false)
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Button>().Class("editDevice"))
            {
                Setters =
                {
                    new Setter(Visual.IsVisibleProperty, true)
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<Button>().Class("deleteDevice"))
            {
                Setters =
                {
                    new Setter(Visual.IsVisibleProperty, false)
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Button>().Class("deleteDevice"))
            {
                Setters =
                {
                    new Setter(Visual.IsVisibleProperty, true)
                }
            });
            // Template() reaches into the button's own template, so the 0x55 white overlay lands
            // on its ContentPresenter instead of the row.
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("editDevice").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x55FFFFFF))
                }
            });
            // Each LoadAsset call runs once, while the style is built, so the one bitmap is shared
            // by every row the style matches.
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("editDevice").Descendant().OfType<Image>())
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 14d),
                    new Setter(Layoutable.HeightProperty, 14d),
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/edit-white-dark.png"))
                }
            });
            // On hover, the brighter icon replaces the dark one. This rule is added after the base
            // icon rule, so it overrides it only while the pointer is over the button.
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("editDevice").Class(":pointerover").Descendant().OfType<Image>())
            {
                Setters =
                {
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/edit-white.png"))
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("deleteDevice").Class(":pointerover").Template().OfType<ContentPresenter>())
            {
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x55FFFFFF))
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("deleteDevice").Descendant().OfType<Image>())
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 14d),
                    new Setter(Layoutable.HeightProperty, 14d),
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/deleteIconWhite.png"))
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Descendant().OfType<Button>().Class("deleteDevice").Class(":pointerover").Descendant().OfType<Image>())
            {
                Setters =
                {
                    new Setter(Image.SourceProperty, LoadAsset("/Assets/deleteIconHighlightedWhite.png"))
                }
            });
            // Added after the selected rule, so a hovered row shows 0xFF666666 even when it is
            // also selected (0xFF555555).
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Child().OfType<Border>().Class("groupListBoxItem"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF666666))
                }
            });
            // Unlike the rules above, this one matches rows whose direct child is a Grid with the
            // groupListBoxItem class. It fixes their subItemBorder descendants at 25 units high
            // with no margin.
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Child().OfType<Grid>().Class("groupListBoxItem").Descendant().OfType<Border>().Class("subItemBorder"))
            {
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(0)),
                    new Setter(Layoutable.HeightProperty, 25d)
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<ScrollBar>())
            {
                Setters =
                {
                    new Setter(ScrollBar.AllowAutoHideProperty, true)
                }
            });
            devicesList.Styles.Add(new Style(x => x.OfType<Border>().Class("ListBoxPanel"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(0)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0))
                }
            });
            // Last of the row background rules, so a row under a drag shows this light fill and
            // white border over both the hover and the selected colours.
            devicesList.Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class("dragOver").Child().OfType<Border>().Class("groupListBoxItem"))
            {
                Setters =
                {
                    new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFAAAAAA)),
                    new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF))
                }
            });
            // Each colour swatch takes 8 + 1 + 1 = 10 units of width and 12 + 8 + 8 = 28 units of
            // height, counting its margin, with slightly rounded corners.
            devicesList.Styles.Add(new Style(x => x.OfType<Border>().Class("colorRGB"))
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 8d),
                    new Setter(Layoutable.HeightProperty, 12d),
                    new Setter(Layoutable.MarginProperty, new Thickness(1, 8, 1, 8)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(2))
                }
            });

            // Every ArtNetDeviceVM item gets a fresh view from MappingViewBuilder. The device
            // argument is not passed in, so the view picks up its data through the item's
            // DataContext.
            // The rows are built with this control as their root object, the owner of the handlers
            // their buttons and strip lists call.
            var rowServices = new XamlRuntime.XamlContext<ArtNetMappingUC>(serviceProvider) { RootObject = control, BaseUri = new Uri("avares://LSS4/") };
            // The template is typed to ArtNetDeviceVM, so only items of that type get this view.
            devicesList.ItemTemplate = new FuncDataTemplate<ArtNetDeviceVM>((device, scope) => MappingViewBuilder.BuildMappingView(rowServices) as Control);

            // Footer with search and add buttons
            Grid footerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto")
            };
            Grid.SetRow(footerGrid, 2);
            mainGrid.Children.Add(footerGrid);

            StackPanel footerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            footerGrid.Children.Add(footerPanel);

            Button searchButton = new Button { Name = "bSearchArtNet" };
            nameScope.Register("bSearchArtNet", searchButton);
            Grid.SetColumn(searchButton, 0);
            searchButton.Classes.Add("tinyButton");
            ToolTip.SetTip(searchButton, "Search for Art-Net device(s) connected to your network");
            // The search and add buttons share the tinyButton class with the activation button,
            // and their handlers are instance methods of this class.
            searchButton.Click += control.SearchArtNetDevices_Click;
            searchButton.Content = "Search Art-Net Devices";
            footerPanel.Children.Add(searchButton);

            Button addButton = new Button { Name = "addArtNetDevice" };
            nameScope.Register("addArtNetDevice", addButton);
            Grid.SetColumn(addButton, 0);
            addButton.Classes.Add("tinyButton");
            ToolTip.SetTip(addButton, "Add new Art-Net device identified by IP address");
            addButton.Click += control.AddArtNetDevice_Click;
            addButton.Content = "Add Art-Net Device";
            footerPanel.Children.Add(addButton);

            // The progress bar is put in row 0 of mainGrid, the same cell as the header, so when
            // shown it lies over the header. It starts hidden.
            ProgressBarUC searchProgress = new ProgressBarUC { Name = "pgbSearch" };
            nameScope.Register("pgbSearch", searchProgress);
            Grid.SetRow(searchProgress, 0);
            searchProgress.IsEnabled = true;
            searchProgress.IsVisible = false;
            mainGrid.Children.Add(searchProgress);

            // Only now do the accessors and any FindControl calls on the control see these names,
            // since the scope was built detached until this point.
            NameScope.SetNameScope(control, nameScope);
            // Complete marks the scope as finished, after every name has been registered.
            nameScope.Complete();
        }

        private static Bitmap LoadAsset(string path)
        {
            return new Bitmap(AssetLoader.Open(new Uri("avares://LSS4" + path)));
        }
    }
}
