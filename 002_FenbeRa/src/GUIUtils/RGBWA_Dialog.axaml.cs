/*
 * Builds Avalonia control-template visual trees in code, one static Build method per template,
 * each returning the root control that the template should produce. Build_7 nests a Border, a
 * second Border named "Background", a Grid and a TextPresenter wired to a TextBox's properties.
 * Build_8 and Build_9 each produce a "Background" Border around a ContentPresenter. Build_10
 * produces an eight-column UniformGrid. Each builder that names parts creates its own NameScope,
 * and every link to the templated parent goes through the shared BindToTemplate helper.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace FenbeRa.GUIUtils;

public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
{
    private partial class XamlClosure_3
    {
        /// <summary>
        /// Wraps the source property in a TemplateBinding, so the target follows that property on
        /// whichever control the template is applied to. Mode stays Default, meaning the property's
        /// own default binding mode, unless a caller passes another mode.
        /// </summary>
        private static void BindToTemplate(AvaloniaObject target, AvaloniaProperty property, AvaloniaProperty source, BindingMode mode = BindingMode.Default)
        {
            IBinding binding = new TemplateBinding(source) { Mode = mode };
            AvaloniaObjectExtensions.Bind(target, property, binding);
        }

        /// <summary>
        /// Only Build_7 reads A_0: it needs it to resolve the static resource brush, so the
        /// resource must be reachable from the provider that is passed in.
        /// </summary>
        public static object Build_7(IServiceProvider A_0)
        {
            var nameScope = new NameScope();
            var border = new Border();
            // Attaching the scope to the root is what lets lookups on the built template find the
            // parts registered below, such as "PART_EditableText".
            NameScope.SetNameScope(border, nameScope);
            // The outer Border takes its background from a resource, while the inner "Background"
            // Border takes the templated control's Background. A Background set on the control
            // therefore paints inside the resource-brushed frame.
            border.SetValue(Border.BackgroundProperty,
                new StaticResourceExtension("RgbwaPickerBackgroundBrush").ProvideValue(A_0),
                BindingPriority.Template);
            BindToTemplate(border, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
            BindToTemplate(border, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);

            // The outer and inner Borders both bind CornerRadius, so their corners stay matched.
            // Only the outer one gets the control's BorderThickness, and only the inner one gets
            // its BorderBrush.
            var background = new Border { Name = "Background" };
            border.Child = background;
            nameScope.Register("Background", background);
            BindToTemplate(background, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
            BindToTemplate(background, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
            BindToTemplate(background, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);

            var grid = new Grid();
            background.Child = grid;

            var editableText = new TextPresenter { Name = "PART_EditableText" };
            grid.Children.Add(editableText);
            nameScope.Register("PART_EditableText", editableText);
            // The control's Padding becomes the presenter's Margin, which is how text is inset
            // from the border.
            BindToTemplate(editableText, Layoutable.MarginProperty, TemplatedControl.PaddingProperty);
            editableText.SetValue(TextPresenter.BackgroundProperty, new ImmutableSolidColorBrush(16777215u), BindingPriority.Template);
            // This is the only TwoWay binding, so edits made in the presenter flow back into
            // TextBox.Text. Caret and selection bindings keep their default modes.
            BindToTemplate(editableText, TextPresenter.TextProperty, TextBox.TextProperty, BindingMode.TwoWay);
            BindToTemplate(editableText, TextPresenter.CaretIndexProperty, TextBox.CaretIndexProperty);
            BindToTemplate(editableText, TextPresenter.SelectionStartProperty, TextBox.SelectionStartProperty);
            BindToTemplate(editableText, TextPresenter.SelectionEndProperty, TextBox.SelectionEndProperty);
            BindToTemplate(editableText, TextPresenter.TextAlignmentProperty, TextBox.TextAlignmentProperty);
            BindToTemplate(editableText, TextPresenter.TextWrappingProperty, TextBox.TextWrappingProperty);
            BindToTemplate(editableText, TextPresenter.LineHeightProperty, TextBox.LineHeightProperty);
            BindToTemplate(editableText, TextPresenter.LetterSpacingProperty, TextBox.LetterSpacingProperty);
            BindToTemplate(editableText, TextPresenter.PasswordCharProperty, TextBox.PasswordCharProperty);
            BindToTemplate(editableText, TextPresenter.RevealPasswordProperty, TextBox.RevealPasswordProperty);
            BindToTemplate(editableText, TextPresenter.SelectionBrushProperty, TextBox.SelectionBrushProperty);
            BindToTemplate(editableText, TextPresenter.SelectionForegroundBrushProperty, TextBox.SelectionForegroundBrushProperty);
            BindToTemplate(editableText, TextPresenter.CaretBrushProperty, TextBox.CaretBrushProperty);
            // TextBox content alignment drives the presenter's own layout alignment, so the text
            // block itself is placed within the Grid cell.
            BindToTemplate(editableText, Layoutable.HorizontalAlignmentProperty, TextBox.HorizontalContentAlignmentProperty);
            BindToTemplate(editableText, Layoutable.VerticalAlignmentProperty, TextBox.VerticalContentAlignmentProperty);

            return border;
        }

        /// <summary>
        /// Unlike Build_9, this binds no Content to the ContentPresenter, so whatever it shows must
        /// be supplied outside this method.
        /// </summary>
        public static object Build_8(IServiceProvider A_0)
        {
            var nameScope = new NameScope();
            var border = new Border { Name = "Background" };
            NameScope.SetNameScope(border, nameScope);
            nameScope.Register("Background", border);
            BindToTemplate(border, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
            BindToTemplate(border, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
            BindToTemplate(border, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
            BindToTemplate(border, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);

            var contentPresenter = new ContentPresenter();
            border.Child = contentPresenter;
            BindToTemplate(contentPresenter, Layoutable.HorizontalAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
            BindToTemplate(contentPresenter, Layoutable.VerticalAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);

            return border;
        }

        /// <summary>
        /// Same tree as Build_8, with one extra binding that feeds the templated ContentControl's
        /// Content into the presenter.
        /// </summary>
        public static object Build_9(IServiceProvider A_0)
        {
            var nameScope = new NameScope();
            var border = new Border { Name = "Background" };
            NameScope.SetNameScope(border, nameScope);
            nameScope.Register("Background", border);
            BindToTemplate(border, Border.BackgroundProperty, TemplatedControl.BackgroundProperty);
            BindToTemplate(border, Border.BorderBrushProperty, TemplatedControl.BorderBrushProperty);
            BindToTemplate(border, Border.BorderThicknessProperty, TemplatedControl.BorderThicknessProperty);
            BindToTemplate(border, Border.CornerRadiusProperty, TemplatedControl.CornerRadiusProperty);

            var contentPresenter = new ContentPresenter();
            border.Child = contentPresenter;
            BindToTemplate(contentPresenter, ContentPresenter.ContentProperty, ContentControl.ContentProperty);
            BindToTemplate(contentPresenter, Layoutable.HorizontalAlignmentProperty, ContentControl.HorizontalContentAlignmentProperty);
            BindToTemplate(contentPresenter, Layoutable.VerticalAlignmentProperty, ContentControl.VerticalContentAlignmentProperty);

            return border;
        }

        /// <summary>
        /// No name scope is made because nothing here is named. With eight columns, children fill
        /// row by row; for example, 20 children give three rows holding 8, 8 and 4.
        /// </summary>
        public static object Build_10(IServiceProvider A_0)
        {
            var uniformGrid = new UniformGrid();
            uniformGrid.SetValue(UniformGrid.ColumnsProperty, 8, BindingPriority.Template);
            return uniformGrid;
        }
    }
}
