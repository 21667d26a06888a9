/*
 * Builds the whole control tree of an "SPI LED Settings" dialog in code. The dialog is a
 * fixed-size window without system chrome, with its own header bar, a form for mode, chip, color
 * map and DMX address, a three-tab block of auto-play, DMX-pixel and advanced options, an export
 * button and a close button. Every editor binds through the element named "selfUC", which is the
 * window itself, to paths under WindowModel.LSSSPISett or AppContext. Local helpers create rows,
 * labels, number editors, check boxes, help icons with popups, and tabs, and register each named
 * control in one shared NameScope. That scope is attached to the window and completed only after
 * EndInit, and both the ElementName bindings and the FindControl lookups of the popup properties
 * resolve through it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using System;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using LSS.GUI.Mapping;
using FenbeRa.GUIUtils;
using Avalonia.VisualTree;
using global::Avalonia.Input;
using System.IO.Compression;
using NP.Ava.UniDock;

namespace LSS.GUI.Others
{
    public partial class LSSSPISettingsWindow : LSSWindow
    {
        // The window has no .axaml: its constructor's InitializeComponent is the tree built below.
        private void InitializeComponent() => InitializeComponent4(null, this);

        // The help popups of that tree (AddTooltip names each after its icon), found in its name scope.
        private Popup tooltip1Popup => this.FindControl<Popup>("tooltip1Popup")!;
        /// <summary>
        /// These lookups go through the scope attached at the end of InitializeComponent4, so they
        /// find nothing before that method has run; the ! only silences the nullable warning.
        /// </summary>
        private Popup tooltip3Popup => this.FindControl<Popup>("tooltip3Popup")!;
        private Popup tooltip4Popup => this.FindControl<Popup>("tooltip4Popup")!;
        private Popup tooltip5Popup => this.FindControl<Popup>("tooltip5Popup")!;
        private Popup tooltip6Popup => this.FindControl<Popup>("tooltip6Popup")!;
        private Popup tooltip7Popup => this.FindControl<Popup>("tooltip7Popup")!;

        /// <summary>
        /// Fills the given window with styles, resources and content. serviceProvider is only
        /// forwarded to BuildTitleTextBlock for the chip list's item template, and
        /// InitializeComponent passes null for it.
        /// </summary>
        private static void InitializeComponent4(IServiceProvider serviceProvider, LSSSPISettingsWindow window)
        {
            // One scope holds every named element of the window, so each name registered through
            // the helpers below must be unique across the whole dialog.
            var nameScope = new NameScope();

            // Resolves elementName in nameScope rather than through the visual tree, and holds the
            // scope only weakly. An empty path, as used for popup placement, makes the named
            // element itself the binding's value.
            Binding ElementBinding(string elementName, string path) =>
                new Binding(path) { ElementName = elementName, NameScope = new WeakReference<INameScope>(nameScope) };

            // All settings bindings start at the window ("selfUC"), so a path such as
            // "WindowModel.LSSSPISett.Mode" is read from the window's WindowModel property.
            Binding SettingBinding(string path) => ElementBinding("selfUC", path);

            Bitmap LoadBitmap(string path) => new Bitmap(AssetLoader.Open(new Uri("avares://LSS4" + path)));

            // Adds a child grid to the given row of parent and returns it. In every form row,
            // column 0 holds the label, column 1 the editor and, where present, column 2 the help
            // icon, so the column string must have enough entries for the icons used.
            Grid FormRow(Panel parent, int row, string columns)
            {
                var grid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
                Grid.SetRow(grid, row);
                parent.Children.Add(grid);
                return grid;
            }

            // The "formItemLabel" class picks up the style that fixes labels at 180 wide and
            // left-aligns them, which lines up the editors in column 1 across all rows and tabs.
            Label FormLabel(string text)
            {
                var label = new Label { Content = text };
                label.Classes.Add("formItemLabel");
                Grid.SetColumn(label, 0);
                return label;
            }

            // Creates a numeric editor whose value, minimum and maximum are each bound to a
            // separate settings path, so the allowed range follows the model instead of being
            // fixed here.
            NumericUpDown NumberEdit(string name, string valuePath, string minPath, string maxPath)
            {
                var edit = new NumericUpDown { Name = name };
                Grid.SetColumn(edit, 1);
                nameScope.Register(name, edit);
                edit.Bind(NumericUpDown.ValueProperty, SettingBinding(valuePath));
                edit.Bind(NumericUpDown.MinimumProperty, SettingBinding(minPath));
                edit.Bind(NumericUpDown.MaximumProperty, SettingBinding(maxPath));
                // The "0" format shows the value without decimal places.
                edit.FormatString = "0";
                edit.Background = new ImmutableSolidColorBrush(0xFF404040);
                // Sets the project's NumberEditBehavior flag on this editor.
                NumberEditBehavior.SetHandleWheelWhenNotFocused(edit, true);
                return edit;
            }

            // Creates a check box in column 1 whose IsChecked binds to the given settings path;
            // IsChecked binds two-way by default, so toggling writes back through the same path.
            CheckBox SettingCheckBox(string name, string path)
            {
                var checkBox = new CheckBox { Name = name };
                Grid.SetColumn(checkBox, 1);
                nameScope.Register(name, checkBox);
                checkBox.Margin = new Thickness(4);
                checkBox.Bind(ToggleButton.IsCheckedProperty, SettingBinding(path));
                return checkBox;
            }

            // Adds two help surfaces with the same text: an icon in column 2 that shows a hover
            // ToolTip, and a popup named name + "Popup" anchored to that icon. For example,
            // "tooltip3" produces image "tooltip3" and popup "tooltip3Popup", which the
            // tooltip3Popup property later finds. The popup starts closed, and the caller's
            // pointer-pressed handler decides when it opens.
            void AddTooltip(Grid row, string name, string text, EventHandler<PointerPressedEventArgs> pointerPressed)
            {
                var image = new Image();
                image.Name = name;
                row.Children.Add(image);
                Grid.SetColumn(image, 2);
                image.Source = LoadBitmap("/Assets/Ribbon/guide.png");
                image.Classes.Add("tooltip");
                ToolTip.SetTip(image, text);
                nameScope.Register(name, image);
                // PointerPressed is a bubbling event, so registering for both Direct and Bubble
                // routes lets the handler run for presses raised on the icon.
                image.AddHandler(InputElement.PointerPressedEvent, pointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
                image.Cursor = new Cursor(StandardCursorType.Hand);

                var popup = new Popup();
                popup.Name = name + "Popup";
                // The popup is a child of the row, so it sits in the window's tree and gets the
                // "tooltipPopup" styles declared on the window.
                row.Children.Add(popup);
                nameScope.Register(popup.Name, popup);
                popup.Classes.Add("tooltipPopup");
                // The empty path binds PlacementTarget to the icon element itself, and the popup
                // style places the popup to the right of it.
                popup.Bind(Popup.PlacementTargetProperty, ElementBinding(name, ""));
                popup.IsOpen = false;
                popup.Child = new Border { Child = new TextBlock { Text = text } };
            }

            // Adds a tab whose header is a vertically centred TextBlock holding the header text as
            // an inline.
            TabItem AddTab(TabControl tabControl, string header)
            {
                var tab = new TabItem();
                tabControl.Items.Add(tab);
                tab.VerticalContentAlignment = VerticalAlignment.Center;
                var headerText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                headerText.Inlines.Add(header);
                tab.Header = headerText;
                return tab;
            }

            // BeginInit and EndInit bracket all property, style and content setup so the window
            // finishes initialising only once the tree is complete.
            window.BeginInit();
            // The name "selfUC" is the anchor that every SettingBinding resolves, so it must be
            // registered before those bindings can find their source.
            window.Name = "selfUC";
            nameScope.Register("selfUC", window);
            window.Width = 450;
            window.Height = 720;
            // The dynamic resource is bound before the resource dictionary exists; it resolves
            // once window.Resources supplies "TheDockManager" below.
            window.Bind(DockAttachedProperties.TheDockManagerProperty, new DynamicResourceExtension("TheDockManager"));
            // The window is its own dock child-window owner through a RelativeSource Self binding.
            window.Bind(DockAttachedProperties.DockChildWindowOwnerProperty, new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            DockAttachedProperties.SetWindowId(window, "MappingWindow");
            // Extending the client area with NoChrome removes the system title bar, so the header
            // grid built below is the only title shown. CanResize false keeps the window at 450 by
            // 720.
            window.TransparencyLevelHint = new[] { WindowTransparencyLevel.AcrylicBlur };
            window.ExtendClientAreaToDecorationsHint = true;
            window.ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.CanResize = false;
            window.Background = new ImmutableSolidColorBrush(0xFF333333);

            var resources = new ResourceDictionary();
            // The dock manager is registered as a deferred entry, so BuildDockManager runs only
            // when the resource is first requested. The colour entries that follow are plain
            // values looked up by key.
            resources.AddDeferred("TheDockManager", provider => BuildDockManager(provider));
            resources.Add("ControlColor", Color.FromUInt32(0xFF4F4F4F));
            resources.Add("ControlBorderColor", Color.FromUInt32(0xFF888888));
            resources.Add("ControlColor2", Color.FromUInt32(0xFF888888));
            resources.Add("ControlBorderColor2", Color.FromUInt32(0xFFBBBBBB));
            resources.Add("HighlightedControlColor2", Color.FromUInt32(0xFFAAAAAA));
            resources.Add("HighlightedControlBorderColor2", Color.FromUInt32(0xFFDDDDDD));
            resources.Add("BackgroundControlColor", Color.FromUInt32(0xFF222222));
            resources.Add("BackgroundColor", Color.FromUInt32(0xFF333333));
            resources.Add("HighlightedColor", Color.FromUInt32(0xFF991111));
            resources.Add("HighlightedColor2", Color.FromUInt32(0xFFEE2222));
            resources.Add("RibbonSeparatorColor", Color.FromUInt32(0xFF505050));
            resources.Add("SelectedColor", Color.FromUInt32(0xFF771010));
            resources.Add("BorderColor", Color.FromUInt32(0xFF606060));
            resources.Add("DockSelectedColor", Color.FromUInt32(0xFF585858));
            resources.Add("DockPointoverColor", Color.FromUInt32(0xFF777777));
            resources.Add("DockFontColor", Color.FromUInt32(0xFFEEEEEE));
            resources.Add("DockHeaderColor", Color.FromUInt32(0xFF991111));
            resources.Add("WindowHeaderColor", Color.FromUInt32(0xFF222222));
            resources.Add("DockBackgroundHeaderColor", Color.FromUInt32(0xFF383838));
            resources.Add("DockBackgroundColor", Color.FromUInt32(0xFF222222));
            resources.Add("TabItemBackgroundColor", Color.FromUInt32(0x00FFFFFF));
            resources.Add("TabItemSelectedBackgroundColor", Color.FromUInt32(0xFFDEDEDE));
            resources.Add("TabItemHighlightedBackgroundColor", Color.FromUInt32(0xFFFFFFFF));
            // Resources must be assigned here, before the header's FindResource call further down,
            // or that lookup has nothing to read.
            window.Resources = resources;

            // Styles are added to the window, so they reach every matching control in its tree,
            // including those inside tab contents and popups.
            var labelStyle = new Style(x => x.OfType<Label>().Class("formItemLabel"));
            labelStyle.Setters.Add(new Setter(Layoutable.WidthProperty, 180d));
            labelStyle.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
            window.Styles.Add(labelStyle);

            var numericStyle = new Style(x => x.OfType<NumericUpDown>());
            numericStyle.Setters.Add(new Setter(Layoutable.WidthProperty, 180d));
            numericStyle.Setters.Add(new Setter(NumericUpDown.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            numericStyle.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
            window.Styles.Add(numericStyle);

            // Only buttons carrying the "standard" class get the 10-unit margin and stretch; both
            // the export and close buttons add that class.
            var buttonStyle = new Style(x => x.OfType<Button>().Class("standard"));
            buttonStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(10)));
            buttonStyle.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            window.Styles.Add(buttonStyle);

            // Help icons are drawn slightly transparent at 28 by 28, and the following hover style
            // raises them to full opacity while the pointer is over them.
            var tooltipImageStyle = new Style(x => x.OfType<Image>().Class("tooltip"));
            tooltipImageStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.9));
            tooltipImageStyle.Setters.Add(new Setter(Layoutable.WidthProperty, 28d));
            tooltipImageStyle.Setters.Add(new Setter(Layoutable.HeightProperty, 28d));
            tooltipImageStyle.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(1)));
            window.Styles.Add(tooltipImageStyle);

            var tooltipImageHoverStyle = new Style(x => x.OfType<Image>().Class("tooltip").Class(":pointerover"));
            tooltipImageHoverStyle.Setters.Add(new Setter(Visual.OpacityProperty, 1d));
            window.Styles.Add(tooltipImageHoverStyle);

            // Light dismiss closes an open help popup when the user clicks elsewhere; the popup
            // opens to the right of its icon.
            var popupStyle = new Style(x => x.OfType<Popup>().Class("tooltipPopup"));
            popupStyle.Setters.Add(new Setter(Popup.PlacementProperty, PlacementMode.Right));
            popupStyle.Setters.Add(new Setter(Popup.IsLightDismissEnabledProperty, true));
            popupStyle.Setters.Add(new Setter(Layoutable.WidthProperty, 300d));
            window.Styles.Add(popupStyle);

            var popupBorderStyle = new Style(x => x.OfType<Popup>().Class("tooltipPopup").Descendant().OfType<Border>());
            popupBorderStyle.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFF222222)));
            popupBorderStyle.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(8)));
            popupBorderStyle.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(6)));
            popupBorderStyle.Setters.Add(new Setter(Layoutable.WidthProperty, 300d));
            window.Styles.Add(popupBorderStyle);

            // The text inside the popup is given a fixed width narrower than the popup and border,
            // so long help text wraps instead of widening the popup.
            var popupTextStyle = new Style(x => x.OfType<Popup>().Class("tooltipPopup").Descendant().OfType<Border>().Descendant().OfType<TextBlock>());
            popupTextStyle.Setters.Add(new Setter(Layoutable.WidthProperty, 286d));
            popupTextStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12d));
            popupTextStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            popupTextStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)));
            window.Styles.Add(popupTextStyle);

            // The hover ToolTip uses the same background, foreground, font size, padding and
            // corner radius as the popup border and text, so both help surfaces look alike.
            var toolTipStyle = new Style(x => x.OfType<ToolTip>());
            toolTipStyle.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFF222222)));
            toolTipStyle.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)));
            toolTipStyle.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 12d));
            toolTipStyle.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(8)));
            toolTipStyle.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6)));
            window.Styles.Add(toolTipStyle);

            // Three root rows: header (Auto), body (*, takes remaining height) and footer (Auto).
            var rootGrid = new Grid();
            window.Content = rootGrid;
            rootGrid.RowDefinitions = new RowDefinitions("Auto,*,Auto");

            var header = new Grid();
            header.Name = "header";
            rootGrid.Children.Add(header);
            nameScope.Register("header", header);
            Grid.SetRow(header, 0);
            header.ColumnDefinitions = new ColumnDefinitions("*,Auto,*");
            header.RowDefinitions = new RowDefinitions("*");
            // The header ignores pointer hit testing, so pointer input passes through it to
            // whatever lies beneath.
            header.IsHitTestVisible = false;
            header.Height = 34;
            // The header background comes from the "WindowHeaderColor" entry of the dictionary
            // assigned above.
            BindingHelpers.ApplyPanelBackground(header, window.FindResource("WindowHeaderColor"));

            var titleGrid = new Grid();
            header.Children.Add(titleGrid);
            Grid.SetColumn(titleGrid, 1);
            // The header's "*,Auto,*" columns centre this logo-and-title grid; its first column is
            // a fixed 34 wide for the logo.
            titleGrid.ColumnDefinitions = new ColumnDefinitions("34,*");

            var logo = new Image();
            titleGrid.Children.Add(logo);
            Grid.SetColumn(logo, 0);
            logo.Source = LoadBitmap("/Assets/large_logo.png");
            logo.Width = 22;
            logo.Height = 22;
            logo.Margin = new Thickness(9, 6, 9, 6);

            var title = new TextBlock();
            titleGrid.Children.Add(title);
            Grid.SetColumn(title, 1);
            title.VerticalAlignment = VerticalAlignment.Center;
            title.TextAlignment = TextAlignment.Center;
            title.Text = "SPI LED Settings";

            var body = new Grid();
            rootGrid.Children.Add(body);
            Grid.SetRow(body, 1);
            // Body rows: a 10-high spacer, four Auto form rows (mode, chip, colour map, DMX
            // address), the tab host in row 5, a star row that absorbs spare height, the export
            // row in row 7 and a 30-high bottom spacer.
            body.RowDefinitions = new RowDefinitions("10,Auto,Auto,Auto,Auto,Auto,*,Auto,30");
            body.ColumnDefinitions = new ColumnDefinitions("*");
            body.Margin = new Thickness(10);

            var modeRow = FormRow(body, 1, "Auto,*");
            modeRow.Children.Add(FormLabel("Mode"));
            var modeCombobox = new ComboBox();
            modeCombobox.Name = "modeCombobox";
            modeRow.Children.Add(modeCombobox);
            Grid.SetColumn(modeCombobox, 1);
            nameScope.Register("modeCombobox", modeCombobox);
            modeCombobox.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The setting is bound by index, so Mode 0 selects "SD Card" and Mode 1 selects
            // "Pixel"; reordering the items below changes which mode each value means.
            modeCombobox.Bind(SelectingItemsControl.SelectedIndexProperty, SettingBinding("WindowModel.LSSSPISett.Mode"));
            modeCombobox.Items.Add(new ComboBoxItem { Content = "SD Card" });
            modeCombobox.Items.Add(new ComboBoxItem { Content = "Pixel" });

            var stripTypeRow = FormRow(body, 2, "Auto,*");
            stripTypeRow.Children.Add(FormLabel("IC (Used Chip)"));
            var stripTypeCombobox = new ComboBox();
            stripTypeCombobox.Name = "stripTypeCombobox";
            stripTypeRow.Children.Add(stripTypeCombobox);
            Grid.SetColumn(stripTypeCombobox, 1);
            nameScope.Register("stripTypeCombobox", stripTypeCombobox);
            stripTypeCombobox.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The choices come from AppContext.StripTypes, while the chosen item is bound
            // separately to LEDNET3StripType through BindingHelpers.BindSelectedItem.
            stripTypeCombobox.Bind(ItemsControl.ItemsSourceProperty, SettingBinding("AppContext.StripTypes"));
            BindingHelpers.BindSelectedItem(stripTypeCombobox, SettingBinding("WindowModel.LSSSPISett.LEDNET3StripType"));
            // The template lambda discards both the item and the scope arguments, so whatever each
            // built element shows must come from its inherited data context.
            stripTypeCombobox.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)BuildTitleTextBlock(serviceProvider));

            var colorMapRow = FormRow(body, 3, "Auto,Auto,*");
            colorMapRow.Children.Add(FormLabel("Color Map / No. of Channels"));
            var outputChannels = new OutputChannelsUC();
            colorMapRow.Children.Add(outputChannels);
            Grid.SetColumn(outputChannels, 1);
            outputChannels.Margin = new Thickness(0, 4, 0, 4);
            // OutputChannelsUC receives both the colour mapping and a separate address value, each
            // from its own settings path.
            outputChannels.Bind(OutputChannelsUC.OutputChannelsProperty, SettingBinding("WindowModel.LSSSPISett.ColorMapping"));
            outputChannels.Bind(OutputChannelsUC.OutputChannelsAddressProperty, SettingBinding("WindowModel.LSSSPISettColorMappingAddr"));

            // Four columns leave column 2 free for the help icon added by AddTooltip.
            var dmxAddressRow = FormRow(body, 4, "Auto,Auto,Auto,*");
            dmxAddressRow.Children.Add(FormLabel("DMX Address"));
            dmxAddressRow.Children.Add(NumberEdit("dmxAddressNumberUpDown", "WindowModel.LSSSPISett.DmxAddr", "WindowModel.LSSSPISett.DMXAddrMin", "WindowModel.LSSSPISett.DMXAddrMax"));
            AddTooltip(dmxAddressRow, "tooltip1", "Starting DMX address, used for both modes (SD card or Pixel)", window.tooltip1_PointerPressed);

            var parentOfTabControl = new Grid();
            parentOfTabControl.Name = "parentOfTabControl";
            body.Children.Add(parentOfTabControl);
            Grid.SetRow(parentOfTabControl, 5);
            nameScope.Register("parentOfTabControl", parentOfTabControl);

            var tabControl = new TabControl();
            parentOfTabControl.Children.Add(tabControl);
            tabControl.SelectedIndex = 0;
            // The tab control's Height is bound by ElementName to the Height property of the named
            // host grid.
            tabControl.Bind(Layoutable.HeightProperty, ElementBinding("parentOfTabControl", "Height"));
            tabControl.Margin = new Thickness(10);
            tabControl.Background = new ImmutableSolidColorBrush(0xFF222222);

            var autoPlayTab = AddTab(tabControl, "Auto Play");
            var autoPlayGrid = new Grid();
            autoPlayTab.Content = autoPlayGrid;
            // The Auto Play grid places its rows by explicit index: File in row 0, then
            // Brightness, Speed, Force LED Count, Repeat and Play DMX File in rows 2 to 6.
            autoPlayGrid.RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto");
            autoPlayGrid.Margin = new Thickness(10);

            var fileRow = FormRow(autoPlayGrid, 0, "Auto,*");
            fileRow.Children.Add(FormLabel("File"));
            fileRow.Children.Add(NumberEdit("fileNumberUpDown", "WindowModel.LSSSPISett.FileToPlay", "WindowModel.LSSSPISett.FileToPlayMin", "WindowModel.LSSSPISett.FileToPlayMax"));

            var brightnessRow = FormRow(autoPlayGrid, 2, "Auto,*");
            brightnessRow.Children.Add(FormLabel("Brightness"));
            brightnessRow.Children.Add(NumberEdit("brightnessNumberUpDown", "WindowModel.LSSSPISett.Brightness", "WindowModel.LSSSPISett.BrightnessMin", "WindowModel.LSSSPISett.BrightnessMax"));

            var speedRow = FormRow(autoPlayGrid, 3, "Auto,*");
            speedRow.Children.Add(FormLabel("Speed"));
            speedRow.Children.Add(NumberEdit("speedNumberUpDown", "WindowModel.LSSSPISett.Speed", "WindowModel.LSSSPISett.SpeedMin", "WindowModel.LSSSPISett.SpeedMax"));

            var forceLedCountRow = FormRow(autoPlayGrid, 4, "Auto,*");
            forceLedCountRow.Children.Add(FormLabel("Force LED Count"));
            forceLedCountRow.Children.Add(NumberEdit("forceLEDCountNumberUpDown", "WindowModel.LSSSPISett.ForceLEDCount", "WindowModel.LSSSPISett.ForceLEDCountMin", "WindowModel.LSSSPISett.ForceLEDCountMax"));

            var repeatRow = FormRow(autoPlayGrid, 5, "Auto,*");
            repeatRow.Children.Add(FormLabel("Repeat"));
            repeatRow.Children.Add(SettingCheckBox("autoplayRepeatCheckbox", "WindowModel.LSSSPISett.Repeat"));

            var playDmxFileRow = FormRow(autoPlayGrid, 6, "Auto,*");
            playDmxFileRow.Children.Add(FormLabel("Play DMX File"));
            playDmxFileRow.Children.Add(SettingCheckBox("playDMXFileCheckbox", "WindowModel.LSSSPISett.PlayDMXFile"));

            // The DMX Pixel tab uses only rows 0 and 1, for the pixel count and the LEDs per
            // pixel.
            var dmxPixelTab = AddTab(tabControl, "DMX Pixel");
            var dmxPixelGrid = new Grid();
            dmxPixelTab.Content = dmxPixelGrid;
            dmxPixelGrid.RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto");
            dmxPixelGrid.Margin = new Thickness(10);

            var pixelsRow = FormRow(dmxPixelGrid, 0, "Auto,*");
            pixelsRow.Children.Add(FormLabel("Pixels"));
            pixelsRow.Children.Add(NumberEdit("pixelsNumberUpDown", "WindowModel.LSSSPISett.DmxPixels", "WindowModel.LSSSPISett.DMXPixelsMin", "WindowModel.LSSSPISett.DMXPixelsMax"));

            var ledsPerPixelRow = FormRow(dmxPixelGrid, 1, "Auto,*");
            ledsPerPixelRow.Children.Add(FormLabel("LEDs per Pixel"));
            ledsPerPixelRow.Children.Add(NumberEdit("ledsPerPixelNumberUpDown", "WindowModel.LSSSPISett.LedsPerPixel", "WindowModel.LSSSPISett.LEDsPerPixelMin", "WindowModel.LSSSPISett.LEDsPerPixelMax"));

            var advancedTab = AddTab(tabControl, "Advanced");
            var advancedGrid = new Grid();
            advancedTab.Content = advancedGrid;
            advancedGrid.RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto");
            advancedGrid.Margin = new Thickness(10);

            // Every Advanced row uses four columns so each can carry a help icon in column 2; each
            // icon registers its own popup name, tooltip3 to tooltip7.
            var switchDelayRow = FormRow(advancedGrid, 0, "Auto,Auto,Auto,*");
            switchDelayRow.Children.Add(FormLabel("DMX Animation Switch Delay"));
            switchDelayRow.Children.Add(SettingCheckBox("dmxAnimationSwitchDelayCheckbox", "WindowModel.LSSSPISett.DMXAnimationSwitchDelay"));
            AddTooltip(switchDelayRow, "tooltip3", "Enable delay when triggering animations with DMX controller, e.g. one with slides. This delay will prevent unwanted triggering of animations", window.tooltip3_PointerPressed);

            var switchDelayDurationRow = FormRow(advancedGrid, 1, "Auto,Auto,Auto,*");
            switchDelayDurationRow.Children.Add(FormLabel("Switch Delay Duration [ms]"));
            // The duration's range uses the DMXAnimSwitchDelayDuration bounds, while its value
            // path is SwitchDelayDuration.
            switchDelayDurationRow.Children.Add(NumberEdit("switchDelayDurationNumberUpDown", "WindowModel.LSSSPISett.SwitchDelayDuration", "WindowModel.LSSSPISett.DMXAnimSwitchDelayDurationMin", "WindowModel.LSSSPISett.DMXAnimSwitchDelayDurationMax"));
            AddTooltip(switchDelayDurationRow, "tooltip4", "Set the delay for triggering next animation while using DMX controller. Once you move the slider, the controller will trigger next animation after set time (ms) while still playing last animation selected.", window.tooltip4_PointerPressed);

            var synchronizationRow = FormRow(advancedGrid, 2, "Auto,Auto,Auto,*");
            synchronizationRow.Children.Add(FormLabel("DMX Synchronization"));
            synchronizationRow.Children.Add(SettingCheckBox("dmxSynchronizationCheckbox", "WindowModel.LSSSPISett.DMXSynchronization"));
            AddTooltip(synchronizationRow, "tooltip5", "Enable/disable DMX synchronization for the device. Warning - if it's enabled, you can't use simple DMX to trigger the scenes from SD card.", window.tooltip5_PointerPressed);

            var stepSizeRow = FormRow(advancedGrid, 3, "Auto,Auto,Auto,*");
            stepSizeRow.Children.Add(FormLabel("DMX Step Size"));
            stepSizeRow.Children.Add(NumberEdit("dmxStepSizeNumberUpDown", "WindowModel.LSSSPISett.DMXStepSize", "WindowModel.LSSSPISett.DMXStepSizeMin", "WindowModel.LSSSPISett.DMXStepSizeMax"));
            AddTooltip(stepSizeRow, "tooltip6", "You can use several DMX animation channel values to select one animation. E.g., when set 5, the DMX value 0-4 is used to play animation 0 (which is animation off), 5-9 is used to play animation 1 and so on.", window.tooltip6_PointerPressed);

            var holdRow = FormRow(advancedGrid, 4, "Auto,Auto,Auto,*");
            holdRow.Children.Add(FormLabel("Hold After DMX Lost"));
            holdRow.Children.Add(SettingCheckBox("holdAfterDmxLostCheckbox", "WindowModel.LSSSPISett.HoldAfterDmxLost"));
            AddTooltip(holdRow, "tooltip7", "In case this is set to true, the device will continue playing the animation even after the DMX signal is disconnected/lost. By default it's set to false.", window.tooltip7_PointerPressed);

            // The "*,200,*" columns centre a 200-wide column holding the export button.
            var exportRow = FormRow(body, 7, "*,200,*");
            var exportButton = new Button();
            exportButton.Name = "exportButton";
            exportRow.Children.Add(exportButton);
            Grid.SetColumn(exportButton, 1);
            exportButton.Classes.Add("standard");
            nameScope.Register("exportButton", exportButton);
            exportButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Clicks go to the window's exportButton_OnClick handler.
            exportButton.AddHandler(Button.ClickEvent, new EventHandler<RoutedEventArgs>(window.exportButton_OnClick), RoutingStrategies.Direct | RoutingStrategies.Bubble);
            exportButton.Content = "Export To Text File";

            // The footer reuses FormRow on the root grid's last row; with "*,*" columns and the
            // button in column 1, the close button fills the right half and the left half stays
            // empty.
            var footer = FormRow(rootGrid, 2, "*,*");
            var cancelButton = new Button();
            cancelButton.Name = "cancelButton";
            footer.Children.Add(cancelButton);
            Grid.SetColumn(cancelButton, 1);
            cancelButton.Classes.Add("standard");
            nameScope.Register("cancelButton", cancelButton);
            cancelButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The control is named cancelButton, but its click is handled by the window's
            // closeButton_OnClick.
            cancelButton.AddHandler(Button.ClickEvent, new EventHandler<RoutedEventArgs>(window.closeButton_OnClick), RoutingStrategies.Direct | RoutingStrategies.Bubble);
            cancelButton.Content = "Close";

            // The scope is attached only after EndInit. Complete then marks that no more names
            // will be added, so lookups and ElementName bindings waiting on this scope can finish.
            window.EndInit();
            NameScope.SetNameScope(window, nameScope);
            nameScope.Complete();
        }
    }
}
