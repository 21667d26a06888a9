/*
 * Builds a style collection's contents in code and defines a control template that lays out a
 * check box: a fixed-width box column beside a content column. LoadXaml either hands the instance
 * to a shared configurer delegate or passes it to PopulateXaml with a root service provider. The
 * nested BuildLayout creates the visual tree, registers its named parts in the name scope supplied
 * by the service provider, and binds colours and thicknesses to dynamic resources through
 * BindResource.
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

using Avalonia.Markup.Xaml.XamlIl.Runtime;

using Avalonia.Media;

using Avalonia.Styling;

namespace LSS.GUI
{
  public partial class OldDesignGlobalStyles : Styles
  {
    /// <summary>
    /// Static, so one delegate set here replaces normal population for every instance created
    /// afterwards.
    /// </summary>
    private static Action<object> StyleConfigurer;

    private static void LoadXaml(OldDesignGlobalStyles styles)
    {
      if (StyleConfigurer != null)
      {
        // The return below keeps PopulateXaml from also running after a configurer has handled the
        // instance.
        StyleConfigurer(styles);
        return;
      }
      PopulateXaml(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), styles);
    }

    private class ButtonSpinnerTemplateClosure
    {
      /// <summary>
      /// The service provider may be null, and so may its name scope. Parts are then still built
      /// but not registered, so name lookups on the template won't find them.
      /// </summary>
      public static object BuildLayout(IServiceProvider serviceProvider)
      {
        INameScope nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;

        Grid rootGrid = new Grid();
        rootGrid.Name = "RootGrid";
        nameScope?.Register("RootGrid", rootGrid);
        // Column 0 is a fixed 20 pixels for the check box; column 1 takes whatever width remains.
        ColumnDefinitions columns = new ColumnDefinitions();
        columns.Capacity = 2;
        columns.Add(new ColumnDefinition(new GridLength(20d, GridUnitType.Pixel)));
        columns.Add(new ColumnDefinition(new GridLength(1d, GridUnitType.Star)));
        rootGrid.ColumnDefinitions = columns;

        Border partBorder = new Border();
        rootGrid.Children.Add(partBorder);
        partBorder.Name = "PART_Border";
        nameScope?.Register("PART_Border", partBorder);
        // Spanning both columns lets this border sit behind the box and the content together.
        partBorder.SetValue(Grid.ColumnSpanProperty, 2, BindingPriority.Template);

        Grid checkGrid = new Grid();
        rootGrid.Children.Add(checkGrid);
        // No column is set, so this grid stays in column 0: 20 pixels wide and 32 high.
        checkGrid.SetValue(Layoutable.HeightProperty, 32d, BindingPriority.Template);

        Border normalRectangle = new Border();
        checkGrid.Children.Add(normalRectangle);
        normalRectangle.Name = "NormalRectangle";
        nameScope?.Register("NormalRectangle", normalRectangle);
        BindResource(normalRectangle, Border.BackgroundProperty, "CheckBoxCheckBackgroundFillUnchecked");
        BindResource(normalRectangle, Border.BorderThicknessProperty, "CheckBoxBorderThemeThickness");
        normalRectangle.SetValue(Layoutable.UseLayoutRoundingProperty, false, BindingPriority.Template);

        Viewbox viewbox = new Viewbox();
        checkGrid.Children.Add(viewbox);
        viewbox.SetValue(Layoutable.UseLayoutRoundingProperty, false, BindingPriority.Template);

        Panel glyphPanel = new Panel();
        viewbox.Child = glyphPanel;

        // A fixed 16 by 16 panel gives the Viewbox a constant extent, so the glyph scales against
        // that square rather than against its own path bounds.
        Panel sizePanel = new Panel();
        glyphPanel.Children.Add(sizePanel);
        sizePanel.SetValue(Layoutable.HeightProperty, 16d, BindingPriority.Template);
        sizePanel.SetValue(Layoutable.WidthProperty, 16d, BindingPriority.Template);

        Path checkGlyph = new Path();
        glyphPanel.Children.Add(checkGlyph);
        checkGlyph.Name = "CheckGlyph";
        nameScope?.Register("CheckGlyph", checkGlyph);
        // Opacity 0 keeps the glyph invisible until a style or state raises it; its fill starts
        // from the unchecked resource.
        checkGlyph.SetValue(Visual.OpacityProperty, 0d, BindingPriority.Template);
        BindResource(checkGlyph, Shape.FillProperty, "CheckBoxCheckGlyphForegroundUnchecked");
        checkGlyph.SetValue(Shape.StretchProperty, Stretch.Uniform, BindingPriority.Template);
        checkGlyph.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        checkGlyph.SetValue(Visual.FlowDirectionProperty, FlowDirection.LeftToRight, BindingPriority.Template);

        ContentPresenter contentPresenter = new ContentPresenter();
        rootGrid.Children.Add(contentPresenter);
        contentPresenter.Name = "PART_ContentPresenter";
        nameScope?.Register("PART_ContentPresenter", contentPresenter);
        contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        BindingHelpers.SetPresenterContentBinding(contentPresenter, BindingPriority.Template, new TemplateBinding(ContentControl.ContentProperty));
        contentPresenter.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
        contentPresenter.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        contentPresenter.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true, BindingPriority.Template);
        contentPresenter.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
        contentPresenter.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
        contentPresenter.SetValue(ContentPresenter.TextWrappingProperty, TextWrapping.Wrap, BindingPriority.Template);
        // Column 1 is the star column, so the content gets the width left after the 20-pixel box.
        contentPresenter.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);

        return rootGrid;
      }

      /// <summary>
      /// A dynamic resource binding is used, so the property follows the resource if its value
      /// changes later, for example on a theme switch.
      /// </summary>
      private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
      {
        target.Bind(property, new DynamicResourceExtension(resourceKey));
      }
    }
  }
}
