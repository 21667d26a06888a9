/*
 * Builds the whole SD card export window in code. It creates a native menu, a custom title header
 * with undo and redo buttons, a ribbon top panel with Home and Help tabs, a docking area holding
 * three dock panes, and a status bar. Small local factory functions create each control, give it a
 * name, and register it in one NameScope, which the FindControl accessors read later. Enabled and
 * visible states are bound to paths on the window itself, such as WindowContext and
 * SDCardWindowModel, and clicks are wired to the window's handler methods. The dock manager is a
 * deferred window resource that is created only when it is first looked up.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using NP.Ava.UniDock;
using LSS.GUI.Others;

namespace LSS.GUI.SDCards
{
    public partial class SDCardWindow : LSSWindow
    {
        // The window has no .axaml: its constructor's InitializeComponent is the tree built below.
        private void InitializeComponent(bool loadXaml = true, bool attachDevTools = true) => PopulateWindow(null, this);

        // The named elements of that tree that the window's code reads, found in its name scope.
        private TabControl headerTabControl => this.FindControl<TabControl>("headerTabControl")!;
        private RootDockGroup rootDockGroup => this.FindControl<RootDockGroup>("rootDockGroup")!;
        /// <summary>
        /// The name looked up here must match the one registered on the banks dock window in
        /// PopulateWindow; FindControl returns null for an unknown name, and the null-forgiving
        /// operator only silences the compiler.
        /// </summary>
        private SDCardsBanksDockWindow sdCardsBanksDockWindow => this.FindControl<SDCardsBanksDockWindow>("sdCardsBanksDockWindow")!;

        #region Window Layout

        /// <summary>
        /// Builds every element, assigns it into the window, and finishes by attaching and
        /// completing the name scope. serviceProvider is used only by the deferred dock manager
        /// factory, so it is captured now and read later.
        /// </summary>
        private static void PopulateWindow(IServiceProvider serviceProvider, SDCardWindow window)
        {
            var nameScope = new NameScope();

            // Both steps are needed: Name lets styles and selectors see the element, and the scope
            // registration lets FindControl resolve it. Each name must be unique within this one
            // scope.
            void Register(StyledElement element, string name)
            {
                element.Name = name;
                nameScope.Register(name, element);
            }

            // Setting Source to the window makes the path resolve against the window's own
            // properties rather than its DataContext, so "WindowContext.CanUndo" reads
            // window.WindowContext.CanUndo.
            Binding WindowBinding(string path) => new Binding(path) { Source = window };

            Bitmap LoadBitmap(string path) => new Bitmap(AssetLoader.Open(new Uri("avares://LSS4" + path)));

            // Makes a button's content grid follow the button's ActualWidth and ActualHeight, so
            // the grid keeps the button's size instead of sizing to its own children.
            void BindToButtonSize(Grid grid, Button button)
            {
                grid.Bind(Layoutable.WidthProperty, new Binding("ActualWidth") { Source = button });
                grid.Bind(Layoutable.HeightProperty, new Binding("ActualHeight") { Source = button });
            }

            // The command binding uses the window as its anchor. A null gesture leaves the item
            // without a shortcut; otherwise the text is parsed, so "shift+cmd+z" gives Z with the
            // Shift and Command modifiers.
            NativeMenuItem CreateMenuItem(string header, Binding command, string gesture = null)
            {
                var item = new NativeMenuItem { Header = header };
                item.Bind(NativeMenuItem.CommandProperty, command, window);
                if (gesture != null)
                {
                    item.Gesture = KeyGesture.Parse(gesture);
                }
                return item;
            }

            // Builds a header icon button: the given column, an IsEnabled bound to a window path,
            // a tooltip, a click handler, and an image in the first row of a two-row content grid
            // sized to the button.
            Button CreateTitlePanelButton(string name, int column, string isEnabledPath, string tip, EventHandler<RoutedEventArgs> onClick, string imagePath)
            {
                var button = new Button();
                Register(button, name);
                Grid.SetColumn(button, column);
                button.Classes.Add("titlePanelButton");
                button.Bind(InputElement.IsEnabledProperty, WindowBinding(isEnabledPath));
                ToolTip.SetTip(button, tip);
                button.Click += onClick;

                var content = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };
                button.Content = content;
                BindToButtonSize(content, button);

                var image = new Image { Source = LoadBitmap(imagePath) };
                content.Children.Add(image);
                Grid.SetRow(image, 0);
                // The icon is scaled to the button, so the interpolation mode decides how smooth
                // the resized bitmap looks.
                RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.MediumQuality);

                return button;
            }

            // Centered caption with a fixed 14 unit height. Callers change padding or width
            // afterwards for the button they build.
            TextBlock CreateCaption(string text) => new TextBlock
            {
                TextAlignment = TextAlignment.Center,
                Height = 14,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0),
                Text = text
            };

            // Builds a ribbon button with a square image of imageSize in row 0 and the caption in
            // a 26 unit high grid in row 1. Callers set the column, width, tooltip and enabled
            // binding after it returns.
            Button CreateLargeButton(string name, string imagePath, double imageSize, TextBlock caption, EventHandler<RoutedEventArgs> onClick)
            {
                var button = new Button();
                Register(button, name);
                button.Classes.Add("topPanelLargeButton");
                button.Click += onClick;

                var content = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };
                button.Content = content;
                BindToButtonSize(content, button);
                content.Margin = new Thickness(0);

                var image = new Image
                {
                    Source = LoadBitmap(imagePath),
                    Width = imageSize,
                    Height = imageSize,
                    Margin = new Thickness(2, 4, 2, 2)
                };
                content.Children.Add(image);
                Grid.SetRow(image, 0);

                var captionGrid = new Grid { Height = 26, VerticalAlignment = VerticalAlignment.Center };
                content.Children.Add(captionGrid);
                Grid.SetRow(captionGrid, 1);
                captionGrid.Children.Add(caption);

                return button;
            }

            // Left-aligned caption with a fixed width of 120, so captions of different lengths
            // line up inside stacked small buttons.
            TextBlock CreateSmallCaption(string text) => new TextBlock
            {
                TextAlignment = TextAlignment.Left,
                Width = 120,
                Text = text
            };

            // Builds a one-line ribbon button: a 20 by 20 icon in the Auto column and the caption
            // in the star column, placed in the given row of its parent grid.
            Button CreateSmallButton(string name, int row, string imagePath, TextBlock caption, EventHandler<RoutedEventArgs> onClick)
            {
                var button = new Button();
                Register(button, name);
                Grid.SetRow(button, row);
                button.Classes.Add("topPanelButton");
                button.Click += onClick;

                var content = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
                button.Content = content;
                BindToButtonSize(content, button);
                content.Margin = new Thickness(0);

                var image = new Image
                {
                    Source = LoadBitmap(imagePath),
                    Width = 20,
                    Height = 20,
                    Margin = new Thickness(5, 0, 5, 0)
                };
                content.Children.Add(image);
                Grid.SetColumn(image, 0);

                var captionGrid = new Grid { VerticalAlignment = VerticalAlignment.Center };
                content.Children.Add(captionGrid);
                Grid.SetColumn(captionGrid, 1);
                captionGrid.Children.Add(caption);

                return button;
            }

            // Each separator is an empty StackPanel. Only its "separator" style class gives it any
            // look, so removing that class leaves an invisible gap.
            StackPanel CreateSeparator()
            {
                var separatorPanel = new StackPanel();
                separatorPanel.Classes.Add("separator");
                return separatorPanel;
            }

            // Wraps a button grid and a group label into one ribbon group. The buttons go in row 0
            // and the label in row 2, and the star row 1 between them takes any extra height,
            // which keeps labels on the bottom edge when groups differ in height.
            Grid CreateRibbonGroup(Grid buttonsGrid, TextBlock label)
            {
                var group = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };

                group.Children.Add(buttonsGrid);
                Grid.SetRow(buttonsGrid, 0);

                var tools = new Grid();
                group.Children.Add(tools);
                Grid.SetRow(tools, 2);
                tools.Classes.Add("ribbon_tools");

                label.Classes.Add("ribbon_tools");
                tools.Children.Add(label);

                return group;
            }

            // Each tab's content is the whole WrapPanel ribbon, so its groups wrap onto new lines
            // when the window is too narrow.
            TabItem CreateTabItem(string header, WrapPanel ribbon) => new TabItem
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                Header = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Text = header },
                Content = ribbon
            };

            // Window
            Register(window, "selfUC");
            window.Width = 1200;
            window.Height = 1000;
            // A dynamic resource reference is used because "TheDockManager" is only added to
            // window.Resources a few lines later; the reference picks up that resource once it
            // exists.
            window.Bind(DockAttachedProperties.TheDockManagerProperty, new DynamicResourceExtension("TheDockManager"));
            // The RelativeSource Self binding makes the window its own dock child window owner.
            window.Bind(
                DockAttachedProperties.DockChildWindowOwnerProperty,
                new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            DockAttachedProperties.SetWindowId(window, "MainWindow");
            window.Title = "Export SD Card";
            // These are hints only: where the platform offers no acrylic blur or extended client
            // area, the window falls back. With the client area extended, the header row drawn
            // below takes the place of the system title bar.
            window.TransparencyLevelHint = new[] { WindowTransparencyLevel.AcrylicBlur };
            window.ExtendClientAreaToDecorationsHint = true;

            var resources = new ResourceDictionary();
            // AddDeferred stores a factory, not an instance, so BuildDockManager runs on the first
            // lookup of the key rather than here.
            resources.AddDeferred("TheDockManager", _ => BuildDockManager(serviceProvider));
            window.Resources = resources;

            // Native menu
            var mainMenu = new NativeMenu();

            // The gestures use "cmd", and each menu takes effect where the platform shows native
            // menus.
            var fileMenu = new NativeMenu();
            // The window's DataContext is set only after this tree is built, so these bind to the
            // window (its own DataContext) as the others do.
            fileMenu.Items.Add(CreateMenuItem("Save & Close", WindowBinding("SaveAndCloseCommand")));
            fileMenu.Items.Add(CreateMenuItem("Save", WindowBinding("SaveCommand"), "cmd+s"));
            mainMenu.Items.Add(new NativeMenuItem { Header = "File", Menu = fileMenu });

            var editMenu = new NativeMenu();
            editMenu.Items.Add(CreateMenuItem("Undo", WindowBinding("UndoCommand"), "cmd+z"));
            editMenu.Items.Add(CreateMenuItem("Redo", WindowBinding("RedoCommand"), "shift+cmd+z"));
            editMenu.Items.Add(new NativeMenuItemSeparator());
            editMenu.Items.Add(CreateMenuItem("Export Bank to SD Card", WindowBinding("ExportBankToSDCardCommand")));
            editMenu.Items.Add(CreateMenuItem("Clear SD Card", WindowBinding("ClearSDCardCommand")));
            var removeFileMenuItem = CreateMenuItem("Remove File", WindowBinding("RemoveFileSDCardCommand"), "delete");
            // This item is enabled only while SDCardWindowModel.IsSelectedSomeSDCard is true; the
            // other menu items keep their default enabled state.
            removeFileMenuItem.Bind(NativeMenuItem.IsEnabledProperty, WindowBinding("SDCardWindowModel.IsSelectedSomeSDCard"));
            editMenu.Items.Add(removeFileMenuItem);
            mainMenu.Items.Add(new NativeMenuItem { Header = "Edit", Menu = editMenu });

            var exportMenu = new NativeMenu();
            var exportLN2MenuItem = CreateMenuItem("Export LN2", WindowBinding("ExportLN2Command"));
            // Both export items follow SelectedSDCard.IsNotEmpty, the same flag as the matching
            // ribbon buttons, so the menu and the ribbon agree.
            exportLN2MenuItem.Bind(NativeMenuItem.IsEnabledProperty, WindowBinding("SDCardWindowModel.SelectedSDCard.IsNotEmpty"));
            exportMenu.Items.Add(exportLN2MenuItem);
            var exportLDMMenuItem = CreateMenuItem("Export LDM", WindowBinding("ExportLDMCommand"));
            exportLDMMenuItem.Bind(NativeMenuItem.IsEnabledProperty, WindowBinding("SDCardWindowModel.SelectedSDCard.IsNotEmpty"));
            exportMenu.Items.Add(exportLDMMenuItem);
            mainMenu.Items.Add(new NativeMenuItem { Header = "Export to SD Card", Menu = exportMenu });

            var helpMenu = new NativeMenu();
            helpMenu.Items.Add(CreateMenuItem("Help", WindowBinding("HelpCommand")));
            helpMenu.Items.Add(CreateMenuItem("About", WindowBinding("AboutCommand")));
            mainMenu.Items.Add(new NativeMenuItem { Header = "Help", Menu = helpMenu });

            NativeMenu.SetMenu(window, mainMenu);

            // Root grid
            var rootGrid = new Grid();
            // Rows are the header (Auto), the top panel (Auto), the docking area (star, taking all
            // remaining height), and the status bar (Auto).
            rootGrid.RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto");

            // Window header
            var header = new Grid();
            rootGrid.Children.Add(header);
            Register(header, "header");
            header.Classes.Add("header");
            Grid.SetRow(header, 0);
            // The two star columns center the title in column 1. Column 3 holds the light-mode
            // background drawn behind the system buttons.
            header.ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto");
            header.RowDefinitions = new RowDefinitions("*");
            // The header ignores pointer input. The undo and redo grid shares row 0 and is added
            // after it, so that grid is drawn on top and receives the clicks.
            header.IsHitTestVisible = false;
            header.Height = 34;
            BindingHelpers.ApplyPanelBackground(header, header.FindResource("WindowHeaderColor"));

            var titleGrid = new Grid();
            header.Children.Add(titleGrid);
            Grid.SetColumn(titleGrid, 1);
            // The fixed 34 unit column holds the logo, and the title takes the rest of the width.
            titleGrid.ColumnDefinitions = new ColumnDefinitions("34,*");

            var logoImage = new Image();
            titleGrid.Children.Add(logoImage);
            Grid.SetColumn(logoImage, 0);
            logoImage.Source = LoadBitmap("/Assets/large_logo.png");
            logoImage.Width = 22;
            logoImage.Height = 22;
            logoImage.Margin = new Thickness(9, 6, 9, 6);

            var titleTextBlock = new TextBlock();
            titleGrid.Children.Add(titleTextBlock);
            Grid.SetColumn(titleTextBlock, 1);
            titleTextBlock.VerticalAlignment = VerticalAlignment.Center;
            titleTextBlock.TextAlignment = TextAlignment.Center;
            // The header text is bound to the window Title, so any later change to Title also
            // updates the header.
            titleTextBlock.Bind(TextBlock.TextProperty, WindowBinding("Title"));

            var systemButtonsBackground = new Border();
            header.Children.Add(systemButtonsBackground);
            Grid.SetColumn(systemButtonsBackground, 3);
            systemButtonsBackground.Classes.Add("system_buttons_background_for_light_mode");
            // The background is shown only while AppContext.IsSystemInLightMode is true.
            systemButtonsBackground.Bind(Visual.IsVisibleProperty, WindowBinding("AppContext.IsSystemInLightMode"));

            // Undo / redo
            var undoRedoGrid = new Grid();
            rootGrid.Children.Add(undoRedoGrid);
            Grid.SetColumn(undoRedoGrid, 0);
            Grid.SetRow(undoRedoGrid, 0);
            // Column 0 is an empty spacer whose width comes from WindowContext.UndoRedoLeftMargin,
            // so the undo and redo buttons start that far from the left edge.
            undoRedoGrid.ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,*");

            var undoRedoMarginGrid = new Grid();
            undoRedoGrid.Children.Add(undoRedoMarginGrid);
            Grid.SetColumn(undoRedoMarginGrid, 0);
            undoRedoMarginGrid.Bind(Layoutable.WidthProperty, WindowBinding("WindowContext.UndoRedoLeftMargin"));

            // The undo and redo buttons are enabled from WindowContext.CanUndo and CanRedo. Their
            // Click handlers are separate from the menu's UndoCommand and RedoCommand.
            undoRedoGrid.Children.Add(CreateTitlePanelButton(
                "undoButton", 1, "WindowContext.CanUndo", "Undo action (Ctrl+Z)",
                window.undoButton_OnClick, "/Assets/Mapping/undo_on.png"));

            undoRedoGrid.Children.Add(CreateTitlePanelButton(
                "redoButton", 2, "WindowContext.CanRedo", "Redo action (Ctrl+Y)",
                window.redoButton_OnClick, "/Assets/Mapping/redo_on.png"));

            // Top panel
            var topPanel = new Grid();
            rootGrid.Children.Add(topPanel);
            Register(topPanel, "topPanel");
            Grid.SetRow(topPanel, 1);
            topPanel.RowDefinitions = new RowDefinitions("Auto,Auto");
            // ZIndex 1 draws the top panel above its siblings in the root grid, so content that
            // overflows it covers the docking area unless clipping is on. Clipping is bound to
            // IsTemporaryHiddenTopPanel.
            topPanel.ZIndex = 1;
            BindingHelpers.ApplyPanelBackground(topPanel, topPanel.FindResource("WindowHeaderColor"));
            // The same value is bound to both MinHeight and MaxHeight, which pins the panel to
            // exactly WindowContext.TopPanelHeight. Setting that value to 0 collapses the panel.
            topPanel.Bind(Layoutable.MinHeightProperty, WindowBinding("WindowContext.TopPanelHeight"));
            topPanel.Bind(Layoutable.MaxHeightProperty, WindowBinding("WindowContext.TopPanelHeight"));
            topPanel.Bind(Visual.ClipToBoundsProperty, WindowBinding("WindowContext.IsTemporaryHiddenTopPanel"));

            var headerTabControl = new TabControl();
            topPanel.Children.Add(headerTabControl);
            Register(headerTabControl, "headerTabControl");
            Grid.SetColumn(headerTabControl, 0);
            headerTabControl.Classes.Add("ribbonPanel");
            // Index 0 is the Home tab, the first tab added below.
            headerTabControl.SelectedIndex = 0;

            // Home tab
            var homeRibbon = new WrapPanel();
            homeRibbon.Classes.Add("ribbon");
            homeRibbon.Children.Add(CreateSeparator());

            var saveButtonsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };

            var saveAndCloseCaption = CreateCaption("Save & Close");
            saveAndCloseCaption.Padding = new Thickness(0);
            var saveAndCloseButton = CreateLargeButton(
                "saveAndCloseButton", "/Assets/saveHS.png", 24, saveAndCloseCaption, window.saveAndCloseButton_OnClick);
            Grid.SetColumn(saveAndCloseButton, 0);
            // Setting Width, MinWidth and MaxWidth to the same 72 fixes the width whatever the
            // caption or image size.
            saveAndCloseButton.Width = 72;
            saveAndCloseButton.MinWidth = 72;
            saveAndCloseButton.MaxWidth = 72;
            ToolTip.SetTip(saveAndCloseButton, "Save changes and close");
            saveButtonsGrid.Children.Add(saveAndCloseButton);

            var saveCaption = CreateCaption("Save");
            saveCaption.Width = 42;
            var saveButton = CreateLargeButton(
                "saveButton", "/Assets/saveHS.png", 24, saveCaption, window.saveButton_OnClick);
            Grid.SetColumn(saveButton, 1);
            ToolTip.SetTip(saveButton, "Save changes (Ctrl+S)");
            // Only Save follows WindowContext.CanSave; Save & Close keeps its default enabled
            // state.
            saveButton.Bind(InputElement.IsEnabledProperty, WindowBinding("WindowContext.CanSave"));
            saveButtonsGrid.Children.Add(saveButton);

            var sceneLabel = new TextBlock { Text = "Scene" };
            Grid.SetRow(sceneLabel, 1);
            homeRibbon.Children.Add(CreateRibbonGroup(saveButtonsGrid, sceneLabel));

            homeRibbon.Children.Add(CreateSeparator());

            var sdCardColumnsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto") };
            // The three rows stack the small buttons created below in rows 0, 1 and 2, in that
            // order.
            var sdCardButtonsGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto") };
            sdCardColumnsGrid.Children.Add(sdCardButtonsGrid);
            Grid.SetRow(sdCardButtonsGrid, 0);
            Grid.SetColumn(sdCardButtonsGrid, 0);

            sdCardButtonsGrid.Children.Add(CreateSmallButton(
                "exportBankToSDCardButton", 0, "/Assets/Ribbon/addBank.png",
                CreateSmallCaption("Export Bank to SD Card"), window.exportBankToSDCardButton_OnClick));

            sdCardButtonsGrid.Children.Add(CreateSmallButton(
                "clearSDCardButton", 1, "/Assets/Ribbon/addBank.png",
                CreateSmallCaption("Clear SD Card"), window.clearSDCardButton_OnClick));

            var removeFileCaption = CreateSmallCaption("Remove File");
            removeFileCaption.Bind(InputElement.IsEnabledProperty, WindowBinding("SDCardWindowModel.IsSelectedSomeSDCard"));
            var clearFileButton = CreateSmallButton(
                "clearFileButton", 2, "/Assets/Ribbon/deleteBankShow.png",
                removeFileCaption, window.clearFileButton_OnClick);
            // The button's enabled state follows IsSomeSDCardFileSelected, while the caption
            // inside it is bound to IsSelectedSomeSDCard.
            clearFileButton.Bind(InputElement.IsEnabledProperty, WindowBinding("SDCardWindowModel.IsSomeSDCardFileSelected"));
            ToolTip.SetTip(clearFileButton, "Remove files from SD card (Delete)");
            sdCardButtonsGrid.Children.Add(clearFileButton);

            homeRibbon.Children.Add(CreateRibbonGroup(sdCardColumnsGrid, new TextBlock { Text = "SD Cards" }));

            homeRibbon.Children.Add(CreateSeparator());

            var exportButtonsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto") };

            var exportLN2Caption = CreateCaption("Export LN2");
            exportLN2Caption.Padding = new Thickness(0);
            // The LN2 and LDM buttons sit in columns 1 and 2, each with a fixed width of 62. Both
            // are enabled only while SelectedSDCard.IsNotEmpty is true.
            var exportLN2Button = CreateLargeButton(
                "exportLN2FilesToSDCardButton", "/Assets/Ribbon/exportBank2.png", 24,
                exportLN2Caption, window.exportLN2FilesToSDCardButton_OnClick);
            Grid.SetColumn(exportLN2Button, 1);
            exportLN2Button.Width = 62;
            exportLN2Button.MinWidth = 62;
            exportLN2Button.MaxWidth = 62;
            exportLN2Button.Bind(InputElement.IsEnabledProperty, WindowBinding("SDCardWindowModel.SelectedSDCard.IsNotEmpty"));
            ToolTip.SetTip(exportLN2Button, "Export scenes into LN2 files");
            exportButtonsGrid.Children.Add(exportLN2Button);

            var exportLDMCaption = CreateCaption("Export LDM");
            exportLDMCaption.Padding = new Thickness(0);
            var exportLDMButton = CreateLargeButton(
                "exportLDMFilesToSDCardButton", "/Assets/Ribbon/exportBank2.png", 24,
                exportLDMCaption, window.exportLDMFilesToSDCardButton_OnClick);
            Grid.SetColumn(exportLDMButton, 2);
            exportLDMButton.Bind(InputElement.IsEnabledProperty, WindowBinding("SDCardWindowModel.SelectedSDCard.IsNotEmpty"));
            ToolTip.SetTip(exportLDMButton, "Export scenes into LNT files");
            exportLDMButton.Width = 62;
            exportLDMButton.MinWidth = 62;
            exportLDMButton.MaxWidth = 62;
            exportButtonsGrid.Children.Add(exportLDMButton);

            var exportLabel = new TextBlock { Text = "Export to SD Card" };
            Grid.SetRow(exportLabel, 1);
            homeRibbon.Children.Add(CreateRibbonGroup(exportButtonsGrid, exportLabel));

            homeRibbon.Children.Add(CreateSeparator());

            headerTabControl.Items.Add(CreateTabItem("Home", homeRibbon));

            // Help tab
            var helpRibbon = new WrapPanel();
            helpRibbon.Classes.Add("ribbon");
            helpRibbon.Children.Add(CreateSeparator());

            var helpButtonsGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };

            var helpCaption = CreateCaption("Help");
            helpCaption.Width = 42;
            Grid.SetRow(helpCaption, 1);
            var helpButton = CreateLargeButton(
                "helpButton", "/Assets/Ribbon/help2018.png", 26, helpCaption, window.helpButton_OnClick);
            Grid.SetColumn(helpButton, 0);
            ToolTip.SetTip(helpButton, "Show help webpage");
            helpButtonsGrid.Children.Add(helpButton);

            var aboutCaption = CreateCaption("About");
            aboutCaption.Width = 42;
            Grid.SetRow(aboutCaption, 1);
            var aboutButton = CreateLargeButton(
                "aboutButton", "/Assets/Ribbon/lssLogo.png", 26, aboutCaption, window.aboutButton_OnClick);
            Grid.SetColumn(aboutButton, 1);
            ToolTip.SetTip(aboutButton, "About");
            helpButtonsGrid.Children.Add(aboutButton);

            // The Help group gets an empty TextBlock, so its label row stays in the layout but
            // shows no text.
            helpRibbon.Children.Add(CreateRibbonGroup(helpButtonsGrid, new TextBlock()));

            helpRibbon.Children.Add(CreateSeparator());

            headerTabControl.Items.Add(CreateTabItem("Help", helpRibbon));

            // Show / hide top panel
            var topPanelButtonHost = new Grid();
            // No row is set, so this host shares row 0 with the tab control. Its Auto column
            // places the show/hide button over the right end of the tab strip.
            topPanel.Children.Add(topPanelButtonHost);
            topPanelButtonHost.ColumnDefinitions = new ColumnDefinitions("*,Auto");
            topPanelButtonHost.RowDefinitions = new RowDefinitions("*");

            var showTopPanelGrid = new Grid();
            topPanelButtonHost.Children.Add(showTopPanelGrid);
            Grid.SetColumn(showTopPanelGrid, 1);
            // The alpha byte of this color is zero, so the brush paints nothing. The grid still
            // has a background, though, so its whole area takes pointer input.
            showTopPanelGrid.Background = new ImmutableSolidColorBrush(0x00FFFFFF);
            showTopPanelGrid.RowDefinitions = new RowDefinitions("Auto,*");

            var showTopPanelButton = new Button();
            showTopPanelGrid.Children.Add(showTopPanelButton);
            Register(showTopPanelButton, "showTopPanelButton");
            showTopPanelButton.Width = 22;
            showTopPanelButton.Height = 22;
            showTopPanelButton.Margin = new Thickness(0, 0, 4, 0);
            showTopPanelButton.Padding = new Thickness(1);
            showTopPanelButton.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            showTopPanelButton.VerticalContentAlignment = VerticalAlignment.Stretch;
            showTopPanelButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            showTopPanelButton.VerticalAlignment = VerticalAlignment.Stretch;
            ToolTip.SetTip(showTopPanelButton, "Show/hide top panel");
            showTopPanelButton.Click += window.showTopPanelButton_OnClick;

            var showTopPanelContent = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };
            showTopPanelButton.Content = showTopPanelContent;
            BindToButtonSize(showTopPanelContent, showTopPanelButton);
            showTopPanelContent.Margin = new Thickness(0);

            // The two images share one cell and are bound to IsShownTopPanel and IsHiddenTopPanel.
            // One of them shows when the two flags are opposite, so the icon reflects the panel's
            // state.
            var shownRibbonImage = new Image();
            showTopPanelContent.Children.Add(shownRibbonImage);
            Grid.SetRow(shownRibbonImage, 0);
            shownRibbonImage.Source = LoadBitmap("/Assets/Ribbon/ShownRibbon.png");
            shownRibbonImage.Bind(Visual.IsVisibleProperty, WindowBinding("WindowContext.IsShownTopPanel"));
            shownRibbonImage.Width = 16;
            shownRibbonImage.Height = 16;
            shownRibbonImage.Margin = new Thickness(0);

            var hiddenRibbonImage = new Image();
            showTopPanelContent.Children.Add(hiddenRibbonImage);
            Grid.SetRow(hiddenRibbonImage, 0);
            hiddenRibbonImage.Source = LoadBitmap("/Assets/Ribbon/HiddenRibbon.png");
            hiddenRibbonImage.Bind(Visual.IsVisibleProperty, WindowBinding("WindowContext.IsHiddenTopPanel"));
            hiddenRibbonImage.Width = 16;
            hiddenRibbonImage.Height = 16;
            hiddenRibbonImage.Margin = new Thickness(0);

            // Docking area
            var dockArea = new Grid();
            rootGrid.Children.Add(dockArea);
            dockArea.RowDefinitions = new RowDefinitions("Auto,*");
            Grid.SetRow(dockArea, 2);

            // A 3 unit gap between the top panel and the docking area. Its transparent background
            // takes input like the grid above.
            var separator = new Grid();
            dockArea.Children.Add(separator);
            Register(separator, "Separator");
            Grid.SetRow(separator, 0);
            separator.Height = 3;
            separator.Background = new ImmutableSolidColorBrush(0x00FFFFFF);

            var rootDockGroup = new RootDockGroup();
            dockArea.Children.Add(rootDockGroup);
            Register(rootDockGroup, "rootDockGroup");
            rootDockGroup.DockId = "RootGroup";
            Grid.SetRow(rootDockGroup, 1);
            // The dock manager is applied to the root group from a resource lookup on the group
            // itself.
            BindingHelpers.ApplyTheDockManager(rootDockGroup, rootDockGroup.FindResource("TheDockManager"));

            // The horizontal stack puts a tabbed group with the Banks and Shows panes on the left
            // and the SD Card pane on the right.
            var stackDockGroup = new StackDockGroup();
            rootDockGroup.TheChild = stackDockGroup;
            stackDockGroup.TheOrientation = Orientation.Horizontal;

            var tabbedDockGroup = new TabbedDockGroup();
            stackDockGroup.DockChildren.Add(tabbedDockGroup);

            var banksDockWindow = new SDCardsBanksDockWindow();
            tabbedDockGroup.Items.Add(banksDockWindow);
            Register(banksDockWindow, "sdCardsBanksDockWindow");
            // With CanFloat and CanClose turned off, the panes cannot be torn out or closed. Each
            // DockId below names one pane to the dock manager.
            banksDockWindow.CanFloat = false;
            banksDockWindow.CanClose = false;
            banksDockWindow.Header = "Banks";
            banksDockWindow.DockId = "SDCardsBanksDockWindow";
            // All three panes start at the same Width of 50.
            banksDockWindow.Width = 50;

            var showsDockWindow = new SDCardsShowsDockWindow();
            tabbedDockGroup.Items.Add(showsDockWindow);
            Register(showsDockWindow, "sdCardsShowsDockWindow");
            showsDockWindow.CanFloat = false;
            showsDockWindow.CanClose = false;
            showsDockWindow.Header = "Shows";
            showsDockWindow.DockId = "SDCardsShowsDockWindow";
            showsDockWindow.Width = 50;

            var sdCardsDockWindow = new SDCardsDockWindow();
            stackDockGroup.DockChildren.Add(sdCardsDockWindow);
            Register(sdCardsDockWindow, "sdCardsDockWindow");
            sdCardsDockWindow.Header = "SD Card";
            sdCardsDockWindow.DockId = "SDCardsDockWindow";
            sdCardsDockWindow.CanFloat = false;
            sdCardsDockWindow.CanClose = false;
            sdCardsDockWindow.Width = 50;

            // Status bar
            var statusBar = new Border();
            rootGrid.Children.Add(statusBar);
            Grid.SetRow(statusBar, 3);
            statusBar.Height = 30;
            statusBar.BorderBrush = new ImmutableSolidColorBrush(0xFF555555);
            statusBar.BorderThickness = new Thickness(0, 1, 0, 0);

            var statusGrid = new Grid();
            statusBar.Child = statusGrid;
            statusGrid.ColumnDefinitions = new ColumnDefinitions("*,Auto");

            // The chat button sits in the Auto column at the right edge, 10 units in from the
            // window edge.
            var chatButton = new ChatButton();
            statusGrid.Children.Add(chatButton);
            Grid.SetColumn(chatButton, 1);
            chatButton.HorizontalAlignment = HorizontalAlignment.Right;
            chatButton.VerticalAlignment = VerticalAlignment.Center;
            chatButton.Margin = new Thickness(0, 0, 10, 0);

            // The scope is attached to the window and then completed last, after every element has
            // been registered. Registering anything after Complete would not be resolvable through
            // this scope. The tree joins the (styled) window only now, once every element is named.
            window.Content = rootGrid;
            NameScope.SetNameScope(window, nameScope);
            nameScope.Complete();
        }

        #endregion Window Layout
    }
}
