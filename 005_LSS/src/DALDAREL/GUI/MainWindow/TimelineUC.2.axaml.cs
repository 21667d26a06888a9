/*
 * Builds the timeline control's whole visual tree in code, with no XAML loading. It registers
 * named elements in a private name scope, installs color resources and styles, then lays out an
 * OpenGL timeline area, a horizontal scroll bar and a bottom bar of playback, marker, source, grid
 * and zoom controls. The local helpers share that name scope and the asset base URI. Event
 * handlers on the control are wired as each element is created. The scope is attached to the
 * control and completed only at the very end, after every named element has been registered.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;

namespace LSS.GUI.MainWindow;

public partial class TimelineUC : ChildWidget
{
    /// <summary>
    /// Static builder that receives the control to populate. The serviceProvider is passed on to
    /// the content-template builders through BuildTemplate.
    /// </summary>
    private static void InitializeComponent2(IServiceProvider serviceProvider, TimelineUC control)
    {
        // Every element passed through Named is registered here, and ElementName bindings made by
        // SelfBinding look names up in it.
        var nameScope = new NameScope();
        var baseUri = new Uri("avares://WELSAVIK/GUI/Timeline/TimelineUC.axaml");

        // Sets Name and registers the element under the same string, then returns it so creation
        // and registration fit in one expression. Names must be unique within the scope.
        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        // Binds against the element named "selfUC", which is the control itself, so paths such as
        // "AppContext.Player.IsPlaying" read the control's own properties instead of its
        // DataContext. The binding holds the scope only through a weak reference.
        Binding SelfBinding(string path) => new Binding(path)
        {
            ElementName = "selfUC",
            NameScope = new WeakReference<INameScope?>(nameScope)
        };

        // Opens and decodes the asset immediately, so a missing or unreadable image fails while
        // the tree is being built, not when it is shown.
        Bitmap LoadBitmap(string path) => new Bitmap(AssetLoader.Open(new Uri(baseUri, path)));

        // The match predicate accepts any data, including null. Each time content is built, the
        // data and name-scope arguments are ignored and build is called with the outer
        // serviceProvider. The result is cast to Control, so a builder returning anything else
        // throws at template time.
        IDataTemplate BuildTemplate(Func<IServiceProvider, object> build) =>
            new FuncDataTemplate(_ => true, (_, _) => (Control)build(serviceProvider));

        // Must be registered before any SelfBinding can resolve, since every one of them targets
        // "selfUC".
        Named(control, "selfUC");
        // A non-null brush makes empty areas of the control hit-testable as well, which matters
        // for the drop target enabled on the next line.
        control.Background = new ImmutableSolidColorBrush(0xFF000000);
        DragDrop.SetAllowDrop(control, true);

        // Colors are packed as 0xAARRGGBB, so 0xFF4F4F4F is opaque dark gray. These keys are
        // resolvable from this control and its descendants.
        var resources = new ResourceDictionary();
        resources.Add("ControlColor", Color.FromUInt32(0xFF4F4F4F));
        resources.Add("ControlBorderColor", Color.FromUInt32(0xFF888888));
        resources.Add("ControlColor2", Color.FromUInt32(0xFF888888));
        resources.Add("ControlBorderColor2", Color.FromUInt32(0xFFBBBBBB));
        resources.Add("HighlightedControlColor2", Color.FromUInt32(0xFFAAAAAA));
        resources.Add("HighlightedControlBorderColor2", Color.FromUInt32(0xFFDDDDDD));
        resources.Add("BackgroundColor", Color.FromUInt32(0xFF333333));
        resources.Add("HighlightedColor", Color.FromUInt32(0xFF991111));
        resources.Add("HighlightedColor2", Color.FromUInt32(0xFFEE2222));
        resources.Add("SelectedColor", Color.FromUInt32(0xFF771010));
        resources.Add("BorderColor", Color.FromUInt32(0xFF606060));
        resources.Add("DockMouseOverColor", Color.FromUInt32(0xFFDD2222));
        resources.Add("DockSelectedColor", Color.FromUInt32(0xFFDD2222));
        resources.Add("DockFontColor", Color.FromUInt32(0xFFEEEEEE));
        resources.Add("DockHeaderColor", Color.FromUInt32(0xFF991111));
        resources.Add("WindowHeaderColor", Color.FromUInt32(0xFF222222));
        resources.Add("DockBackgroundHeaderColor", Color.FromUInt32(0xFF383838));
        resources.Add("DockBackgroundColor", Color.FromUInt32(0xFF222222));
        // Alpha 0x00, so this entry is fully transparent whatever its RGB part.
        resources.Add("TabItemBackgroundColor", Color.FromUInt32(0x00FFFFFF));
        resources.Add("TabItemSelectedBackgroundColor", Color.FromUInt32(0xFFDEDEDE));
        resources.Add("TabItemHighlightedBackgroundColor", Color.FromUInt32(0xFFFFFFFF));
        // Assigned before the deferred context menus are added further down. Those later
        // AddDeferred calls still land in this same dictionary instance.
        control.Resources = resources;

        // Makes each toggle play control a fixed 30×30 square with a 2 px margin, so its footprint
        // is 34 px and fits the 36 px bottom row. The transparent 1 px border reserves space, so
        // the white hover border added below does not shift the layout.
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class("playControl").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(Layoutable.WidthProperty, 30d),
                new Setter(Layoutable.HeightProperty, 30d),
                new Setter(Layoutable.MarginProperty, new Thickness(2)),
                new Setter(ContentPresenter.PaddingProperty, new Thickness(0)),
                new Setter(ContentPresenter.BorderThicknessProperty, new Thickness(1)),
                new Setter(ContentPresenter.BorderBrushProperty, new ImmutableSolidColorBrush(0x00FFFFFF))
            }
        });
        // These checked and unchecked selectors are not limited to the playControl class, so they
        // apply to every ToggleButton inside this control.
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)) }
        });
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":unchecked").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFF555555)) }
        });
        // When the pointer is over a checked button, only the border turns white. An unchecked
        // button under the pointer instead lightens its background from 0x555555 to 0x777777, as
        // the next style does.
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":pointerover").Class(":checked").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)) }
        });
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":pointerover").Class(":unchecked").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFF777777)) }
        });
        // Icon size inside toggle buttons: 16×16 by default, and 18×18 for images that also carry
        // the "larger" class.
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Descendant().OfType<Image>())
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 16d),
                new Setter(Layoutable.HeightProperty, 16d)
            }
        });
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Descendant().OfType<Image>().Class("larger"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 18d),
                new Setter(Layoutable.HeightProperty, 18d)
            }
        });
        // Images are used in pairs. By default an image classed "checked" is shown and one classed
        // "unchecked" is hidden.
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Descendant().OfType<Image>().Class("checked"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, true) }
        });
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Descendant().OfType<Image>().Class("unchecked"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, false) }
        });
        // These two styles are more specific and added later, so on a checked button they override
        // the defaults above: the "checked" image hides and the "unchecked" image shows.
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked").Descendant().OfType<Image>().Class("checked"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, false) }
        });
        control.Styles.Add(new Style(x => x.OfType<ToggleButton>().Class(":checked").Descendant().OfType<Image>().Class("unchecked"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, true) }
        });
        // The outer Button margin is zeroed, so the only spacing between buttons comes from the 2
        // px margin on the template's presenter below.
        control.Styles.Add(new Style(x => x.OfType<Button>().Class("playControl"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0)) }
        });
        // Same 30×30 geometry as the toggle style, plus 4 px rounded corners and a default
        // 0x555555 background that the Tag and hover styles below replace.
        control.Styles.Add(new Style(x => x.OfType<Button>().Class("playControl").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(Layoutable.WidthProperty, 30d),
                new Setter(Layoutable.HeightProperty, 30d),
                new Setter(Layoutable.MarginProperty, new Thickness(2)),
                new Setter(ContentPresenter.PaddingProperty, new Thickness(0)),
                new Setter(ContentPresenter.CornerRadiusProperty, new CornerRadius(4)),
                new Setter(ContentPresenter.BorderThicknessProperty, new Thickness(1)),
                new Setter(ContentPresenter.BorderBrushProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFF555555))
            }
        });
        // This hover style is not limited to playControl, so any Button in the control (including
        // playerSourceButton) lightens to 0x777777 under the pointer.
        control.Styles.Add(new Style(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFF777777)) }
        });
        // A play control whose Tag equals "true" gets a near-white background, and a pure white
        // one under the pointer. The Tag bindings set on each button below drive this.
        control.Styles.Add(new Style(x => x.OfType<Button>().Class("playControl").PropertyEquals(Control.TagProperty, "true").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFFF0F0F0)) }
        });
        control.Styles.Add(new Style(x => x.OfType<Button>().Class("playControl").PropertyEquals(Control.TagProperty, "true").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)) }
        });
        control.Styles.Add(new Style(x => x.OfType<Button>().Class("playControl").Descendant().OfType<Image>())
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 16d),
                new Setter(Layoutable.HeightProperty, 16d)
            }
        });
        control.Styles.Add(new Style(x => x.OfType<Button>().Class("playControl").Descendant().OfType<Image>().Class("larger"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 18d),
                new Setter(Layoutable.HeightProperty, 18d)
            }
        });
        // Styles the music TextBlock: light gray, 12 pt, vertically centered and at least 80 px
        // wide.
        control.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("playerSource"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(0xFFCCCCCC)),
                new Setter(Layoutable.MinWidthProperty, 80d),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBlock.FontSizeProperty, 12d),
                new Setter(Layoutable.MarginProperty, new Thickness(6))
            }
        });
        // Applies to every Label here, including timeLabel and the hidden interval label: 80 px
        // minimum width, 28 px height, white 12 pt text.
        control.Styles.Add(new Style(x => x.OfType<Label>())
        {
            Setters =
            {
                new Setter(Layoutable.MinWidthProperty, 80d),
                new Setter(Layoutable.HeightProperty, 28d),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
                new Setter(Layoutable.MarginProperty, new Thickness(2))
            }
        });
        // Labels with the "time" class get 13 pt. Local values set on an element still take
        // precedence over this.
        control.Styles.Add(new Style(x => x.OfType<Label>().Class("time"))
        {
            Setters = { new Setter(TemplatedControl.FontSizeProperty, 13d) }
        });

        // Deferred entries are built on first lookup rather than now. Each factory is handed the
        // control, and the lambda's own parameter is ignored.
        resources.AddDeferred("TimelineContextMenu", _ => TimelineBuilders.BuildContextMenu(control));
        resources.AddDeferred("TrackContextMenu", _ => TimelineBuilders.BuildTrackContextMenu(control));

        // Single-cell root grid. mainGrid and graphWindow share the cell, and graphWindow is added
        // last, so when visible it draws over the timeline.
        var rootGrid = new Grid();
        control.Content = rootGrid;

        // Row 0 takes the remaining height, row 1 sizes to the scroll bar, and row 2 is a fixed 36
        // px bar. With a 400 px control and a scroll bar measuring h, the GL area gets 400 − h −
        // 36.
        var mainGrid = new Grid { RowDefinitions = new RowDefinitions("*,Auto,36") };
        rootGrid.Children.Add(mainGrid);

        var glWidget = Named(new TimelineOpenGLWindow(), "glWidget");
        Grid.SetRow(glWidget, 0);
        mainGrid.Children.Add(glWidget);

        // The Auto column holds a panel whose width tracks LeftPanelWidth, so the scroll bar
        // starts after that many pixels.
        var scrollGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        Grid.SetRow(scrollGrid, 1);
        mainGrid.Children.Add(scrollGrid);

        var leftPanel = new Panel();
        leftPanel.Bind(Layoutable.WidthProperty, SelfBinding("LeftPanelWidth"));
        scrollGrid.Children.Add(leftPanel);

        // Scroll events are forwarded to HorizontalScrollBar_Scroll. With auto-hide off, the bar
        // keeps its full size at all times.
        var horizontalScrollBar = Named(new ScrollBar(), "horizontalScrollBar");
        Grid.SetColumn(horizontalScrollBar, 1);
        horizontalScrollBar.Orientation = Orientation.Horizontal;
        horizontalScrollBar.Maximum = 100d;
        horizontalScrollBar.SmallChange = 500d;
        horizontalScrollBar.LargeChange = 5000d;
        horizontalScrollBar.HorizontalAlignment = HorizontalAlignment.Stretch;
        horizontalScrollBar.VerticalAlignment = VerticalAlignment.Bottom;
        horizontalScrollBar.AllowAutoHide = false;
        horizontalScrollBar.Scroll += control.HorizontalScrollBar_Scroll;
        scrollGrid.Children.Add(horizontalScrollBar);

        // A fixed 20 px gap precedes the controls bar.
        var bottomGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("20,*") };
        Grid.SetRow(bottomGrid, 2);
        mainGrid.Children.Add(bottomGrid);

        // Column map: 0–3 play, play-from, stop and repeat; 5 add marker; 7 time; 9 player source;
        // 11 music; 13 interval type; 16–18 grid and zoom. Columns 4, 6, 8 and 15 are 10 px
        // spacers. Columns 10, 12 and 14 hold nothing, so as Auto they collapse to zero. The star
        // column 11 pushes the grid and zoom group to the right edge.
        var controlsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,10,Auto,10,Auto,10,Auto,Auto,*,Auto,Auto,Auto,10,Auto,Auto,Auto")
        };
        Grid.SetColumn(controlsGrid, 1);
        bottomGrid.Children.Add(controlsGrid);

        var playButton = Named(new Button(), "playButton");
        playButton.Click += control.playButton_OnClick;
        playButton.Classes.Add("playControl");
        ToolTip.SetTip(playButton, "Play / Pause show (Space)");
        Grid.SetColumn(playButton, 0);
        // Tag is the BoolOr converter's result over two inputs: the BoolAnd result of IsPlaying
        // and IsNotPlayingFromHighlightTime, and IsPaused. Both converters are fetched from
        // application resources once, here at build time.
        var playingBinding = new MultiBinding
        {
            Converter = Application.Current?.FindResource("BoolOr") as IMultiValueConverter,
            Mode = BindingMode.OneWay,
            Bindings =
            {
                new MultiBinding
                {
                    Converter = Application.Current?.FindResource("BoolAnd") as IMultiValueConverter,
                    Mode = BindingMode.OneWay,
                    Bindings =
                    {
                        SelfBinding("AppContext.Player.IsPlaying"),
                        SelfBinding("AppContext.Player.IsNotPlayingFromHighlightTime")
                    }
                },
                SelfBinding("AppContext.Player.IsPaused")
            }
        };
        // The Tag value selects this button's background through the Tag-equals-"true" styles.
        playButton.Bind(Control.TagProperty, playingBinding);
        // Builds a fresh content tree from the control each time the template is applied. The
        // lambda ignores the service provider.
        playButton.ContentTemplate = BuildTemplate(_ => TimelineBuilders.BuildPlayerControlsGrid(control));
        controlsGrid.Children.Add(playButton);

        var playFromButton = Named(new Button(), "playFromButton");
        playFromButton.Click += control.playFromButton_OnClick;
        playFromButton.Classes.Add("playControl");
        // This path reads Player directly on the control, while the Tag binding below goes through
        // AppContext.Player.
        playFromButton.Bind(InputElement.IsEnabledProperty, SelfBinding("Player.IsPlayFromHighlightSupported"));
        ToolTip.SetTip(playFromButton, "Play show from highlight time (Space + Shift)");
        playFromButton.Bind(Control.TagProperty, SelfBinding("AppContext.Player.IsPlayingFromHighlightTime"));
        Grid.SetColumn(playFromButton, 1);
        playFromButton.ContentTemplate = BuildTemplate(_ => TimelineBuilders.BuildPlayPauseGrid(control));
        controlsGrid.Children.Add(playFromButton);

        var stopButton = Named(new Button(), "stopButton");
        stopButton.Click += control.stopButton_OnClick;
        stopButton.Classes.Add("playControl");
        ToolTip.SetTip(stopButton, "Stop show (Esc)");
        Grid.SetColumn(stopButton, 2);
        // Tag follows the player's IsStoped flag, so the stop button takes the active background
        // from that value.
        stopButton.Bind(Control.TagProperty, SelfBinding("AppContext.Player.IsStoped"));
        stopButton.ContentTemplate = BuildTemplate(_ => TimelineBuilders.BuildStopGrid(control));
        controlsGrid.Children.Add(stopButton);

        var repeatButton = Named(new Button(), "repeatButton");
        repeatButton.Click += control.repeatButton_OnClick;
        repeatButton.Classes.Add("playControl");
        repeatButton.Bind(InputElement.IsEnabledProperty, SelfBinding("Player.IsRepeatSupported"));
        // The repeat button's active look follows AppContext.GlobalRepeatReadonly. Its enabled
        // state follows Player.IsRepeatSupported.
        repeatButton.Bind(Control.TagProperty, SelfBinding("AppContext.GlobalRepeatReadonly"));
        ToolTip.SetTip(repeatButton, "Repeat show");
        Grid.SetColumn(repeatButton, 3);
        // Passed as a method group, so the builder itself receives the outer serviceProvider
        // rather than the control.
        repeatButton.ContentTemplate = BuildTemplate(TimelineBuilders.BuildRepeatToggleButtons);
        controlsGrid.Children.Add(repeatButton);

        var addMarkerButton = Named(new Button(), "addMarkerButton");
        addMarkerButton.Click += control.addMarkerButton_OnClick;
        addMarkerButton.Classes.Add("playControl");
        ToolTip.SetTip(addMarkerButton, "Add marker");
        // Visible only while AppContext.EditMode is true. gridButton uses the same binding.
        addMarkerButton.Bind(Visual.IsVisibleProperty, SelfBinding("AppContext.EditMode"));
        Grid.SetColumn(addMarkerButton, 5);
        addMarkerButton.ContentTemplate = BuildTemplate(TimelineBuilders.BuildMarkerToggleButton);
        controlsGrid.Children.Add(addMarkerButton);

        var timeLabel = Named(new Label(), "timeLabel");
        timeLabel.Classes.Add("playControl");
        timeLabel.Classes.Add("time");
        // Font family resolved relative to baseUri.
        timeLabel.FontFamily = new FontFamily(baseUri, "Lucida Console");
        // A local value outranks style setters, so this 14 pt wins over the 13 pt "time" style.
        timeLabel.FontSize = 14d;
        Grid.SetColumn(timeLabel, 7);
        // Initial text only, in a four-field layout.
        timeLabel.Content = "00:00:00:000";
        controlsGrid.Children.Add(timeLabel);

        // Clicks go to playerSourceButton_Click, and the button is enabled only in edit mode. Its
        // content is an icon, a 4 px spacer and a small arrow canvas.
        var playerSourceButton = Named(new Button(), "playerSourceButton");
        Grid.SetColumn(playerSourceButton, 9);
        playerSourceButton.Bind(ToolTip.TipProperty, SelfBinding("ToolTips.PlayerSourceToolTip"));
        playerSourceButton.Bind(InputElement.IsEnabledProperty, SelfBinding("AppContext.EditMode"));
        playerSourceButton.Width = 40d;
        playerSourceButton.VerticalAlignment = VerticalAlignment.Center;
        playerSourceButton.Click += control.playerSourceButton_Click;
        controlsGrid.Children.Add(playerSourceButton);

        var playerSourcePanel = new StackPanel { Orientation = Orientation.Horizontal };
        playerSourceButton.Content = playerSourcePanel;

        var playerSourceButtonIcon = Named(new Image(), "playerSourceButtonIcon");
        playerSourceButtonIcon.Source = LoadBitmap("/Assets/Timeline/music_on.png");
        playerSourceButtonIcon.Width = 16d;
        playerSourceButtonIcon.Height = 16d;
        playerSourcePanel.Children.Add(playerSourceButtonIcon);

        playerSourcePanel.Children.Add(new Panel { Width = 4d, Height = 16d });

        // The polygon's points (0,2), (4,6) and (8,2) form a downward-pointing triangle inside the
        // 8×8 canvas, which has a transparent background.
        var canvas = Named(new Canvas(), "canvas");
        canvas.Background = new ImmutableSolidColorBrush(0x00FFFFFF);
        canvas.Width = 8d;
        canvas.Height = 8d;
        canvas.Children.Add(new Polygon
        {
            Points = new[] { new Point(0, 2), new Point(4, 6), new Point(8, 2) },
            Fill = new ImmutableSolidColorBrush(0xFFFFFFFF),
            Stroke = new ImmutableSolidColorBrush(0x00FFFFFF)
        });
        playerSourcePanel.Children.Add(canvas);

        // All five source menu items share one click handler, so playerSourceContextMenuItem_Click
        // has to tell them apart by sender. Each item is registered by name for that purpose.
        var playerSourceContextMenu = Named(new ContextMenu(), "playerSourceContextMenu");
        playerSourceButton.ContextMenu = playerSourceContextMenu;

        var clockSourceMenuItem = Named(new MenuItem(), "clockSourceMenuItem");
        clockSourceMenuItem.Header = "Clock";
        clockSourceMenuItem.Click += control.playerSourceContextMenuItem_Click;
        clockSourceMenuItem.Icon = new Image { Width = 16d, Height = 16d, Source = LoadBitmap("/Assets/Timeline/clock.png") };
        playerSourceContextMenu.Items.Add(clockSourceMenuItem);

        playerSourceContextMenu.Items.Add(new Separator());

        var musicSourceMenuItem = Named(new MenuItem(), "musicSourceMenuItem");
        musicSourceMenuItem.Header = "Music";
        musicSourceMenuItem.Click += control.playerSourceContextMenuItem_Click;
        musicSourceMenuItem.Icon = new Image { Width = 16d, Height = 16d, Source = LoadBitmap("/Assets/Timeline/music_on.png") };
        playerSourceContextMenu.Items.Add(musicSourceMenuItem);

        var openMusicFileSourceMenuItem = Named(new MenuItem(), "openMusicFileSourceMenuItem");
        openMusicFileSourceMenuItem.Header = "Open music file";
        openMusicFileSourceMenuItem.Click += control.playerSourceContextMenuItem_Click;
        playerSourceContextMenu.Items.Add(openMusicFileSourceMenuItem);

        playerSourceContextMenu.Items.Add(new Separator());

        var mtcSourceMenuItem = Named(new MenuItem(), "mtcSourceMenuItem");
        mtcSourceMenuItem.Header = "MTC";
        mtcSourceMenuItem.Click += control.playerSourceContextMenuItem_Click;
        mtcSourceMenuItem.Icon = new Image { Width = 16d, Height = 16d, Source = LoadBitmap("/Assets/Timeline/midi_timecode.png") };
        playerSourceContextMenu.Items.Add(mtcSourceMenuItem);

        var openMTCSettingsMenuItem = Named(new MenuItem(), "openMTCSettingsMenuItem");
        openMTCSettingsMenuItem.Header = "Open MTC settings";
        openMTCSettingsMenuItem.Click += control.playerSourceContextMenuItem_Click;
        playerSourceContextMenu.Items.Add(openMTCSettingsMenuItem);

        // The *,Auto,* rows vertically center the music label. Inside star column 11, long text is
        // trimmed with an ellipsis.
        var musicGrid = new Grid { RowDefinitions = new RowDefinitions("*,Auto,*") };
        Grid.SetColumn(musicGrid, 11);
        controlsGrid.Children.Add(musicGrid);

        var musicLabel = Named(new TextBlock(), "musicLabel");
        musicLabel.Classes.Add("playControl");
        musicLabel.Classes.Add("playerSource");
        musicLabel.TextTrimming = TextTrimming.CharacterEllipsis;
        Grid.SetRow(musicLabel, 1);
        musicGrid.Children.Add(musicLabel);

        // Unnamed and hidden, so code elsewhere cannot look it up by name.
        var intervalTypeLabel = new Label();
        intervalTypeLabel.Classes.Add("playControl");
        intervalTypeLabel.IsVisible = false;
        Grid.SetColumn(intervalTypeLabel, 13);
        intervalTypeLabel.Content = "Interval type";
        controlsGrid.Children.Add(intervalTypeLabel);

        // A ToggleButton, so its look follows the :checked and :unchecked styles rather than the
        // Tag-based Button styles.
        var gridButton = Named(new ToggleButton(), "gridButton");
        gridButton.Classes.Add("playControl");
        gridButton.Click += control.gridButton_OnClick;
        ToolTip.SetTip(gridButton, "Turn On/Off magnet");
        gridButton.Bind(Visual.IsVisibleProperty, SelfBinding("AppContext.EditMode"));
        Grid.SetColumn(gridButton, 16);
        gridButton.ContentTemplate = BuildTemplate(TimelineBuilders.BuildGridToggleButton);
        controlsGrid.Children.Add(gridButton);

        var zoomInButton = Named(new Button(), "zoomInButton");
        zoomInButton.Classes.Add("playControl");
        zoomInButton.Click += control.zoomInButton_OnClick;
        ToolTip.SetTip(zoomInButton, "Zoom in");
        Grid.SetColumn(zoomInButton, 17);
        zoomInButton.ContentTemplate = BuildTemplate(TimelineBuilders.BuildZoomInToggleButton);
        controlsGrid.Children.Add(zoomInButton);

        var zoomOutButton = Named(new Button(), "zoomOutButton");
        zoomOutButton.Click += control.zoomOutButton_OnClick;
        zoomOutButton.Classes.Add("playControl");
        ToolTip.SetTip(zoomOutButton, "Zoom out");
        Grid.SetColumn(zoomOutButton, 18);
        zoomOutButton.ContentTemplate = BuildTemplate(TimelineBuilders.BuildZoomOutToggleButton);
        controlsGrid.Children.Add(zoomOutButton);

        // Overlays the whole timeline in the root cell, and starts both hidden and disabled.
        var graphWindow = Named(new TimelineGraphUC(), "graphWindow");
        graphWindow.IsEnabled = false;
        graphWindow.IsVisible = false;
        rootGrid.Children.Add(graphWindow);

        // Attaches the scope so ElementName lookups resolve against it. After Complete, no further
        // names can be registered.
        NameScope.SetNameScope(control, nameScope);
        nameScope.Complete();
    }
}
