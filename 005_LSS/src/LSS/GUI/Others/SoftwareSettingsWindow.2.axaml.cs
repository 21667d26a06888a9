/*
 * Builds the whole settings dialog in code: window properties, a color resource dictionary, three
 * type styles, and a four-row grid holding a header, a tabbed body, a factory-reset button and
 * OK/Cancel buttons. InitializeComponent hands the window to BuildWindowLayout. That method
 * creates every control, registers the ones the code-behind needs in a new NameScope, and attaches
 * the scope to the window at the end, after which the accessor properties can find them. Each
 * setting editor comes from a small factory that names it, registers it and binds its value to an
 * AppContext path on the window through an ElementName binding to selfUC. Button clicks and the
 * bind-mode selection go to handler methods on the window instance.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.VisualTree;
using LSS.GUI.Others;
using FenbeRa.GUIUtils;
using NP.Ava.UniDock;

namespace LSS.GUI.Others
{
    public partial class SoftwareSettingsWindow : LSSWindow
    {

        #region Private Methods

        /// <summary>
        /// Must run before any named-control accessor below is read, because they search the name
        /// scope that BuildWindowLayout attaches only as its last steps. Before that, FindControl
        /// finds nothing, the null-forgiving accessors return null, and a dereference throws.
        /// </summary>
        private void InitializeComponent()
        {
            BuildWindowLayout(null, this);
        }

        // The named controls of the layout built below that the code-behind reads, found in its name scope.
        private CheckBox displayScenePreviewInShowCheckbox => this.FindControl<CheckBox>("displayScenePreviewInShowCheckbox")!;
        private CheckBox editModeCheckbox => this.FindControl<CheckBox>("editModeCheckbox")!;
        private CheckBox isEnabledMusicPreviewCheckbox => this.FindControl<CheckBox>("isEnabledMusicPreviewCheckbox")!;
        private CheckBox mcpControlCheck => this.FindControl<CheckBox>("mcpControlCheck")!;
        private CheckBox mcpEnabledCheck => this.FindControl<CheckBox>("mcpEnabledCheck")!;
        private CheckBox mcpExitCheck => this.FindControl<CheckBox>("mcpExitCheck")!;
        private CheckBox mcpReadOnlyCheck => this.FindControl<CheckBox>("mcpReadOnlyCheck")!;
        private CheckBox prioritizeTopLayersCheckbox => this.FindControl<CheckBox>("prioritizeTopLayersCheckbox")!;
        private CheckBox showTopBarsCheckbox => this.FindControl<CheckBox>("showTopBarsCheckbox")!;
        private CheckBox showsGridCheckbox => this.FindControl<CheckBox>("showsGridCheckbox")!;
        private ColorPicker effectBackgroundColorColorButton => this.FindControl<ColorPicker>("effectBackgroundColorColorButton")!;
        private ColorPicker effectForegroundColorColorButton => this.FindControl<ColorPicker>("effectForegroundColorColorButton")!;
        private ColorPicker selectedEffectColorButton => this.FindControl<ColorPicker>("selectedEffectColorButton")!;
        private ColorPicker waveColorButton => this.FindControl<ColorPicker>("waveColorButton")!;
        private NumericUpDown mcpPortNumberUpDown => this.FindControl<NumericUpDown>("mcpPortNumberUpDown")!;
        private NumericUpDown musicPlaybackLatencyMsNumberUpDown => this.FindControl<NumericUpDown>("musicPlaybackLatencyMsNumberUpDown")!;
        private NumericUpDown outputFPSNumberUpDown => this.FindControl<NumericUpDown>("outputFPSNumberUpDown")!;
        private NumericUpDown videoPreviewFPSNumberUpDown => this.FindControl<NumericUpDown>("videoPreviewFPSNumberUpDown")!;
        private NumericUpDown videoPreviewSizeNumberUpDown => this.FindControl<NumericUpDown>("videoPreviewSizeNumberUpDown")!;
        private ComboBox mcpBindModeCombo => this.FindControl<ComboBox>("mcpBindModeCombo")!;
        private TextBlock mcpListeningText => this.FindControl<TextBlock>("mcpListeningText")!;
        private TextBlock mcpSecurityWarning => this.FindControl<TextBlock>("mcpSecurityWarning")!;
        private TextBox mcpTokenBox => this.FindControl<TextBox>("mcpTokenBox")!;
        private TabItem mcpTabItem => this.FindControl<TabItem>("mcpTabItem")!;
        private TabControl settingsTabControl => this.FindControl<TabControl>("settingsTabControl")!;

        /// <summary>
        /// Holds the factory given to the resource dictionary as a deferred entry. The dictionary
        /// calls it when TheDockManager is first looked up, so the DockManager is created on demand
        /// rather than while the layout is built.
        /// </summary>
        private static class SettingsXamlClosure
        {
            public static object BuildDockManager(IServiceProvider serviceProvider) => new DockManager();
        }

        /// <summary>
        /// Order matters in several places. The window is named and registered as selfUC before any
        /// binding uses that name. Resources are filled before the header reads WindowHeaderColor
        /// from them. Every named control is registered before SetNameScope and Complete run at the
        /// end. Each tab is a one-column grid holding one sub-grid per row, and its trailing star
        /// row takes the leftover height so the rows stack at the top.
        /// </summary>
        private static void BuildWindowLayout(IServiceProvider serviceProvider, SoftwareSettingsWindow window)
        {
            // One scope is shared by all the factories below; FindControl and the ElementName
            // bindings both resolve names against it.
            var nameScope = new NameScope();

            // Everything set up to the matching EndInit counts as the window's initialization.
            window.BeginInit();
            // selfUC is the ElementName every setting binding targets, so the window binds its own
            // AppContext paths.
            window.Name = "selfUC";
            nameScope.Register("selfUC", window);
            window.Width = 365d;
            window.Height = 500d;
            // A dynamic resource reference follows later changes to the window's resources, so
            // binding it here still resolves to the deferred entry even though window.Resources is
            // assigned further down.
            window.Bind(DockAttachedProperties.TheDockManagerProperty, new DynamicResourceExtension("TheDockManager"));
            // The Self relative source makes this window the value of its own DockChildWindowOwner
            // property.
            window.Bind(DockAttachedProperties.DockChildWindowOwnerProperty, new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            DockAttachedProperties.SetWindowId(window, "MappingWindow");
            window.TransparencyLevelHint = new[] { WindowTransparencyLevel.AcrylicBlur };
            // With the client area extended and no chrome, the window draws no system title bar;
            // the header row built below is the only title strip this code draws.
            window.ExtendClientAreaToDecorationsHint = true;
            window.ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.CanResize = false;
            window.Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF333333));

            // Entries are stored as Color values rather than brushes; the header below wraps one
            // in a brush itself.
            var resources = new ResourceDictionary();
            resources.AddDeferred("TheDockManager", SettingsXamlClosure.BuildDockManager);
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
            window.Resources = resources;

            // Every Label is 190 wide, matching the fixed 190 first column of the Reset rows, so
            // those buttons line up under the editors that follow the Auto label column of each
            // setting row.
            window.Styles.Add(new Style(x => x.OfType<Label>())
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 190d),
                    new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center)
                }
            });
            // Fixed editor width. The bind-mode combo and token box set the same 150 explicitly,
            // so the MCP column stays even.
            window.Styles.Add(new Style(x => x.OfType<NumericUpDown>())
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 150d)
                }
            });
            // Only buttons with the standard class get the 10 margin and stretch; the help button
            // uses another class and keeps its 26 by 26 size.
            window.Styles.Add(new Style(x => x.OfType<Button>().Class("standard"))
            {
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(10d, 10d, 10d, 10d)),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)
                }
            });

            // Rows are: header (Auto), tab body (star, taking all remaining height), factory-reset
            // strip and OK/Cancel strip, the last two sized to their content.
            var rootGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto") };
            window.Content = rootGrid;

            // Header
            var header = new Grid
            {
                Name = "header",
                ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
                RowDefinitions = new RowDefinitions("*"),
                IsHitTestVisible = false,
                Height = 34d,
                Background = new ImmutableSolidColorBrush((Color)resources["WindowHeaderColor"])
            };
            // The header brush above is built once from the resource value, so the header keeps
            // this color even if WindowHeaderColor is later replaced. That lookup must follow the
            // Add calls, or the indexer throws. With hit testing off, neither the header nor its
            // logo and title take pointer input.
            nameScope.Register("header", header);
            Grid.SetRow(header, 0);
            rootGrid.Children.Add(header);

            // Column 1 of the header is Auto between two star columns, so this title block stays
            // centered whatever the window width.
            var titleGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("34,*") };
            Grid.SetColumn(titleGrid, 1);
            header.Children.Add(titleGrid);

            var logoImage = new Image
            {
                Source = LoadBitmap("avares://LSS4/Assets/large_logo.png"),
                Width = 22d,
                Height = 22d,
                Margin = new Thickness(9d, 6d, 9d, 6d)
            };
            Grid.SetColumn(logoImage, 0);
            titleGrid.Children.Add(logoImage);

            var titleText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Text = "Software Settings"
            };
            Grid.SetColumn(titleText, 1);
            titleGrid.Children.Add(titleText);

            // Body
            var bodyGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("26,*"),
                ColumnDefinitions = new ColumnDefinitions("*"),
                Margin = new Thickness(4d, 4d, 4d, 4d)
            };
            Grid.SetRow(bodyGrid, 1);
            rootGrid.Children.Add(bodyGrid);

            // The star column comes first, which pushes the help button into the Auto column at
            // the right edge.
            var helpGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            Grid.SetRow(helpGrid, 0);
            bodyGrid.Children.Add(helpGrid);

            var helpButton = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Width = 26d,
                Height = 26d,
                CornerRadius = new CornerRadius(13d),
                Content = new Image
                {
                    Source = LoadBitmap("avares://LSS4/Assets/Ribbon/help2018.png"),
                    Width = 26d,
                    Height = 26d
                }
            };
            helpButton.Classes.Add("dialogTopPanelLightButton");
            // Handlers are instance methods of the window, so the static builder reaches them
            // through the window argument.
            helpButton.Click += window.helpButton_OnClick;
            Grid.SetColumn(helpButton, 1);
            helpGrid.Children.Add(helpButton);

            // Tabs are added in the order General, Rendering, Show, MCP, which gives them indexes
            // 0 to 3 in this control.
            var settingsTabControl = new TabControl { Name = "settingsTabControl" };
            nameScope.Register("settingsTabControl", settingsTabControl);
            Grid.SetRow(settingsTabControl, 1);
            bodyGrid.Children.Add(settingsTabControl);

            // General
            var generalGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,*"),
                ColumnDefinitions = new ColumnDefinitions("*")
            };
            // Each row index must be distinct within a tab grid, or two setting rows overlap in
            // the same cell.
            generalGrid.Children.Add(CreateSettingRow(0, "Prioritize Top Layers",
                CreateCheckBox("prioritizeTopLayersCheckbox", "AppContext.PrioritizeTopLayersReadonly", nameScope)));
            generalGrid.Children.Add(CreateSettingRow(1, "Show Top Bars",
                CreateCheckBox("showTopBarsCheckbox", "AppContext.IsMainTopBarsVisibleReadonly", nameScope)));
            generalGrid.Children.Add(CreateSettingRow(2, "Shows Grid",
                CreateCheckBox("showsGridCheckbox", "AppContext.ShowsGridReadonly", nameScope)));
            generalGrid.Children.Add(CreateSettingRow(3, "Edit mode",
                CreateCheckBox("editModeCheckbox", "AppContext.EditModeReadonly", nameScope)));
            // The 190 first column stays empty and the button fills the star column, placing it
            // under the editors.
            generalGrid.Children.Add(CreateButtonRow(4, "190,*", "Reset", window.resetGeneralButton_OnClick));
            settingsTabControl.Items.Add(new TabItem { Header = "General", Content = generalGrid });

            // Rendering
            var renderingGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*"),
                ColumnDefinitions = new ColumnDefinitions("*")
            };
            // Ranges go straight into Minimum and Maximum: 1 to 60 for both frame rates and 100 to
            // 4000 for the preview resolution.
            renderingGrid.Children.Add(CreateSettingRow(0, "Output FPS",
                CreateNumberUpDown("outputFPSNumberUpDown", "AppContext.OutputFPSReadonly", 1m, 60m, nameScope)));
            renderingGrid.Children.Add(CreateSettingRow(1, "Video Preview FPS",
                CreateNumberUpDown("videoPreviewFPSNumberUpDown", "AppContext.VideoPreviewFPSReadonly", 1m, 60m, nameScope)));
            renderingGrid.Children.Add(CreateSettingRow(2, "Video Preview Resolution",
                CreateNumberUpDown("videoPreviewSizeNumberUpDown", "AppContext.VideoPreviewSizeReadonly", 100m, 4000m, nameScope)));
            renderingGrid.Children.Add(CreateButtonRow(3, "190,*", "Reset", window.resetRenderingButton_OnClick));
            settingsTabControl.Items.Add(new TabItem { Header = "Rendering", Content = renderingGrid });

            // Show
            var showGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,*"),
                ColumnDefinitions = new ColumnDefinitions("*")
            };
            // The Show tab mixes checkboxes, color pickers and a latency field; each color picker
            // takes a tooltip and a separate title string.
            showGrid.Children.Add(CreateSettingRow(0, "Display Scene Preview in Show",
                CreateCheckBox("displayScenePreviewInShowCheckbox", "AppContext.DisplayScenePreviewInShowReadonly", nameScope)));
            showGrid.Children.Add(CreateSettingRow(1, "Effect Foreground Color",
                CreateColorPicker("effectForegroundColorColorButton", "AppContext.EffectForegroundColorReadonly",
                    "Effect foreground color in Show", "Effect Foreground Color", nameScope)));
            showGrid.Children.Add(CreateSettingRow(2, "Effect Background Color",
                CreateColorPicker("effectBackgroundColorColorButton", "AppContext.EffectBackgroundColorReadonly",
                    "Effect Background Color in Show", "Effect background color", nameScope)));
            showGrid.Children.Add(CreateSettingRow(3, "Selected Effect Color",
                CreateColorPicker("selectedEffectColorButton", "AppContext.SelectedEffectColorReadonly",
                    "Selected Effect Color in Show", "Selected effect color", nameScope)));
            showGrid.Children.Add(CreateSettingRow(4, "Wave Color",
                CreateColorPicker("waveColorButton", "AppContext.WaveColorReadonly",
                    "Music Color in Show", "Music color", nameScope)));
            showGrid.Children.Add(CreateSettingRow(5, "Enable Music Preview",
                CreateCheckBox("isEnabledMusicPreviewCheckbox", "AppContext.IsEnabledMusicPreviewReadonly", nameScope)));
            // Latency is limited to 1 to 1000 and shown without decimals.
            showGrid.Children.Add(CreateSettingRow(6, "Music Playback Latency ms",
                CreateNumberUpDown("musicPlaybackLatencyMsNumberUpDown", "AppContext.MusicPlaybackLatencyMsReadonly", 1m, 1000m, nameScope)));
            showGrid.Children.Add(CreateButtonRow(7, "190,*", "Reset", window.resetShowButton_OnClick));
            settingsTabControl.Items.Add(new TabItem { Header = "Show", Content = showGrid });

            // MCP
            var mcpGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,*"),
                ColumnDefinitions = new ColumnDefinitions("*")
            };
            mcpGrid.Children.Add(CreateSettingRow(0, "Enable MCP server",
                CreateCheckBox("mcpEnabledCheck", "AppContext.McpEnabledReadonly", nameScope)));
            // Port is limited to the full port range of 1 to 65535.
            mcpGrid.Children.Add(CreateSettingRow(1, "Port",
                CreateNumberUpDown("mcpPortNumberUpDown", "AppContext.McpPortReadonly", 1m, 65535m, nameScope)));

            // The combo has no binding and no initial selection here. The handler is attached
            // before the items are added, so any later selection change, including one made in
            // code, reaches mcpBindModeCombo_SelectionChanged.
            var mcpBindModeCombo = new ComboBox { Name = "mcpBindModeCombo", Width = 150d };
            nameScope.Register("mcpBindModeCombo", mcpBindModeCombo);
            mcpBindModeCombo.SelectionChanged += window.mcpBindModeCombo_SelectionChanged;
            // Item order fixes the indexes: 0 is localhost only and 1 also allows other computers
            // on the network.
            mcpBindModeCombo.Items.Add(new ComboBoxItem { Content = "Only this computer (localhost)" });
            mcpBindModeCombo.Items.Add(new ComboBoxItem { Content = "Also other computers on this network" });
            mcpGrid.Children.Add(CreateSettingRow(2, "Accessible from", mcpBindModeCombo));

            // Has no binding or initial text, so it stays empty until something sets its Text.
            var mcpListeningText = new TextBlock
            {
                Name = "mcpListeningText",
                Margin = new Thickness(4d, 4d, 4d, 4d),
                VerticalAlignment = VerticalAlignment.Center
            };
            nameScope.Register("mcpListeningText", mcpListeningText);
            mcpGrid.Children.Add(CreateSettingRow(3, "Listening on", mcpListeningText));

            var mcpTokenBox = new TextBox
            {
                Name = "mcpTokenBox",
                Margin = new Thickness(4d, 4d, 4d, 4d),
                Width = 150d
            };
            nameScope.Register("mcpTokenBox", mcpTokenBox);
            // Unlike the other editors, the token is bound one way: the AppContext value updates
            // the box, but typing in it does not write back through the binding.
            var tokenBinding = CreateSelfBinding("AppContext.McpTokenReadonly", nameScope);
            tokenBinding.Mode = BindingMode.OneWay;
            mcpTokenBox.Bind(TextBox.TextProperty, tokenBinding);
            mcpGrid.Children.Add(CreateSettingRow(4, "API token (optional)", mcpTokenBox));

            // With columns Auto,Auto and nothing in column 0, that column collapses to zero width.
            // Generate key therefore sits at the left edge, sized to its content, instead of under
            // the editors.
            mcpGrid.Children.Add(CreateButtonRow(5, "Auto,Auto", "Generate key", window.mcpGenerateKeyButton_OnClick));
            mcpGrid.Children.Add(CreateSettingRow(6, "Allow read-only",
                CreateCheckBox("mcpReadOnlyCheck", "AppContext.McpAllowReadOnlyReadonly", nameScope)));
            mcpGrid.Children.Add(CreateSettingRow(7, "Allow control",
                CreateCheckBox("mcpControlCheck", "AppContext.McpAllowControlReadonly", nameScope)));
            mcpGrid.Children.Add(CreateSettingRow(8, "Allow application exit",
                CreateCheckBox("mcpExitCheck", "AppContext.McpAllowApplicationExitReadonly", nameScope)));

            // Row 9 holds the warning in its own one-column grid, so the wrapped text spans the
            // full tab width instead of only the editor column.
            var warningGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*") };
            Grid.SetRow(warningGrid, 9);
            // Starts without text; wrapping lets a long message increase the row height instead of
            // being cut off.
            var mcpSecurityWarning = new TextBlock
            {
                Name = "mcpSecurityWarning",
                Margin = new Thickness(4d, 4d, 4d, 4d),
                Foreground = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF991111)),
                TextWrapping = TextWrapping.Wrap
            };
            nameScope.Register("mcpSecurityWarning", mcpSecurityWarning);
            Grid.SetColumn(mcpSecurityWarning, 0);
            warningGrid.Children.Add(mcpSecurityWarning);
            mcpGrid.Children.Add(warningGrid);

            mcpGrid.Children.Add(CreateButtonRow(10, "190,*", "Reset", window.resetMCPButton_OnClick));

            // This tab is named and registered so the mcpTabItem accessor can reach it; the other
            // three tabs stay anonymous.
            var mcpTabItem = new TabItem { Header = "MCP", Name = "mcpTabItem", Content = mcpGrid };
            nameScope.Register("mcpTabItem", mcpTabItem);
            settingsTabControl.Items.Add(mcpTabItem);

            // Factory reset
            var factoryResetGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*"),
                Margin = new Thickness(4d, 0d, 4d, 0d)
            };
            Grid.SetRow(factoryResetGrid, 2);
            rootGrid.Children.Add(factoryResetGrid);

            // The button is not registered, so code reaches it only through the
            // factoryResetButton_OnClick wiring.
            var factoryResetButton = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Content = "Reset All Settings"
            };
            factoryResetButton.Classes.Add("standard");
            factoryResetButton.Click += window.factoryResetButton_OnClick;
            factoryResetGrid.Children.Add(factoryResetButton);

            // OK / Cancel
            var dialogButtonsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
            Grid.SetRow(dialogButtonsGrid, 3);
            rootGrid.Children.Add(dialogButtonsGrid);

            var okButton = new Button
            {
                Name = "okButton",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Content = "OK"
            };
            okButton.Classes.Add("standard");
            nameScope.Register("okButton", okButton);
            okButton.Click += window.okButton_OnClick;
            Grid.SetColumn(okButton, 0);
            dialogButtonsGrid.Children.Add(okButton);

            var cancelButton = new Button
            {
                Name = "cancelButton",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Content = "Cancel"
            };
            cancelButton.Classes.Add("standard");
            nameScope.Register("cancelButton", cancelButton);
            cancelButton.Click += window.cancelButton_OnClick;
            Grid.SetColumn(cancelButton, 1);
            dialogButtonsGrid.Children.Add(cancelButton);

            window.EndInit();

            // The scope is attached only after the whole tree exists. Complete then seals it, and
            // Register throws on a completed scope, so every registration must come before this
            // line.
            NameScope.SetNameScope(window, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// In an avares URI the host part names the assembly and the path names the embedded asset.
        /// AssetLoader.Open throws if there is no such asset, so a wrong path fails window
        /// construction.
        /// </summary>
        private static Bitmap LoadBitmap(string uri)
        {
            return new Bitmap(AssetLoader.Open(new Uri(uri)));
        }

        /// <summary>
        /// Targets the element named selfUC in the given scope, which is the window itself. A path
        /// such as AppContext.ShowsGridReadonly is therefore read from the window's AppContext
        /// property. The scope is held through a weak reference, so the binding does not keep it
        /// alive.
        /// </summary>
        private static Binding CreateSelfBinding(string path, INameScope nameScope)
        {
            return new Binding(path)
            {
                ElementName = "selfUC",
                NameScope = new WeakReference<INameScope>(nameScope)
            };
        }

        /// <summary>
        /// Returns a two-column sub-grid for the tab grid at the given row. The label takes the
        /// Auto column, which is 190 wide through the Label style, and the editor fills the rest.
        /// The editor must not already have a parent, because it is added as this grid's child.
        /// </summary>
        private static Grid CreateSettingRow(int row, string labelText, Control editor)
        {
            var rowGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            Grid.SetRow(rowGrid, row);

            var label = new Label { Content = labelText };
            Grid.SetColumn(label, 0);
            rowGrid.Children.Add(label);

            Grid.SetColumn(editor, 1);
            rowGrid.Children.Add(editor);
            return rowGrid;
        }

        /// <summary>
        /// The button always goes into column 1, so the column string decides where it lands:
        /// "190,*" puts it under the editors, and "Auto,Auto" puts it at the left, sized to its
        /// content.
        /// </summary>
        private static Grid CreateButtonRow(int row, string columns, string content, EventHandler<RoutedEventArgs> click)
        {
            var rowGrid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns) };
            Grid.SetRow(rowGrid, row);

            var button = new Button { Content = content };
            button.Classes.Add("standard");
            button.Click += click;
            Grid.SetColumn(button, 1);
            rowGrid.Children.Add(button);
            return rowGrid;
        }

        /// <summary>
        /// The binding sets no mode, so IsChecked's default mode applies. The name must be unique
        /// within the scope, or Register throws.
        /// </summary>
        private static CheckBox CreateCheckBox(string name, string path, INameScope nameScope)
        {
            var checkBox = new CheckBox
            {
                Name = name,
                Margin = new Thickness(4d, 4d, 4d, 4d)
            };
            nameScope.Register(name, checkBox);
            checkBox.Bind(ToggleButton.IsCheckedProperty, CreateSelfBinding(path, nameScope));
            return checkBox;
        }

        /// <summary>
        /// FormatString 0 shows whole numbers only; for example, a value of 29.5 is displayed as
        /// 30. The mouse-wheel flag is set through the NumberEditBehavior helper on each editor
        /// this factory makes.
        /// </summary>
        private static NumericUpDown CreateNumberUpDown(string name, string path, decimal minimum, decimal maximum, INameScope nameScope)
        {
            var numberUpDown = new NumericUpDown { Name = name };
            nameScope.Register(name, numberUpDown);
            numberUpDown.Bind(NumericUpDown.ValueProperty, CreateSelfBinding(path, nameScope));
            numberUpDown.Minimum = minimum;
            numberUpDown.Maximum = maximum;
            numberUpDown.FormatString = "0";
            numberUpDown.Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF404040));
            NumberEditBehavior.SetHandleWheelWhenNotFocused(numberUpDown, true);
            return numberUpDown;
        }

        /// <summary>
        /// The title and tooltip are separate strings. Padding is removed and every alignment is
        /// stretched, so the picker fills its editor cell. The color is bound through
        /// ColorRGBWProperty, using the same selfUC binding as the other editors.
        /// </summary>
        private static ColorPicker CreateColorPicker(string name, string path, string toolTip, string title, INameScope nameScope)
        {
            var colorPicker = new ColorPicker
            {
                Name = name,
                Padding = new Thickness(0d, 0d, 0d, 0d),
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            nameScope.Register(name, colorPicker);
            ToolTip.SetTip(colorPicker, toolTip);
            colorPicker.Title = title;
            colorPicker.Bind(ColorPicker.ColorRGBWProperty, CreateSelfBinding(path, nameScope));
            return colorPicker;
        }

        #endregion Private Methods
    }
}
