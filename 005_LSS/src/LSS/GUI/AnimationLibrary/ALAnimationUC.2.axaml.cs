/*
 * Builds in code the visual tree, resources and styles of ALGroupUC: a group panel with a header
 * holding a show/hide toggle, the group name, and edit and delete buttons, above a list box of
 * animations. InitializeComponent3 creates a name scope and registers the control as selfUC. It
 * then assembles nested grids whose visibility and content come from bindings. Frame lines and
 * backgrounds bind to SelectionContext on the control itself, while header and list bindings read
 * the inherited DataContext. Small static factories produce the styles, brushes, selectors, icon
 * buttons and line geometries. The list box is kept in a field, and GroupItemViewBuilder builds
 * its items from the same service provider.
 */
using System;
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
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using LSS.GUI;

namespace LSS.GUI.AnimationLibrary
{
	public partial class ALGroupUC : ChildWidget, IStyleable, INamed
	{
		// The control has no .axaml: its constructor's InitializeComponent is the tree built below.
		private void InitializeComponent() => InitializeComponent3(null, this);

		/// <summary>
		/// Set during InitializeComponent3 so the rest of the partial class can reach the animation
		/// list directly instead of looking it up by name; it stays null until that builder has
		/// run.
		/// </summary>
		private ListBox libraryAnimationsListBox;

