/*
 * Builds part of a control template in code and loads the matching styles markup.
 * BuildBorderContent makes a bordered horizontal row holding a 16 by 16 indicator grid and a
 * content presenter. Brushes come from static resources that LookupResource resolves through the
 * service provider it is given. CreateIndicator makes each ellipse in the grid, and each ellipse
 * shows or hides by binding to a property path on the templated parent.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace LSS.GUI;

public partial class OldDesignGlobalStyles : Styles
{
    public OldDesignGlobalStyles()
    {
        // Fills this Styles collection from its paired markup. It runs in the constructor so the
        // styles exist before the instance is used.
        AvaloniaXamlLoader.Load(this);
    }

    private partial class ButtonSpinnerTemplateClosure
    {
        /// <summary>
        /// The result is the template's root, and the border's background follows the templated
        /// control's Background.
        /// </summary>
        public static object BuildBorderContent(IServiceProvider serviceProvider)
        {
            var border = new Border();
            border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            border.SetValue(Layoutable.MinWidthProperty, 120d, BindingPriority.Template);

            var panel = new StackPanel();
            border.Child = panel;
            // Template priority marks these values as coming from the template rather than as
            // local values.
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            panel.SetValue(StackPanel.SpacingProperty, 4d, BindingPriority.Template);
            panel.SetValue(Layoutable.MarginProperty, new Thickness(5, 0, 5, 0), BindingPriority.Template);
            panel.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

            var indicatorGrid = new Grid();
            panel.Children.Add(indicatorGrid);
            // The fixed square makes all five ellipses overlap in one cell. Later children draw
            // above earlier ones, so the small dots sit on top of the rings.
            indicatorGrid.SetValue(Layoutable.WidthProperty, 16d, BindingPriority.Template);
            indicatorGrid.SetValue(Layoutable.HeightProperty, 16d, BindingPriority.Template);

            indicatorGrid.Children.Add(CreateIndicator(16d,
                LookupResource(serviceProvider, "ControlBorderColor"),
                new ImmutableSolidColorBrush(0x00FFFFFFu),
                "IsUnchecked"));
            indicatorGrid.Children.Add(CreateIndicator(16d,
                LookupResource(serviceProvider, "HighlightedColor2"),
                LookupResource(serviceProvider, "SelectedColor"),
                "IsChecked"));
            indicatorGrid.Children.Add(CreateIndicator(16d,
                LookupResource(serviceProvider, "HighlightedColor2"),
                LookupResource(serviceProvider, "SelectedColor"),
                "IsPointerOver"));
            // With no stroke this is a solid 10 pixel dot centred in the 16 pixel cell, which
            // leaves a 3 pixel gap on each side, (16 - 10) / 2.
            indicatorGrid.Children.Add(CreateIndicator(10d,
                null,
                LookupResource(serviceProvider, "HighlightedColor2"),
                "IsChecked"));
            indicatorGrid.Children.Add(CreateIndicator(10d,
                null,
                LookupResource(serviceProvider, "HighlightedColor2"),
                "IsPointerOver"));

            // Spacing of 4 plus this left margin of 4 puts 8 pixels between the indicator and the
            // content.
            var presenter = new ContentPresenter();
            panel.Children.Add(presenter);
            presenter.SetValue(Layoutable.MarginProperty, new Thickness(4, 0, 0, 0), BindingPriority.Template);
            presenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            presenter.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
            presenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true, BindingPriority.Template);
            presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));

            return border;
        }

        private static object? LookupResource(IServiceProvider serviceProvider, string key)
        {
            // The resource is looked up once, when the tree is built, and the result may be null.
            return new StaticResourceExtension(key).ProvideValue(serviceProvider);
        }

        private static Ellipse CreateIndicator(double size, object? stroke, object? fill, string visibilityPath)
        {
            var ellipse = new Ellipse();
            ellipse.SetValue(Layoutable.WidthProperty, size, BindingPriority.Template);
            ellipse.SetValue(Layoutable.HeightProperty, size, BindingPriority.Template);
            // A null stroke leaves both stroke and thickness unset, so only the fill is drawn.
            if (stroke != null)
            {
                ellipse.SetValue(Shape.StrokeProperty, stroke, BindingPriority.Template);
                ellipse.SetValue(Shape.StrokeThicknessProperty, 1d, BindingPriority.Template);
            }
            ellipse.SetValue(Shape.FillProperty, fill, BindingPriority.Template);
            // A binding relative to the templated parent lets the same tree respond to the state
            // of whichever control uses the template.
            ellipse.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            });
            ellipse.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            ellipse.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            return ellipse;
        }
    }
}
