/*
 * Builds Avalonia control templates in code for a text box and for content controls, plus an
 * eight-column swatch panel, by creating the visual tree directly instead of loading markup. Each
 * builder creates nested borders and a presenter, registers the named parts in the given name
 * scope, and wires their properties to the templated parent through TemplateBinding via
 * BindTemplate. BuildPresenterBorder is shared by the two content-presenter templates, which
 * differ only in whether Content is bound.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace FenbeRa.GUIUtils;

public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
{

	/// <summary>
	/// Each pair template-binds a TextPresenter property to the matching TextBox property; the last
	/// two map the box's content alignment onto the presenter's own layout alignment, which places
	/// the presenter inside the grid.
	/// </summary>
	private static readonly (AvaloniaProperty Target, AvaloniaProperty Source)[] TextPresenterTemplateBindings =
	{
		(TextPresenter.CaretIndexProperty, TextBox.CaretIndexProperty),
		(TextPresenter.SelectionStartProperty, TextBox.SelectionStartProperty),
		(TextPresenter.SelectionEndProperty, TextBox.SelectionEndProperty),
		(TextPresenter.TextAlignmentProperty, TextBox.TextAlignmentProperty),
		(TextPresenter.TextWrappingProperty, TextBox.TextWrappingProperty),
		(TextPresenter.LineHeightProperty, TextBox.LineHeightProperty),
		(TextPresenter.LetterSpacingProperty, TextBox.LetterSpacingProperty),
		(TextPresenter.PasswordCharProperty, TextBox.PasswordCharProperty),
		(TextPresenter.RevealPasswordProperty, TextBox.RevealPasswordProperty),
		(TextPresenter.SelectionBrushProperty, TextBox.SelectionBrushProperty),
		(TextPresenter.SelectionForegroundBrushProperty, TextBox.SelectionForegroundBrushProperty),
		(TextPresenter.CaretBrushProperty, TextBox.CaretBrushProperty),
		(Layoutable.HorizontalAlignmentProperty, TextBox.HorizontalContentAlignmentProperty),
		(Layoutable.VerticalAlignmentProperty, TextBox.VerticalContentAlignmentProperty),
	};

	/// <summary>
	/// TemplateBinding reads the source property from the control the template is applied to;
	/// Default mode leaves the direction to the target property's own default.
	/// </summary>
	private static void BindTemplate(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty source, BindingMode mode = BindingMode.Default)
	{
		IBinding binding = new TemplateBinding(source) { Mode = mode };
		target.Bind(property, binding);
	}

	private static Control BuildTextBoxTemplate(TemplatedControl parent, INameScope scope)
	{
		var outerBorder = new Border();
		// The outer background comes from a resource looked up from the parent, set at Template
		// priority so higher-priority values can replace it; if the lookup is not a brush, the
		// cast yields null.
		outerBorder.SetValue(Border.BackgroundProperty, parent.FindResource(StringTable.Get(-1032104781)) as IBrush, BindingPriority.Template);
		BindTemplate(outerBorder, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
		BindTemplate(outerBorder, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);

		var innerBorder = new Border { Name = StringTable.Get(-1032104821) };
		outerBorder.Child = innerBorder;
		// The registered name matches the Name given above, so lookups by name in the scope find
		// this border.
		scope.Register(StringTable.Get(-1032104821), innerBorder);
		BindTemplate(innerBorder, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
		BindTemplate(innerBorder, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
		BindTemplate(innerBorder, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);

		var grid = new Grid();
		innerBorder.Child = grid;

		var presenter = new TextPresenter { Name = StringTable.Get(-1032104807) };
		grid.Children.Add(presenter);
		scope.Register(StringTable.Get(-1032104807), presenter);
		BindTemplate(presenter, Layoutable.MarginProperty, TemplatedControl.PaddingProperty);
		// Alpha byte is zero, so the presenter paints nothing and the inner border's background
		// shows through.
		presenter.SetValue(TextPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu), BindingPriority.Template);
		// TwoWay so text typed into the presenter flows back to TextBox.Text; the table bindings
		// below keep their default mode.
		BindTemplate(presenter, TextPresenter.TextProperty, TextBox.TextProperty, BindingMode.TwoWay);
		foreach (var (target, source) in TextPresenterTemplateBindings)
		{
			BindTemplate(presenter, target, source);
		}

		// The outer border is the template root; the presenter sits two levels below it.
		return outerBorder;
	}

	/// <summary>
	/// Only the border is registered in the scope; the presenter is returned through the out
	/// parameter so each caller adds its own bindings.
	/// </summary>
	private static Border BuildPresenterBorder(INameScope scope, out ContentPresenter presenter)
	{
		var border = new Border { Name = StringTable.Get(-1032104720) };
		scope.Register(StringTable.Get(-1032104720), border);
		BindTemplate(border, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
		BindTemplate(border, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
		BindTemplate(border, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
		BindTemplate(border, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);

		presenter = new ContentPresenter();
		border.Child = presenter;
		return border;
	}

	private static Control BuildAlignedPresenterTemplate(TemplatedControl parent, INameScope scope)
	{
		var border = BuildPresenterBorder(scope, out var presenter);
		// Content is not bound here, so this presenter shows content only if it is supplied some
		// other way.
		BindTemplate(presenter, Layoutable.HorizontalAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
		BindTemplate(presenter, Layoutable.VerticalAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);
		return border;
	}

	private static Control BuildContentPresenterTemplate(TemplatedControl parent, INameScope scope)
	{
		var border = BuildPresenterBorder(scope, out var presenter);
		// Binding Content makes the presenter display whatever the templated ContentControl holds.
		BindTemplate(presenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
		BindTemplate(presenter, Layoutable.HorizontalAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
		BindTemplate(presenter, Layoutable.VerticalAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);
		return border;
	}

	private static Panel BuildSwatchPanel()
	{
		var panel = new UniformGrid();
		// With only Columns set, UniformGrid derives the row count from the child count, for
		// example 20 swatches give 3 rows.
		panel.SetValue(UniformGrid.ColumnsProperty, 8, BindingPriority.Template);
		return panel;
	}
}