		/// <summary>
		/// Runs once per instance from the constructor. Order matters: the name scope and the
		/// selfUC registration come first, because every self binding made later names selfUC.
		/// Resources and styles come next, then the tree. The scope is attached and completed only
		/// at the end. serviceProvider is only handed on to the item template, and here it arrives
		/// as null from InitializeComponent.
		/// </summary>
		private static void InitializeComponent3(IServiceProvider serviceProvider, ALGroupUC control)
		{
			// Every ElementName binding below carries this scope. It is attached to the control
			// only after all names have been registered.
			var nameScope = new NameScope();
			// Paired with EndInit near the end, so the many property sets count as one
			// initialization of the control.
			control.BeginInit();
			control.Name = "selfUC";
			nameScope.Register("selfUC", control);
			control.Margin = new Thickness(0);
			// Replaces the control's resource dictionary, so the named colors can be looked up
			// from this control and its descendants.
			control.Resources = CreateResources();
			AddControlStyles(control.Styles);

			// Rows 0 and 2 hold only 1-pixel horizontal frame lines. Row 1 holds the backgrounds
			// and the content.
			var rootGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto") };
			control.Content = rootGrid;
			rootGrid.Classes.Add("Root");

			// The top frame line is added three times, once per selection state. Each copy is
			// visible only while its SelectionContext flag on the control is true. The three calls
			// for row 2 repeat this for the bottom edge.
			rootGrid.Children.Add(CreateSelectionBorder(0, true, "borderNotSelected", "SelectionContext.ShowNormal", nameScope));
			rootGrid.Children.Add(CreateSelectionBorder(0, true, "borderHighlighted", "SelectionContext.ShowHighlighted", nameScope));
			rootGrid.Children.Add(CreateSelectionBorder(0, true, "borderSelected", "SelectionContext.ShowSelected", nameScope));
			rootGrid.Children.Add(CreateSelectionBorder(2, true, "borderNotSelected", "SelectionContext.ShowNormal", nameScope));
			rootGrid.Children.Add(CreateSelectionBorder(2, true, "borderHighlighted", "SelectionContext.ShowHighlighted", nameScope));
			rootGrid.Children.Add(CreateSelectionBorder(2, true, "borderSelected", "SelectionContext.ShowSelected", nameScope));

			// The three background grids share row 1 and are drawn in the order added. The plain
			// background therefore lies over the highlighted and selected ones, and the content
			// grid added after them sits on top.
			var highlightedBackground = new Grid();
			Grid.SetRow(highlightedBackground, 1);
			highlightedBackground.Classes.Add("backgroundHighlighted");
			// Bound to the control itself through selfUC, not to the DataContext.
			highlightedBackground.Bind(Visual.IsVisibleProperty, CreateSelfBinding("SelectionContext.ShowHighlighted", nameScope));
			rootGrid.Children.Add(highlightedBackground);

			var selectedBackground = new Grid();
			Grid.SetRow(selectedBackground, 1);
			selectedBackground.Classes.Add("backgroundSelected");
			selectedBackground.Bind(Visual.IsVisibleProperty, CreateSelfBinding("SelectionContext.ShowSelected", nameScope));
			rootGrid.Children.Add(selectedBackground);

			var background = new Grid();
			Grid.SetRow(background, 1);
			background.Classes.Add("background");
			rootGrid.Children.Add(background);

			// Columns 0 and 2 hold the 1-pixel vertical frame lines made below. The star column in
			// the middle takes the remaining width for the header and list.
			var contentGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
			Grid.SetRow(contentGrid, 1);
			rootGrid.Children.Add(contentGrid);

			// Vertical counterparts of the top and bottom lines. With horizontal false, position
			// selects a column and the panel gets width 1 instead of height 1.
			contentGrid.Children.Add(CreateSelectionBorder(0, false, "borderNotSelected", "SelectionContext.ShowNormal", nameScope));
			contentGrid.Children.Add(CreateSelectionBorder(0, false, "borderHighlighted", "SelectionContext.ShowHighlighted", nameScope));
			contentGrid.Children.Add(CreateSelectionBorder(0, false, "borderSelected", "SelectionContext.ShowSelected", nameScope));
			contentGrid.Children.Add(CreateSelectionBorder(2, false, "borderNotSelected", "SelectionContext.ShowNormal", nameScope));
			contentGrid.Children.Add(CreateSelectionBorder(2, false, "borderHighlighted", "SelectionContext.ShowHighlighted", nameScope));
			contentGrid.Children.Add(CreateSelectionBorder(2, false, "borderSelected", "SelectionContext.ShowSelected", nameScope));

			// Row 0 is fixed at 24 pixels, matching the header grid's own height. Row 1 sizes to
			// the list.
			var innerGrid = new Grid { RowDefinitions = new RowDefinitions("24,Auto") };
			Grid.SetColumn(innerGrid, 1);
			contentGrid.Children.Add(innerGrid);

			// Column 0 holds the show/hide toggles, column 1 (star) the group name, column 2 edit,
			// column 3 delete, and the last column is a 4-pixel spacer.
			var headerGrid = new Grid
			{
				Height = 24,
				Margin = new Thickness(0),
				ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,4")
			};
			Grid.SetRow(headerGrid, 0);
			innerGrid.Children.Add(headerGrid);

			// Traced in the unit square, (0,0.25) to (0.5,0.75) to (1,0.25) is an open V pointing
			// down. Its round border goes to column 0, the same cell as the next toggle. Which of
			// the two shows is decided by AnimationsAreShown and AnimationsAreHidden on the
			// DataContext.
			var hideButton = CreateIconButton(2, "ShowHideButton", "Show animations",
				CreateGeometry(CreateFigure(false, new Point(0, 0.25), new Point(0.5, 0.75), new Point(1, 0.25))));
			hideButton.Bind(Visual.IsVisibleProperty, new Binding("AnimationsAreShown"));
			// Only this toggle has IsEnabled bound. When ExpandButtonIsEnabled is false, the
			// ShowHideButton :disabled style changes its stroke.
			hideButton.Bind(InputElement.IsEnabledProperty, new Binding("ExpandButtonIsEnabled"));
			hideButton.Click += control.hideButton_OnClick;
			headerGrid.Children.Add(CreateIconBorder(hideButton));

			// Points (0.25,0), (0.75,0.5) and (0.25,1) form a V pointing right. CreateIconBorder
			// also places it in column 0.
			var showButton = CreateIconButton(2, "ShowHideButton", "Hide animations",
				CreateGeometry(CreateFigure(false, new Point(0.25, 0), new Point(0.75, 0.5), new Point(0.25, 1))));
			showButton.Bind(Visual.IsVisibleProperty, new Binding("AnimationsAreHidden"));
			showButton.Click += control.showButton_OnClick;
			headerGrid.Children.Add(CreateIconBorder(showButton));

			// These local values take precedence over the Label style's height of 28 and margin of
			// 2.
			var groupNameLabel = new Label
			{
				Margin = new Thickness(0),
				Height = 24,
				FontSize = 12,
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(groupNameLabel, 1);
			// Content comes from Group.Name on the DataContext through the project helper instead
			// of a direct Bind call.
			BindingHelpers.BindContent(groupNameLabel, new Binding("Group.Name"));
			headerGrid.Children.Add(groupNameLabel);

			// A closed five-point outline. The EditButton style sets both Stroke and Fill, so the
			// shape is drawn filled. Unlike the toggles, this button is added straight to
			// headerGrid, so column 2 takes effect.
			var editButton = CreateIconButton(2, "EditButton", "Edit group",
				CreateGeometry(CreateFigure(true, new Point(0.7, 0.1), new Point(0.9, 0.3), new Point(0.3, 0.9), new Point(0.1, 0.9), new Point(0.1, 0.7))));
			editButton.Click += control.editButton_OnClick;
			headerGrid.Children.Add(editButton);

			// Each figure is one corner-to-corner line of the unit square, and together they cross
			// as an X. Closing a two-point figure adds nothing visible.
			var removeButton = CreateIconButton(3, "DeleteButton", "Delete group",
				CreateGeometry(
					CreateFigure(true, new Point(0, 0), new Point(1, 1)),
					CreateFigure(true, new Point(0, 1), new Point(1, 0))));
			removeButton.Click += control.removeButton_OnClick;
			headerGrid.Children.Add(removeButton);

			// The no-results label and the list box both sit in the single row and overlap. Their
			// visibility bindings decide which one is seen.
			var listGrid = new Grid
			{
				Margin = new Thickness(4),
				RowDefinitions = new RowDefinitions("Auto")
			};
			Grid.SetRow(listGrid, 1);
			innerGrid.Children.Add(listGrid);

			var noResultsLabel = new Label { HorizontalAlignment = HorizontalAlignment.Center };
			noResultsLabel.Classes.Add("noresults");
			Grid.SetRow(noResultsLabel, 0);
			noResultsLabel.Bind(Visual.IsVisibleProperty, new Binding("NoMatchingResultsFound"));
			noResultsLabel.Content = "No matching results found";
			listGrid.Children.Add(noResultsLabel);

			// SelectionMode.Single allows at most one selected animation at a time.
			var animationsListBox = new ListBox
			{
				Name = "libraryAnimationsListBox",
				MaxHeight = 100000,
				Margin = new Thickness(1, 5, 1, 5),
				SelectionMode = SelectionMode.Single,
				Padding = new Thickness(0),
				BorderThickness = new Thickness(0)
			};
			// Registered under the same name as its Name property, so lookups through the
			// control's name scope find it.
			nameScope.Register("libraryAnimationsListBox", animationsListBox);
			control.libraryAnimationsListBox = animationsListBox;
			Grid.SetRow(animationsListBox, 0);
			// ItemsSource follows the Animations property of the inherited DataContext.
			animationsListBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("Animations"));
			// With horizontal scrolling disabled, items are measured to the list's width instead
			// of growing sideways.
			ScrollViewer.SetHorizontalScrollBarVisibility(animationsListBox, ScrollBarVisibility.Disabled);
			// Marks the list box as a target for drag-and-drop events.
			DragDrop.SetAllowDrop(animationsListBox, true);
			animationsListBox.Bind(Visual.IsVisibleProperty, new Binding("AnimationsAreShown"));
			animationsListBox.Background = SolidBrush(16777215u);
			// These styles belong to the list box, so they apply only to it and its contents.
			AddListBoxStyles(animationsListBox.Styles);
			// The item argument is ignored. Every item gets a freshly built view from
			// GroupItemViewBuilder, and the item reaches that view through the ListBoxItem's
			// DataContext.
			animationsListBox.ItemTemplate = new FuncDataTemplate<object>((item, scope) => (Control)GroupItemViewBuilder.Build(serviceProvider));
			listGrid.Children.Add(animationsListBox);

			// EndInit closes the initialization before the scope is attached. Complete then marks
			// the scope as holding all its names, so lookups still waiting on a name can finish.
			control.EndInit();
			NameScope.SetNameScope(control, nameScope);
			nameScope.Complete();
		}

