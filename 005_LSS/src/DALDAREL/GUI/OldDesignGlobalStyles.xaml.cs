/*
 * Builds two Avalonia control templates in code, each returning a freshly built and initialised
 * visual tree. BuildSpinnerTemplate wraps a bordered two-column grid in DataValidationErrors: the
 * left column shows the templated content and the right holds two stacked RepeatButtons whose
 * arrow icons come from static resources. BuildBorderTemplate produces a Border whose 3x3 grid
 * centres the templated control's Header. Each element is opened with BeginInit and closed with
 * EndInit, innermost first. The spinner builder also pushes each element onto the context's parent
 * stack while its children are built and pops it afterwards, so pushes and pops must stay
 * balanced.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using System;
using System.ComponentModel;

namespace LSS.GUI
{
    public partial class OldDesignGlobalStyles : Styles
    {
		private partial class ButtonSpinnerTemplateClosure
		{
			/// <summary>
			/// Each build gets its own context from the caller's service provider, so the parent
			/// stack, name scope and root are never shared between template instances.
			/// </summary>
			private static XamlRuntime.XamlContext<OldDesignGlobalStyles> CreateContext(IServiceProvider serviceProvider) => new(serviceProvider);

			/// <summary>
			/// Elements are attached to their parents before their properties are set, so the
			/// context's parent stack and name scope already reflect the tree when the static
			/// resource lookups further down run.
			/// </summary>
			public static object BuildSpinnerTemplate(IServiceProvider serviceProvider)
			{
				XamlRuntime.XamlContext<OldDesignGlobalStyles> context = CreateContext(serviceProvider);
				// DataValidationErrors is the outermost element, so validation error display wraps
				// the whole spinner.
				context.RootObject = new DataValidationErrors();
				object root = context.RootObject;
				((ISupportInitialize)root).BeginInit();
				DataValidationErrors validationErrors = (DataValidationErrors)root;
				// This push is matched by the last PopParent before the root's EndInit.
				context.PushParent(validationErrors);

				Border border = new Border();
				((ISupportInitialize)border).BeginInit();
				validationErrors.Content = border;
				context.PushParent(border);
				// These TemplateBindings copy the templated control's background, border brush,
				// thickness and corner radius onto the border, so setting them on the spinner
				// restyles the frame.
				border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue(), null);
				border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(), null);
				border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue(), null);
				border.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty).ProvideValue(), null);
				border.Bind(Layoutable.MinHeightProperty, new TemplateBinding(Layoutable.MinHeightProperty).ProvideValue(), null);

				// Matches a RepeatButton that has the ButtonSpinnerRepeatButton class while
				// disabled; both buttons below receive that class, so a disabled arrow is drawn at
				// half opacity.
				Style disabledStyle = new Style
				{
					Selector = Selectors.Class(Selectors.Class(Selectors.OfType((Selector)null, typeof(RepeatButton)), "ButtonSpinnerRepeatButton"), ":disabled")
				};
				((StyleBase)disabledStyle).Add((SetterBase)new Setter
				{
					Property = Visual.OpacityProperty,
					Value = 0.5
				});
				// Added to the border's own Styles, so these rules reach only controls inside this
				// template.
				border.Styles.Add(disabledStyle);

				// Descends into each spinner button's own template and targets its presenter named
				// PART_ContentPresenter, so only the hovered arrow's background changes, to a
				// fixed immutable brush.
				Style pointerOverStyle = new Style
				{
					Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Class(Selectors.OfType((Selector)null, typeof(RepeatButton)), "ButtonSpinnerRepeatButton"), ":pointerover")), typeof(ContentPresenter)), "PART_ContentPresenter")
				};
				((StyleBase)pointerOverStyle).Add((SetterBase)new Setter
				{
					Property = ContentPresenter.BackgroundProperty,
					Value = new ImmutableSolidColorBrush(2013265919u)
				});
				border.Styles.Add(pointerOverStyle);

				// Column 0 is star-sized and column 1 is Auto: the spinner panel keeps only the
				// width it needs, and the content takes all the rest.
				Grid grid = new Grid();
				((ISupportInitialize)grid).BeginInit();
				border.Child = grid;
				context.PushParent(grid);
				ColumnDefinitions columns = new ColumnDefinitions();
				columns.Capacity = 2;
				columns.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));
				columns.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
				grid.ColumnDefinitions = columns;

				ContentPresenter presenter = new ContentPresenter();
				((ISupportInitialize)presenter).BeginInit();
				grid.Children.Add(presenter);
				// Registering the name in the template's name scope is what lets the named-part
				// lookup and the pointer-over style selector find this presenter.
				presenter.Name = "PART_ContentPresenter";
				context.NameScope.Register("PART_ContentPresenter", presenter);
				presenter.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
				presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty).ProvideValue(), null);
				// Content goes through a helper rather than a plain Bind and uses Template
				// priority, like the other template-set values.
				BindingHelpers.SetPresenterContentBinding(presenter, BindingPriority.Template, new TemplateBinding(ContentControl.ContentProperty).ProvideValue());
				presenter.SetValue(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
				presenter.SetValue(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
				presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue(), null);
				((ISupportInitialize)presenter).EndInit();

				// PART_SpinnerPanel, PART_IncreaseButton and PART_DecreaseButton are the part
				// names ButtonSpinner looks for in its template; renaming them would stop it
				// finding and wiring the buttons.
				Grid spinnerPanel = new Grid();
				((ISupportInitialize)spinnerPanel).BeginInit();
				grid.Children.Add(spinnerPanel);
				context.PushParent(spinnerPanel);
				// Two equal star rows split the panel height in half: increase on top (row 0),
				// decrease below (row 1).
				RowDefinitions rows = new RowDefinitions();
				rows.Capacity = 2;
				rows.Add(new RowDefinition(new GridLength(1.0, GridUnitType.Star)));
				rows.Add(new RowDefinition(new GridLength(1.0, GridUnitType.Star)));
				spinnerPanel.RowDefinitions = rows;
				spinnerPanel.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
				spinnerPanel.Name = "PART_SpinnerPanel";
				context.NameScope.Register("PART_SpinnerPanel", spinnerPanel);
				// Hiding the panel through ShowButtonSpinner takes away both arrows at once, and
				// the Auto column then collapses to zero width.
				spinnerPanel.Bind(Visual.IsVisibleProperty, new TemplateBinding(ButtonSpinner.ShowButtonSpinnerProperty).ProvideValue(), null);

				RepeatButton increaseButton = new RepeatButton();
				((ISupportInitialize)increaseButton).BeginInit();
				spinnerPanel.Children.Add(increaseButton);
				context.PushParent(increaseButton);
				increaseButton.Name = "PART_IncreaseButton";
				context.NameScope.Register("PART_IncreaseButton", increaseButton);
				increaseButton.SetValue(Grid.RowProperty, 0, BindingPriority.Template);
				// This class is what the disabled and pointer-over selectors above match; without
				// it neither style applies to the button.
				increaseButton.Classes.Add("ButtonSpinnerRepeatButton");
				increaseButton.SetValue(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
				increaseButton.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue(), null);
				increaseButton.Bind(TemplatedControl.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(), null);
				increaseButton.Bind(TemplatedControl.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty).ProvideValue(), null);

				Path increaseIcon = new Path();
				((ISupportInitialize)increaseIcon).BeginInit();
				increaseButton.Content = increaseIcon;
				context.PushParent(increaseIcon);
				// The arrow is filled with the button's Foreground, which is itself bound to the
				// spinner's Foreground, so a colour change on the spinner reaches the icon through
				// two bindings.
				increaseIcon.Bind(Shape.FillProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue(), null);
				// The geometry is scaled uniformly to fit an 8 by 4 box, so any resource path
				// keeps its aspect ratio; a path with a 2:1 ratio fills the box exactly.
				increaseIcon.SetValue(Layoutable.WidthProperty, 8.0, BindingPriority.Template);
				increaseIcon.SetValue(Layoutable.HeightProperty, 4.0, BindingPriority.Template);
				increaseIcon.SetValue(Shape.StretchProperty, Stretch.Uniform, BindingPriority.Template);
				increaseIcon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
				increaseIcon.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
				// The icon geometry is looked up by key; the context's target property is set to
				// Path.DataProperty just for this call.
				StaticResourceExtension increaseResource = new StaticResourceExtension("ButtonSpinnerIncreaseButtonIcon");
				context.ProvideTargetProperty = Path.DataProperty;
				object increaseData = increaseResource.ProvideValue(context);
				// Clearing the target property afterwards keeps it from leaking into later lookups
				// made through the same context.
				context.ProvideTargetProperty = null;
				BindingHelpers.ApplyPathData(increaseIcon, BindingPriority.Template, increaseData);
				// This pop matches the icon's push; the next one matches the button's, and the two
				// must come before the sibling button is added.
				context.PopParent();
				((ISupportInitialize)increaseIcon).EndInit();
				context.PopParent();
				((ISupportInitialize)increaseButton).EndInit();

				// Built the same way as the increase button except for row, part name and resource
				// key; a change to one usually needs the same change here.
				RepeatButton decreaseButton = new RepeatButton();
				((ISupportInitialize)decreaseButton).BeginInit();
				spinnerPanel.Children.Add(decreaseButton);
				context.PushParent(decreaseButton);
				decreaseButton.Name = "PART_DecreaseButton";
				context.NameScope.Register("PART_DecreaseButton", decreaseButton);
				decreaseButton.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
				decreaseButton.Classes.Add("ButtonSpinnerRepeatButton");
				decreaseButton.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue(), null);
				decreaseButton.Bind(TemplatedControl.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(), null);
				decreaseButton.SetValue(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
				decreaseButton.Bind(TemplatedControl.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty).ProvideValue(), null);

				Path decreaseIcon = new Path();
				((ISupportInitialize)decreaseIcon).BeginInit();
				decreaseButton.Content = decreaseIcon;
				context.PushParent(decreaseIcon);
				decreaseIcon.Bind(Shape.FillProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue(), null);
				decreaseIcon.SetValue(Layoutable.WidthProperty, 8.0, BindingPriority.Template);
				decreaseIcon.SetValue(Layoutable.HeightProperty, 4.0, BindingPriority.Template);
				decreaseIcon.SetValue(Shape.StretchProperty, Stretch.Uniform, BindingPriority.Template);
				decreaseIcon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
				decreaseIcon.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
				StaticResourceExtension decreaseResource = new StaticResourceExtension("ButtonSpinnerDecreaseButtonIcon");
				context.ProvideTargetProperty = Path.DataProperty;
				object decreaseData = decreaseResource.ProvideValue(context);
				context.ProvideTargetProperty = null;
				BindingHelpers.ApplyPathData(decreaseIcon, BindingPriority.Template, decreaseData);
				context.PopParent();
				((ISupportInitialize)decreaseIcon).EndInit();
				context.PopParent();
				((ISupportInitialize)decreaseButton).EndInit();

				// The remaining pops unwind spinner panel, grid, border and root in reverse push
				// order, each followed by that element's EndInit.
				context.PopParent();
				((ISupportInitialize)spinnerPanel).EndInit();
				context.PopParent();
				((ISupportInitialize)grid).EndInit();
				context.PopParent();
				((ISupportInitialize)border).EndInit();
				context.PopParent();
				((ISupportInitialize)root).EndInit();
				return root;
			}

			/// <summary>
			/// Builds a frame for a headered control with no parent pushes or resource lookups; the
			/// Header, not Content, is what gets shown.
			/// </summary>
			public static object BuildBorderTemplate(IServiceProvider serviceProvider)
			{
				XamlRuntime.XamlContext<OldDesignGlobalStyles> context = CreateContext(serviceProvider);
				context.RootObject = new Border();
				object root = context.RootObject;
				((ISupportInitialize)root).BeginInit();
				Border border = (Border)root;
				border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue(), null);
				// Corner radius is fixed at zero at Template priority, so the frame stays square.
				border.SetValue(Border.CornerRadiusProperty, new CornerRadius(0.0, 0.0, 0.0, 0.0), BindingPriority.Template);
				border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue(), null);
				border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue(), null);
				// Width follows the templated control's Width; an unset Width leaves the border
				// sized by layout.
				border.Bind(Layoutable.WidthProperty, new TemplateBinding(Layoutable.WidthProperty).ProvideValue(), null);

				Grid grid = new Grid();
				((ISupportInitialize)grid).BeginInit();
				border.Child = grid;
				// Star, Auto, Star in both directions leaves the middle cell just large enough for
				// the header, with equal space on each side, so the header sits centred.
				RowDefinitions rows = new RowDefinitions();
				rows.Capacity = 3;
				rows.Add(new RowDefinition(new GridLength(1.0, GridUnitType.Star)));
				rows.Add(new RowDefinition(new GridLength(0.0, GridUnitType.Auto)));
				rows.Add(new RowDefinition(new GridLength(1.0, GridUnitType.Star)));
				grid.RowDefinitions = rows;
				ColumnDefinitions columns = new ColumnDefinitions();
				columns.Capacity = 3;
				columns.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));
				columns.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
				columns.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));
				grid.ColumnDefinitions = columns;

				ContentPresenter presenter = new ContentPresenter();
				((ISupportInitialize)presenter).BeginInit();
				grid.Children.Add(presenter);
				presenter.SetValue(Grid.RowProperty, 1, BindingPriority.Template);
				presenter.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
				// Shows the templated control's Header in the middle cell; its Content property is
				// not bound anywhere in this template.
				BindingHelpers.SetPresenterContentBinding(presenter, BindingPriority.Template, new TemplateBinding(HeaderedContentControl.HeaderProperty).ProvideValue());
				presenter.SetValue(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
				((ISupportInitialize)presenter).EndInit();
				((ISupportInitialize)grid).EndInit();
				((ISupportInitialize)root).EndInit();
				// Returns the Border root after EndInit has run for presenter, grid and root in
				// that order.
				return root;
			}
		}
    }
}
