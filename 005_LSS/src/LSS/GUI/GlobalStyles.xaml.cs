/*
 * Builds in code a templated control's visual tree: a padded, transparent Border holding a
 * two-column Grid whose first column shows the templated parent's Header through a
 * ContentPresenter. Each element is opened with BeginInit, set up and attached, then closed with
 * EndInit innermost first, and the Border is returned as the template root.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.VisualTree;
using ReactiveUI;
using System;

namespace LSS.GUI;

public partial class OldDesignGlobalStyles : Styles
{
	private class ButtonSpinnerTemplateClosure
	{
		public static object BuildItemTemplate(IServiceProvider serviceProvider)
		{
			XamlRuntime.XamlContext<OldDesignGlobalStyles> context = CreateContext(serviceProvider);
			var border = new Border();
			context.IntermediateRoot = border;
			border.BeginInit();
			border.Classes.Add("item");
			border.SetValue<IBrush>(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
			// Padding follows the templated parent's Padding, so changing it on the control
			// changes the inset around the grid.
			border.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty).ProvideValue(), null);

			var grid = new Grid();
			grid.BeginInit();
			border.Child = grid;

			var contentColumn = new ColumnDefinition();
			// A star width lets column 0 take all space left after the Auto column, which sizes to
			// its content.
			contentColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(1d, GridUnitType.Star), BindingPriority.Template);
			grid.ColumnDefinitions.Add(contentColumn);

			var extraColumn = new ColumnDefinition();
			extraColumn.SetValue(ColumnDefinition.WidthProperty, new GridLength(0d, GridUnitType.Auto), BindingPriority.Template);
			grid.ColumnDefinitions.Add(extraColumn);

			var presenter = new ContentPresenter();
			presenter.BeginInit();
			grid.Children.Add(presenter);
			presenter.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
			// The presenter's content tracks the templated parent's Header property at Template
			// priority.
			BindingHelpers.SetPresenterContentBinding(presenter, BindingPriority.Template, new TemplateBinding(HeaderedSelectingItemsControl.HeaderProperty).ProvideValue());
			presenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
			presenter.SetValue(Layoutable.MarginProperty, new Thickness(4d, 2d, 4d, 2d), BindingPriority.Template);
			presenter.EndInit();

			// Closing the Grid before the Border means each EndInit runs only after its children
			// are finished.
			grid.EndInit();
			border.EndInit();
			return border;
		}
	}
}