		/// <summary>
		/// Each color is a packed ARGB value passed to Color.FromUInt32. Several keys share the
		/// same value.
		/// </summary>
		private static ResourceDictionary CreateResources() =>
			new ResourceDictionary
			{
				["ControlColor"] = Color.FromUInt32(4283387727u),
				["ControlBorderColor"] = Color.FromUInt32(4287137928u),
				["ControlColor2"] = Color.FromUInt32(4287137928u),
				["ControlBorderColor2"] = Color.FromUInt32(4290493371u),
				["HighlightedControlColor2"] = Color.FromUInt32(4289374890u),
				["HighlightedControlBorderColor2"] = Color.FromUInt32(4292730333u),
				["BackgroundColor"] = Color.FromUInt32(4281545523u),
				["HighlightedColor"] = Color.FromUInt32(4288221457u),
				["HighlightedColor2"] = Color.FromUInt32(4293796386u),
				["SelectedColor"] = Color.FromUInt32(4285992976u),
				["BorderColor"] = Color.FromUInt32(4284506208u),
				["DockMouseOverColor"] = Color.FromUInt32(4292682274u),
				["DockSelectedColor"] = Color.FromUInt32(4292682274u),
				["DockFontColor"] = Color.FromUInt32(4293848814u),
				["DockHeaderColor"] = Color.FromUInt32(4288221457u),
				["WindowHeaderColor"] = Color.FromUInt32(4280427042u),
				["DockBackgroundHeaderColor"] = Color.FromUInt32(4281874488u),
				["DockBackgroundColor"] = Color.FromUInt32(4280427042u),
				["TabItemBackgroundColor"] = Color.FromUInt32(16777215u),
				["TabItemSelectedBackgroundColor"] = Color.FromUInt32(4292796126u),
				["TabItemHighlightedBackgroundColor"] = Color.FromUInt32(uint.MaxValue)
			};

