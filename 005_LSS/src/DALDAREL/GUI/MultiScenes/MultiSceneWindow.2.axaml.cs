/*
 * Builds the multi-scene window's entire visual tree in code: a custom title bar with undo/redo
 * buttons, a three-tab ribbon, a docking area holding the Banks and Layers panels, a status bar,
 * and a platform native menu. All elements are registered in a single NameScope through the local
 * Named helper. ByName bindings then find the window ("selfUC") or a button by name and read
 * WindowContext or AppContext paths from it. Button clicks go straight to the window's own
 * handlers. Most construction happens between BeginInit and EndInit, and the scope is attached and
 * completed only after every name has been registered.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using LSS.GUI.Others;
using NP.Ava.UniDock;

namespace LSS.GUI.MultiScenes;

public partial class MultiSceneWindow : DALDARELWindow
{
    /// <summary>
    /// Called with an already constructed window. It fills in its size, docking attachment,
    /// resources, native menu and Content. The serviceProvider parameter is not read here.
    /// </summary>
    private static void BuildWindowContent(IServiceProvider serviceProvider, MultiSceneWindow window)
    {
        // One scope shared by every Named and ByName call below. Elements are registered while the
        // tree is built, so it has to exist before the first one.
        var nameScope = new NameScope();

        // BeginInit/EndInit bracket the bulk of the property assignments and child additions, so
        // the window is initialised as one batch.
        window.BeginInit();
        // Registering the window itself as "selfUC" first lets every later ByName("selfUC", ...)
        // binding reach the window's Title, WindowContext and AppContext.
        Named(window, "selfUC");
        window.Width = 1200;
        window.Height = 1000;
        window.Bind(DockAttachedProperties.TheDockManagerProperty, window.GetResourceObservable("TheDockManager"));
        window.Bind(DockAttachedProperties.DockChildWindowOwnerProperty,
            new Binding { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
        // The dock manager uses this id to identify the window.
        DockAttachedProperties.SetWindowId(window, "MainWindow");
        // This is only a hint; the platform may fall back to a different transparency level.
        window.TransparencyLevelHint = new[] { WindowTransparencyLevel.AcrylicBlur };
        // Extends the client area into the title-bar region, which is why the header row and the
        // undo/redo buttons are drawn by this code.
        window.ExtendClientAreaToDecorationsHint = true;

        var resources = new ResourceDictionary();
        // A deferred entry: the factory creates the DockManager on first lookup, not when the
        // dictionary is built.
        resources.AddDeferred("TheDockManager", _ => new DockManager());
        window.Resources = resources;

        // Built before Content exists. The menu's command bindings read the window's DataContext
        // as it is at this point.
        NativeMenu.SetMenu(window, CreateNativeMenu());

        // Rows, top to bottom: header (Auto), ribbon (Auto), docking area (*, takes all remaining
        // height), status bar (Auto).
        var rootGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto") };
        window.Content = rootGrid;

        // Window header with logo and title
        var header = Named(new Grid(), "header");
        header.Classes.Add("header");
        // The undo/redo panel is placed in the same row 0 as the header and overlays it.
        Grid.SetRow(header, 0);
        // The two star columns split the spare width evenly, so the title in Auto column 1 stays
        // centred. Column 3 holds the system-button background.
        header.ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto");
        header.RowDefinitions = new RowDefinitions("*");
        // The header ignores pointer input, so its logo and title never catch clicks in the
        // title-bar area.
        header.IsHitTestVisible = false;
        header.Height = 34;
        header.Background = window.FindResource("WindowHeaderColor") as IBrush;

        // A fixed 34-px column fits the 22-px logo plus its 9-px left and right margins (9 + 22 +
        // 9 = 40 exceeds it slightly, so the margins are partly clipped by layout); the title
        // takes the rest.
        var titlePanel = new Grid { ColumnDefinitions = new ColumnDefinitions("34,*") };
        Grid.SetColumn(titlePanel, 1);
        var logo = CreateImage("/Assets/large_logo.png", 22, new Thickness(9, 6, 9, 6));
        Grid.SetColumn(logo, 0);
        titlePanel.Children.Add(logo);
        var titleText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        Grid.SetColumn(titleText, 1);
        titleText.Bind(TextBlock.TextProperty, ByName("selfUC", "Title"));
        titlePanel.Children.Add(titleText);
        header.Children.Add(titlePanel);

        var systemButtonsBackground = new Border();
        Grid.SetColumn(systemButtonsBackground, 3);
        systemButtonsBackground.Classes.Add("system_buttons_background_for_light_mode");
        // This backdrop is shown only while AppContext.IsSystemInLightMode is true.
        systemButtonsBackground.Bind(Visual.IsVisibleProperty, ByName("selfUC", "AppContext.IsSystemInLightMode"));
        header.Children.Add(systemButtonsBackground);
        rootGrid.Children.Add(header);

        // Undo / redo buttons in the title bar
        var undoRedoPanel = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,*") };
        Grid.SetColumn(undoRedoPanel, 0);
        Grid.SetRow(undoRedoPanel, 0);
        var undoRedoMargin = new Grid();
        Grid.SetColumn(undoRedoMargin, 0);
        // The spacer's width comes from WindowContext.UndoRedoLeftMargin, so the window context
        // decides how far right the undo/redo buttons start.
        undoRedoMargin.Bind(Layoutable.WidthProperty, ByName("selfUC", "WindowContext.UndoRedoLeftMargin"));
        undoRedoPanel.Children.Add(undoRedoMargin);
        // The undo button is enabled only while WindowContext.CanUndo is true; redo follows
        // CanRedo in the same way.
        undoRedoPanel.Children.Add(CreateTitleButton("undoButton", 1, "WindowContext.CanUndo",
            "Undo action (Ctrl+Z)", "/Assets/Mapping/undo_on.png", window.undoButton_OnClick));
        undoRedoPanel.Children.Add(CreateTitleButton("redoButton", 2, "WindowContext.CanRedo",
            "Redo action (Ctrl+Y)", "/Assets/Mapping/redo_on.png", window.redoButton_OnClick));
        rootGrid.Children.Add(undoRedoPanel);

        // Ribbon
        var topPanel = Named(new Grid(), "topPanel");
        Grid.SetRow(topPanel, 1);
        topPanel.RowDefinitions = new RowDefinitions("Auto,Auto");
        // ZIndex 1 draws the ribbon above later siblings in the root grid, such as the docking
        // area.
        topPanel.ZIndex = 1;
        topPanel.Background = window.FindResource("WindowHeaderColor") as IBrush;
        // Binding both MinHeight and MaxHeight to TopPanelHeight pins the ribbon's height to that
        // value. Collapsing or restoring the ribbon is therefore driven entirely by the window
        // context.
        topPanel.Bind(Layoutable.MinHeightProperty, ByName("selfUC", "WindowContext.TopPanelHeight"));
        topPanel.Bind(Layoutable.MaxHeightProperty, ByName("selfUC", "WindowContext.TopPanelHeight"));
        // Clipping is on only while the panel is temporarily hidden, so content taller than the
        // pinned height is cut off in that state.
        topPanel.Bind(Visual.ClipToBoundsProperty, ByName("selfUC", "WindowContext.IsTemporaryHiddenTopPanel"));

        var headerTabControl = Named(new TabControl(), "headerTabControl");
        Grid.SetColumn(headerTabControl, 0);
        headerTabControl.Classes.Add("ribbonPanel");
        // Opens on the Home tab.
        headerTabControl.SelectedIndex = 0;

        // Home tab
        var sceneButtons = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };
        var saveAndCloseLabel = CreateButtonLabel("Save & Close");
        saveAndCloseLabel.Padding = new Thickness(0);
        var saveAndCloseButton = CreateLargeButton("saveAndCloseButton", "Save changes and close",
            "/Assets/saveHS.png", 24, saveAndCloseLabel, window.saveAndCloseButton_OnClick);
        Grid.SetColumn(saveAndCloseButton, 0);
        // Width, MinWidth and MaxWidth are all 72, so this button keeps exactly 72 px whatever its
        // label measures.
        saveAndCloseButton.Width = 72;
        saveAndCloseButton.MinWidth = 72;
        saveAndCloseButton.MaxWidth = 72;
        sceneButtons.Children.Add(saveAndCloseButton);
        var saveButton = CreateLargeButton("saveButton", "Save changes (Ctrl+S)",
            "/Assets/saveHS.png", 24, CreateButtonLabel("Save", 42), window.saveButton_OnClick);
        Grid.SetColumn(saveButton, 1);
        // Save follows WindowContext.CanSave; Save & Close has no such binding and stays enabled.
        saveButton.Bind(InputElement.IsEnabledProperty, ByName("selfUC", "WindowContext.CanSave"));
        sceneButtons.Children.Add(saveButton);

        headerTabControl.Items.Add(CreateRibbonTab("Home",
            CreateSeparator(),
            CreateRibbonGroup(sceneButtons, CreateToolsCaption("Scene", 1)),
            CreateSeparator()));

        // View tab
        var resetButtons = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto") };
        // A null label text leaves the 42-px label area blank, so this button shows only its icon.
        var resetWindowLayoutButton = CreateLargeButton("resetWindowLayoutButton", "Reset window layout",
            "/Assets/Ribbon/reset.png", 24, CreateButtonLabel(null, 42), window.resetWindowLayoutButton_OnClick);
        Grid.SetColumn(resetWindowLayoutButton, 0);
        resetButtons.Children.Add(resetWindowLayoutButton);

        var layoutButtons = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto") };
        var windowLayoutButton1 = CreateLargeButton("windowLayoutButton1", "Left window layout",
            "/Assets/DockingSystem/MultiSceneWindow.layout1.png", 24, CreateButtonLabel(null, 42),
            window.windowLayoutButton1_OnClick);
        Grid.SetColumn(windowLayoutButton1, 0);
        layoutButtons.Children.Add(windowLayoutButton1);
        var windowLayoutButton2 = CreateLargeButton("windowLayoutButton2", "Right window layout",
            "/Assets/DockingSystem/MultiSceneWindow.layout2.png", 24, CreateButtonLabel(null, 42),
            window.windowLayoutButton2_OnClick);
        Grid.SetColumn(windowLayoutButton2, 1);
        layoutButtons.Children.Add(windowLayoutButton2);

        headerTabControl.Items.Add(CreateRibbonTab("View",
            CreateSeparator(),
            CreateRibbonGroup(resetButtons, CreateToolsCaption("Reset")),
            CreateSeparator(),
            CreateRibbonGroup(layoutButtons, CreateToolsCaption("Preddefined Layouts")),
            CreateSeparator()));

        // Help tab
        var helpButtons = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };
        var helpLabel = CreateButtonLabel("Help", 42);
        Grid.SetRow(helpLabel, 1);
        var helpButton = CreateLargeButton("helpButton", "Show help webpage",
            "/Assets/Ribbon/help2018.png", 26, helpLabel, window.helpButton_OnClick);
        Grid.SetColumn(helpButton, 0);
        helpButtons.Children.Add(helpButton);
        var aboutLabel = CreateButtonLabel("About", 42);
        Grid.SetRow(aboutLabel, 1);
        var aboutButton = CreateLargeButton("aboutButton", "About",
            "/Assets/Ribbon/daldarelLogo.png", 26, aboutLabel, window.aboutButton_OnClick);
        Grid.SetColumn(aboutButton, 1);
        helpButtons.Children.Add(aboutButton);

        headerTabControl.Items.Add(CreateRibbonTab("Help",
            CreateSeparator(),
            CreateRibbonGroup(helpButtons, CreateToolsCaption(null)),
            CreateSeparator()));

        topPanel.Children.Add(headerTabControl);

        // Show / hide ribbon toggle
        var topPanelToggle = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("*")
        };
        // A zero-alpha brush rather than no brush, so the host still takes part in hit testing
        // over the ribbon.
        var toggleHost = new Grid
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            RowDefinitions = new RowDefinitions("Auto,*")
        };
        Grid.SetColumn(toggleHost, 1);
        var showTopPanelButton = Named(new Button
        {
            Width = 22,
            Height = 22,
            Margin = new Thickness(0, 0, 4, 0),
            Padding = new Thickness(1),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        }, "showTopPanelButton");
        ToolTip.SetTip(showTopPanelButton, "Show/hide top panel");
        showTopPanelButton.Click += window.showTopPanelButton_OnClick;
        var toggleContent = CreateButtonContent("showTopPanelButton");
        var shownRibbonImage = CreateImage("/Assets/Ribbon/ShownRibbon.png", 16, new Thickness(0));
        // The two icons share one cell. Which one is visible depends on
        // WindowContext.IsShownTopPanel and IsHiddenTopPanel.
        shownRibbonImage.Bind(Visual.IsVisibleProperty, ByName("selfUC", "WindowContext.IsShownTopPanel"));
        toggleContent.Children.Add(shownRibbonImage);
        var hiddenRibbonImage = CreateImage("/Assets/Ribbon/HiddenRibbon.png", 16, new Thickness(0));
        hiddenRibbonImage.Bind(Visual.IsVisibleProperty, ByName("selfUC", "WindowContext.IsHiddenTopPanel"));
        toggleContent.Children.Add(hiddenRibbonImage);
        showTopPanelButton.Content = toggleContent;
        toggleHost.Children.Add(showTopPanelButton);
        topPanelToggle.Children.Add(toggleHost);
        // No row is set, so the toggle sits in row 0 on top of the tab control, with the button in
        // the right-hand Auto column.
        topPanel.Children.Add(topPanelToggle);
        rootGrid.Children.Add(topPanel);

        // Docking area
        var dockArea = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        Grid.SetRow(dockArea, 2);
        // A 3-px strip between the ribbon and the docking area.
        var separator = Named(new Grid
        {
            Height = 3,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF)
        }, "Separator");
        Grid.SetRow(separator, 0);
        dockArea.Children.Add(separator);

        var rootDockGroup = Named(new RootDockGroup { DockId = "RootGroup" }, "rootDockGroup");
        Grid.SetRow(rootDockGroup, 1);
        rootDockGroup.SetValue(DockAttachedProperties.TheDockManagerProperty,
            window.FindResource("TheDockManager") as DockManager);
        var stackDockGroup = new StackDockGroup { TheOrientation = Orientation.Horizontal };
        rootDockGroup.TheChild = stackDockGroup;
        // Laid out side by side because of the horizontal stack. Banks is the only panel
        // explicitly barred from floating; both panels are barred from closing.
        stackDockGroup.DockChildren.Add(Named(new MutliSceneBanksDockWindow
        {
            CanFloat = false,
            CanClose = false,
            Header = "Banks",
            DockId = "MultiSceneBanksDockWindow",
            Width = 50
        }, "multiSceneBanksDockWindow"));
        stackDockGroup.DockChildren.Add(Named(new MultiSceneLayersDockWindow
        {
            Header = "Layers",
            CanClose = false,
            DockId = "MultiSceneLayersDockWindow",
            Width = 50
        }, "multiSceneLayersDockWindow"));
        dockArea.Children.Add(rootDockGroup);
        rootGrid.Children.Add(dockArea);

        // Status bar
        var statusBar = new Border
        {
            Height = 30,
            BorderBrush = new ImmutableSolidColorBrush(0xFF555555),
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        Grid.SetRow(statusBar, 3);
        var statusGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var chatButton = new ChatButton
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };
        // The Auto column 1 holds the chat button at the right edge; star column 0 is left empty.
        Grid.SetColumn(chatButton, 1);
        statusGrid.Children.Add(chatButton);
        statusBar.Child = statusGrid;
        rootGrid.Children.Add(statusBar);

        // Initialisation ends before the scope is attached. Every Named call has already run by
        // this point.
        window.EndInit();

        // Complete marks the scope as finished once the whole tree is registered.
        NameScope.SetNameScope(window, nameScope);
        nameScope.Complete();

        // Sets Name and registers it in the shared scope. Registering the same name twice would
        // fail, so each name passed here must be unique.
        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        // ElementName bindings need a scope to search, so it is passed explicitly here as a weak
        // reference.
        Binding ByName(string elementName, string path) => new Binding(path)
        {
            ElementName = elementName,
            NameScope = new WeakReference<INameScope?>(nameScope)
        };

        NativeMenu CreateNativeMenu()
        {
            var menu = new NativeMenu();
            // These command bindings have no source, so they resolve against the window's
            // DataContext (the window itself; a menu item has no DataContext, so CreateMenuItem
            // hands them the window). The Help and About items below are bound to the window
            // itself through "selfUC".
            menu.Items.Add(CreateSubmenu("File",
                CreateMenuItem("Save & Close", new Binding("SaveAndCloseCommand")),
                CreateMenuItem("Save", new Binding("SaveCommand"), "cmd+s")));
            menu.Items.Add(CreateSubmenu("Edit",
                CreateMenuItem("Undo", new Binding("UndoCommand"), "cmd+z"),
                CreateMenuItem("Redo", new Binding("RedoCommand"), "shift+cmd+z")));
            menu.Items.Add(CreateSubmenu("View",
                CreateMenuItem("Reset", new Binding("ResetCommand")),
                new NativeMenuItemSeparator(),
                CreateMenuItem("Layout 1", new Binding("Layout1Command")),
                CreateMenuItem("Layout 2", new Binding("Layout2Command"))));
            menu.Items.Add(CreateSubmenu("Help",
                CreateMenuItem("Help", ByName("selfUC", "HelpCommand")),
                CreateMenuItem("About", ByName("selfUC", "AboutCommand"))));
            return menu;
        }

        NativeMenuItem CreateSubmenu(string header, params NativeMenuItemBase[] items)
        {
            var submenu = new NativeMenu();
            foreach (var item in items)
                submenu.Items.Add(item);
            return new NativeMenuItem { Header = header, Menu = submenu };
        }

        NativeMenuItem CreateMenuItem(string header, IBinding command, string? gesture = null)
        {
            var item = new NativeMenuItem { Header = header };
            // Plain path bindings (no ElementName) are rebuilt with Source fixed to
            // window.DataContext, read once now; a later DataContext change does not retarget
            // them. ByName bindings carry an ElementName and are used unchanged.
            item.Bind(NativeMenuItem.CommandProperty, command is Binding { ElementName: null } binding ? new Binding(binding.Path) { Source = window.DataContext } : command);
            if (gesture != null)
                item.Gesture = KeyGesture.Parse(gesture);
            return item;
        }

        Grid CreateButtonContent(string buttonName)
        {
            var content = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };
            // Sizes the content grid to the named button's actual size by name. The button must
            // already be registered, which is why each caller calls Named before this.
            content.Bind(Layoutable.WidthProperty, ByName(buttonName, "ActualWidth"));
            content.Bind(Layoutable.HeightProperty, ByName(buttonName, "ActualHeight"));
            return content;
        }

        Button CreateTitleButton(string name, int column, string isEnabledPath, string toolTip,
            string imagePath, EventHandler<RoutedEventArgs> click)
        {
            // Shares the layout of the large ribbon buttons but shows only an image, with no fixed
            // size and no label.
            var button = Named(new Button(), name);
            Grid.SetColumn(button, column);
            button.Classes.Add("titlePanelButton");
            button.Bind(InputElement.IsEnabledProperty, ByName("selfUC", isEnabledPath));
            ToolTip.SetTip(button, toolTip);
            button.Click += click;
            var content = CreateButtonContent(name);
            var image = new Image { Source = LoadBitmap(imagePath) };
            Grid.SetRow(image, 0);
            // Medium-quality interpolation for scaling the title-bar icon, which has no fixed size
            // here.
            RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.MediumQuality);
            content.Children.Add(image);
            button.Content = content;
            return button;
        }

        Button CreateLargeButton(string name, string toolTip, string imagePath, double imageSize,
            TextBlock label, EventHandler<RoutedEventArgs> click)
        {
            var button = Named(new Button(), name);
            button.Classes.Add("topPanelLargeButton");
            ToolTip.SetTip(button, toolTip);
            button.Click += click;
            var content = CreateButtonContent(name);
            var image = CreateImage(imagePath, imageSize, new Thickness(2, 4, 2, 2));
            Grid.SetRow(image, 0);
            content.Children.Add(image);
            // A fixed 26-px label row keeps icon positions aligned across buttons, whatever their
            // label text.
            var labelPanel = new Grid { Height = 26, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(labelPanel, 1);
            labelPanel.Children.Add(label);
            content.Children.Add(labelPanel);
            button.Content = content;
            return button;
        }

        // The default NaN width means auto width; the callers passing 42 give their labels a fixed
        // width instead.
        TextBlock CreateButtonLabel(string? text, double width = double.NaN) => new TextBlock
        {
            TextAlignment = TextAlignment.Center,
            Width = width,
            Height = 14,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0),
            Text = text
        };

        // textRow chooses the row of the caption text; only the Scene caption passes 1.
        Grid CreateToolsCaption(string? text, int textRow = 0)
        {
            var caption = new Grid();
            caption.Classes.Add("ribbon_tools");
            var captionText = new TextBlock { Text = text };
            captionText.Classes.Add("ribbon_tools");
            Grid.SetRow(captionText, textRow);
            caption.Children.Add(captionText);
            return caption;
        }

        Grid CreateRibbonGroup(Grid buttons, Grid caption)
        {
            // The buttons go in the top row and the caption in the bottom row; the star middle row
            // takes any spare height, so captions line up along the bottom.
            var group = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
            Grid.SetRow(buttons, 0);
            group.Children.Add(buttons);
            Grid.SetRow(caption, 2);
            group.Children.Add(caption);
            return group;
        }

        StackPanel CreateSeparator()
        {
            var separatorPanel = new StackPanel();
            separatorPanel.Classes.Add("separator");
            return separatorPanel;
        }

        TabItem CreateRibbonTab(string header, params Control[] items)
        {
            // A WrapPanel lets the separators and groups wrap onto further lines when the window
            // is narrow.
            var ribbon = new WrapPanel();
            ribbon.Classes.Add("ribbon");
            foreach (var item in items)
                ribbon.Children.Add(item);
            return new TabItem
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                Header = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Text = header },
                Content = ribbon
            };
        }

        Image CreateImage(string path, double size, Thickness margin) => new Image
        {
            Source = LoadBitmap(path),
            Width = size,
            Height = size,
            Margin = margin
        };

        // Static, so it captures nothing from the enclosing method.
        static Bitmap LoadBitmap(string path)
        {
            using var stream = AssetLoader.Open(new Uri("avares://LSS4" + path));
            return new Bitmap(stream);
        }
    }
}