		/// <summary>
		/// Attached to the control itself, these styles reach everything in its tree, list items
		/// included. A type-only selector applies to every control of that type below this one.
		/// </summary>
		private static void AddControlStyles(Styles styles)
		{
			styles.Add(CreateStyle(x => x.OfType<Label>(),
				new Setter(Layoutable.MinWidthProperty, 100d),
				new Setter(Layoutable.HeightProperty, 28d),
				new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
				new Setter(TemplatedControl.ForegroundProperty, SolidBrush(uint.MaxValue)),
				new Setter(TemplatedControl.FontSizeProperty, 12d),
				new Setter(Layoutable.MarginProperty, new Thickness(2))));
			styles.Add(CreateStyle(x => x.OfType<TextBox>(),
				new Setter(TemplatedControl.FontSizeProperty, 12d),
				new Setter(Layoutable.HeightProperty, 28d),
				new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
				new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
				new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<ComboBox>(),
				new Setter(Layoutable.HeightProperty, 28d),
				new Setter(Layoutable.MarginProperty, new Thickness(4)),
				new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0))));
			styles.Add(CreateStyle(x => x.OfType<CheckBox>(),
				new Setter(TemplatedControl.FontSizeProperty, 12d),
				new Setter(Layoutable.MarginProperty, new Thickness(8, 4, 2, 4))));
			// Buttons get a fixed background brush. The style at the ContentPresenter of a hovered
			// button sets the same brush, replacing the theme's hover background.
			styles.Add(CreateStyle(x => x.OfType<Button>(),
				new Setter(TemplatedControl.BackgroundProperty, SolidBrush(16777215u))));
			styles.Add(CreateStyle(x => x.OfType<Grid>().Class("Root"),
				new Setter(Panel.BackgroundProperty, SolidBrush(16777215u))));
			styles.Add(CreateStyle(x => x.OfType<Label>(),
				new Setter(TemplatedControl.ForegroundProperty, SolidBrush(uint.MaxValue))));
			// LoadBitmap runs here while the styles are built. Each construction of the control
			// therefore opens both icon assets, and a missing asset makes AssetLoader.Open throw
			// during construction.
			styles.Add(CreateStyle(x => x.OfType<Image>().Class("deleteIconStyle"),
				new Setter(Image.SourceProperty, LoadBitmap("/Assets/deleteIconWhite.png"))));
			styles.Add(CreateStyle(x => x.OfType<Image>().Class("deleteIconStyle").Class(":pointerover"),
				new Setter(Image.SourceProperty, LoadBitmap("/Assets/deleteIconHighlightedWhite.png"))));
			styles.Add(CreateStyle(x => x.OfType<Button>().Class(":pointerover").Template().OfType<ContentPresenter>(),
				new Setter(ContentPresenter.BackgroundProperty, SolidBrush(16777215u))));
			// Icon styles match only a Path inside a Viewbox directly inside a Button of the given
			// class, which is the shape CreateIconButton builds. The :disabled and :pointerover
			// variants are more specific and override the base stroke while those states hold.
			styles.Add(CreateStyle(ButtonIconPath("ShowHideButton"),
				new Setter(Shape.StrokeProperty, SolidBrush(4291611852u)),
				new Setter(Shape.StrokeThicknessProperty, 0.2)));
			styles.Add(CreateStyle(ButtonIconPath("ShowHideButton"),
				new Setter(Shape.StrokeProperty, SolidBrush(4291611852u)),
				new Setter(Shape.StrokeThicknessProperty, 0.2)));
			styles.Add(CreateStyle(ButtonIconPath("ShowHideButton", ":disabled"),
				new Setter(Shape.StrokeProperty, SolidBrush(4287137928u)),
				new Setter(Shape.StrokeThicknessProperty, 0.15)));
			styles.Add(CreateStyle(ButtonIconPath("ShowHideButton", ":pointerover"),
				new Setter(Shape.StrokeProperty, SolidBrush(uint.MaxValue)),
				new Setter(Shape.StrokeThicknessProperty, 0.25)));
			styles.Add(CreateStyle(ButtonIconPath("AddButton"),
				new Setter(Shape.StrokeProperty, SolidBrush(4281593395u)),
				new Setter(Shape.StrokeThicknessProperty, 0.25)));
			styles.Add(CreateStyle(ButtonIconPath("AddButton", ":pointerover"),
				new Setter(Shape.StrokeProperty, SolidBrush(4283826005u)),
				new Setter(Shape.StrokeThicknessProperty, 0.3)));
			styles.Add(CreateStyle(ButtonIconPath("EditButton"),
				new Setter(Shape.StrokeProperty, SolidBrush(4292730146u)),
				new Setter(Shape.FillProperty, SolidBrush(4292730146u)),
				new Setter(Shape.StrokeThicknessProperty, 0.2)));
			styles.Add(CreateStyle(ButtonIconPath("EditButton", ":pointerover"),
				new Setter(Shape.StrokeProperty, SolidBrush(4294967108u)),
				new Setter(Shape.FillProperty, SolidBrush(4294967108u)),
				new Setter(Shape.StrokeThicknessProperty, 0.25)));
			styles.Add(CreateStyle(ButtonIconPath("DeleteButton"),
				new Setter(Shape.StrokeProperty, SolidBrush(4293800755u)),
				new Setter(Shape.StrokeThicknessProperty, 0.25)));
			styles.Add(CreateStyle(ButtonIconPath("DeleteButton", ":pointerover"),
				new Setter(Shape.StrokeProperty, SolidBrush(4294923605u)),
				new Setter(Shape.StrokeThicknessProperty, 0.3)));
			// These three classes match the three stacked grids in row 1.
			styles.Add(CreateStyle(x => x.OfType<Grid>().Class("background"),
				new Setter(Panel.BackgroundProperty, SolidBrush(16777215u))));
			styles.Add(CreateStyle(x => x.OfType<Grid>().Class("backgroundSelected"),
				new Setter(Panel.BackgroundProperty, SolidBrush(1157627903u))));
			styles.Add(CreateStyle(x => x.OfType<Grid>().Class("backgroundHighlighted"),
				new Setter(Panel.BackgroundProperty, SolidBrush(587202559u))));
			// The frame classes match the 1-pixel panels from CreateSelectionBorder. With margin
			// 0, the lines sit flush against the grid edges.
			styles.Add(CreateStyle(x => x.OfType<Panel>().Class("borderNotSelected"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4281545523u)),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<Panel>().Class("borderSelected"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4289374890u)),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<Panel>().Class("borderHighlighted"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4287137928u)),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			// Matches the "No matching results found" label through its noresults class.
			styles.Add(CreateStyle(x => x.OfType<Label>().Class("noresults"),
				new Setter(TemplatedControl.ForegroundProperty, SolidBrush(4287137928u))));
		}

		/// <summary>
		/// Styles for the list's items, selecting by classes such as listItem, firstMargin,
		/// itemBackground and dragAndDrop on descendants of each ListBoxItem.
		/// </summary>
		private static void AddListBoxStyles(Styles styles)
		{
			// A height of NaN means automatic, so each item sizes to its content. Zero margin and
			// padding let the item view fill its slot.
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>(),
				new Setter(TemplatedControl.BackgroundProperty, SolidBrush(16777215u)),
				new Setter(Layoutable.HeightProperty, double.NaN),
				new Setter(Layoutable.MarginProperty, new Thickness(0)),
				new Setter(TemplatedControl.PaddingProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>().Descendant().OfType<Grid>().Class("listItem"),
				new Setter(Panel.BackgroundProperty, SolidBrush(16843009u)),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			// Hover and selection both set the presenter's background to the same brush as the
			// listItem grid, replacing the theme's state backgrounds.
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>().Class(":pointerover").Template().OfType<ContentPresenter>(),
				new Setter(ContentPresenter.BackgroundProperty, SolidBrush(16843009u))));
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>(),
				new Setter(ContentPresenter.BackgroundProperty, SolidBrush(16843009u))));
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>().Descendant().OfType<Panel>().Class("firstMargin"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4282664004u))));
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>().Descendant().OfType<Panel>().Class("topMargin"),
				new Setter(Panel.BackgroundProperty, SolidBrush(16777215u))));
			// A ListBoxItem that itself carries the topMargin class gets a different brush on its
			// inner topMargin panel. This selector is more specific than the one above, so it wins
			// for those items. The bottomMargin pair below works the same way.
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>().Class("topMargin").Descendant().OfType<Panel>().Class("topMargin"),
				new Setter(Panel.BackgroundProperty, SolidBrush(uint.MaxValue))));
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>().Descendant().OfType<Panel>().Class("bottomMargin"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4282664004u)),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<ListBoxItem>().Class("bottomMargin").Descendant().OfType<Panel>().Class("bottomMargin"),
				new Setter(Panel.BackgroundProperty, SolidBrush(uint.MaxValue)),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<Panel>().Class("topBorder"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4287137928u)),
				new Setter(Layoutable.HeightProperty, 1d),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<Panel>().Class("leftBorder"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4287137928u)),
				new Setter(Layoutable.WidthProperty, 1d),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<Panel>().Class("rightBorder"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4287137928u)),
				new Setter(Layoutable.WidthProperty, 1d),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			// bottomBorder gets height 0, so a panel with this class takes no vertical space.
			styles.Add(CreateStyle(x => x.OfType<Panel>().Class("bottomBorder"),
				new Setter(Panel.BackgroundProperty, SolidBrush(4287137928u)),
				new Setter(Layoutable.HeightProperty, 0d),
				new Setter(Layoutable.MarginProperty, new Thickness(0))));
			styles.Add(CreateStyle(x => x.OfType<Border>().Class("itemBackground"),
				new Setter(Border.BackgroundProperty, SolidBrush(4278190080u))));
			styles.Add(CreateStyle(x => x.OfType<Border>().Class("itemBackground").Class(":pointerover"),
				new Setter(Border.BackgroundProperty, SolidBrush(2867380742u))));
			styles.Add(CreateStyle(x => x.OfType<Border>().Class("itemBorder"),
				new Setter(Border.BorderBrushProperty, SolidBrush(4293444102u))));
			styles.Add(CreateStyle(x => x.OfType<Border>().Class("itemBorder").Class(":pointerover"),
				new Setter(Border.BorderBrushProperty, SolidBrush(4294500998u))));
			// Targets a dragAndDrop border two levels below an itemBackground border. In the
			// :pointerover variant, the hover state is that of the outer itemBackground border,
			// not of the drag border.
			styles.Add(CreateStyle(DragAndDropBorder(null),
				new Setter(Border.BackgroundProperty, SolidBrush(16777215u)),
				new Setter(Border.CornerRadiusProperty, new CornerRadius(4)),
				new Setter(Layoutable.WidthProperty, 90d),
				new Setter(Layoutable.HeightProperty, 20d)));
			styles.Add(CreateStyle(DragAndDropBorder(":pointerover"),
				new Setter(Border.BackgroundProperty, SolidBrush(16777215u)),
				new Setter(Border.CornerRadiusProperty, new CornerRadius(4)),
				new Setter(Layoutable.WidthProperty, 90d),
				new Setter(Layoutable.HeightProperty, 20d)));
			// Invoking the selector factory and appending Child().OfType<TextBlock>() reuses the
			// same path and extends it to the text directly inside the drag border.
			styles.Add(CreateStyle(x => DragAndDropBorder(null)(x).Child().OfType<TextBlock>(),
				new Setter(TextBlock.ForegroundProperty, SolidBrush(16777215u)),
				new Setter(TextBlock.FontSizeProperty, 12d)));
			styles.Add(CreateStyle(x => DragAndDropBorder(":pointerover")(x).Child().OfType<TextBlock>(),
				new Setter(TextBlock.ForegroundProperty, SolidBrush(2868903935u)),
				new Setter(TextBlock.FontSizeProperty, 12d)));
		}

		/// <summary>
		/// Returns a function because Style takes a function applied to a starting selector.
		/// pseudoClass keeps its leading colon and is appended through Class, as in the inline
		/// selectors. Example: ("EditButton", ":pointerover") gives Button.EditButton:pointerover
		/// &gt; Viewbox &gt; Path.
		/// </summary>
		private static Func<Selector, Selector> ButtonIconPath(string buttonClass, string pseudoClass = null) =>
			x =>
			{
				var button = x.OfType<Button>().Class(buttonClass);
				if (pseudoClass != null)
					button = button.Class(pseudoClass);
				return button.Child().OfType<Viewbox>().Child().OfType<Path>();
			};

		/// <summary>
		/// Same pattern for the drag-and-drop border. A null pseudoClass gives the selector for the
		/// plain state.
		/// </summary>
		private static Func<Selector, Selector> DragAndDropBorder(string pseudoClass) =>
			x =>
			{
				var itemBackground = x.OfType<Border>().Class("itemBackground");
				if (pseudoClass != null)
					itemBackground = itemBackground.Class(pseudoClass);
				return itemBackground.Child().OfType<Grid>().Child().OfType<Border>().Class("dragAndDrop");
			};

		/// <summary>
		/// Gathers any number of setters into one style for the given selector. With no setters,
		/// the style matches but changes nothing.
		/// </summary>
		private static Style CreateStyle(Func<Selector, Selector> selector, params Setter[] setters)
		{
			var style = new Style(selector);
			foreach (var setter in setters)
				style.Setters.Add(setter);
			return style;
		}

		/// <summary>
		/// Each call creates a new immutable brush from a packed ARGB value, read the same way as
		/// by Color.FromUInt32.
		/// </summary>
		private static IBrush SolidBrush(uint color) => new ImmutableSolidColorBrush(color);

		/// <summary>
		/// path must begin with a slash, because it is appended directly after the avares
		/// authority.
		/// </summary>
		private static Bitmap LoadBitmap(string path) =>
			new Bitmap(AssetLoader.Open(new Uri("avares://LSS4" + path)));

		/// <summary>
		/// Resolves the path against the control registered as selfUC instead of the DataContext.
		/// The scope is held through a weak reference, so the binding alone does not keep it alive.
		/// </summary>
		private static Binding CreateSelfBinding(string path, INameScope nameScope) =>
			new Binding(path)
			{
				ElementName = "selfUC",
				NameScope = new WeakReference<INameScope>(nameScope)
			};

		/// <summary>
		/// position is a row when horizontal is true and a column otherwise. The panel is 1 pixel
		/// thick across that direction and stretches along the other. Example: (0, false, ...)
		/// gives a 1-pixel-wide panel in column 0. Its visibility follows the given
		/// SelectionContext path on the control.
		/// </summary>
		private static Panel CreateSelectionBorder(int position, bool horizontal, string className, string visibilityPath, INameScope nameScope)
		{
			var panel = new Panel();
			if (horizontal)
				Grid.SetRow(panel, position);
			else
				Grid.SetColumn(panel, position);
			panel.Classes.Add(className);
			if (horizontal)
				panel.Height = 1;
			else
				panel.Width = 1;
			panel.Bind(Visual.IsVisibleProperty, CreateSelfBinding(visibilityPath, nameScope));
			return panel;
		}

		/// <summary>
		/// The border is 18 by 18 with corner radius 9, half its size, so it is round. It is always
		/// placed in column 0, so both toggles built with it share the first header column.
		/// </summary>
		private static Border CreateIconBorder(Button button)
		{
			var border = new Border
			{
				Margin = new Thickness(3),
				Width = 18,
				Height = 18,
				CornerRadius = new CornerRadius(9)
			};
			border.Classes.Add("iconStyle");
			Grid.SetColumn(border, 0);
			border.Child = button;
			return border;
		}

		/// <summary>
		/// The column is set on the button itself, so it positions the button only when the button
		/// is added straight to a grid. The 12 by 12 Viewbox with Stretch.Fill scales the
		/// unit-square geometry up to icon size. Stroke thicknesses in the styles are scaled along
		/// with it, which is why they are fractions.
		/// </summary>
		private static Button CreateIconButton(int column, string className, string toolTip, Geometry geometry)
		{
			var button = new Button
			{
				Margin = new Thickness(1),
				Width = 16,
				Height = 16,
				BorderThickness = new Thickness(0),
				HorizontalAlignment = HorizontalAlignment.Right,
				CornerRadius = new CornerRadius(0)
			};
			Grid.SetColumn(button, column);
			button.Classes.Add(className);
			ToolTip.SetTip(button, toolTip);
			button.Content = new Viewbox
			{
				Stretch = Stretch.Fill,
				Width = 12,
				Height = 12,
				Child = new Path { Data = geometry }
			};
			return button;
		}

		/// <summary>
		/// Builds a polyline: the start point, then one LineSegment per extra point in order.
		/// isClosed adds an edge back to the start. With no extra points, the figure is only its
		/// start point.
		/// </summary>
		private static PathFigure CreateFigure(bool isClosed, Point start, params Point[] points)
		{
			var figure = new PathFigure { StartPoint = start, IsClosed = isClosed };
			foreach (var point in points)
				figure.Segments!.Add(new LineSegment { Point = point });
			return figure;
		}

		/// <summary>
		/// Merges the figures into one geometry, so a multi-stroke icon such as the X is still a
		/// single Path that the icon styles can match.
		/// </summary>
		private static PathGeometry CreateGeometry(params PathFigure[] figures)
		{
			var geometry = new PathGeometry();
			foreach (var figure in figures)
				geometry.Figures!.Add(figure);
			return geometry;
		}
	}
}
