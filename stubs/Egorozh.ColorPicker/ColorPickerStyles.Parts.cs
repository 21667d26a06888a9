// Stand-in for the parts of the picker's compiled styles that the first commit's code
// (001_CompiledAvaloniaXaml) calls but does not hold: its context factory, the palette's resources, the
// mode list's style and the templates it builds lazily (icons, items panel, palette and swatch looks).
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Solrazo.ColorPicker;

namespace CompiledAvaloniaXaml
{
    public partial class ColorPickerStyles
    {
        private const string BaseUri = "avares://Solrazo.ColorPicker/ColorPicker/Themes/Controls/Fluent/ColorPalette.axaml";

        private static XamlIlContext.Context<Styles> CreateContext(IServiceProvider serviceProvider) =>
            new XamlIlContext.Context<Styles>(serviceProvider, new object[] { SingletonServices.Singleton }, BaseUri);

        /// <summary>The palette's resources: the shapes of its load and save icons.</summary>
        private static object fc(IServiceProvider serviceProvider) => new ResourceDictionary
        {
            ["ColorPaletteLoadIcon"] = Geometry.Parse("M2,4 L6,4 L8,6 L14,6 L14,13 L2,13 Z"),
            ["ColorPaletteSaveIcon"] = Geometry.Parse("M2,2 L12,2 L14,4 L14,14 L2,14 Z M4,2 L4,6 L11,6 L11,2")
        };

        /// <summary>The style of the RGB/HSV mode list: its items side by side.</summary>
        private static object fa(IServiceProvider serviceProvider)
        {
            var style = new Style(x => x.OfType<ListBox>());
            style.Add(new Setter(ItemsControl.ItemsPanelProperty,
                new FuncTemplate<Panel>(() => new StackPanel { Orientation = Orientation.Horizontal })));
            return style;
        }

        private static class PaletteTemplateClosure
        {
            private static Control Icon(string key) => new Path
            {
                Width = 14,
                Height = 14,
                Stretch = Stretch.Uniform,
                Stroke = Brushes.Gray,
                StrokeThickness = 1,
                [!Path.DataProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(key)
            };

            /// <summary>The load-palette icon.</summary>
            public static object Build_1(IServiceProvider serviceProvider) => Icon("ColorPaletteLoadIcon");

            /// <summary>The save-palette icon.</summary>
            public static object Build_2(IServiceProvider serviceProvider) => Icon("ColorPaletteSaveIcon");

            /// <summary>The palette's items panel: swatches in rows.</summary>
            public static object Build_3(IServiceProvider serviceProvider) => new WrapPanel { Orientation = Orientation.Horizontal };

            /// <summary>The palette's look: a border around a scrolling list of swatches.</summary>
            public static object Build_4(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);
                var items = new ItemsPresenter
                {
                    Name = "PART_ItemsPresenter",
                    [!ItemsPresenter.ItemsPanelProperty] = new TemplateBinding(ItemsControl.ItemsPanelProperty)
                };
                context.AvaloniaNameScope.Register(items.Name, items);
                var scroll = new ScrollViewer
                {
                    Name = "PART_ScrollViewer",
                    Content = items,
                    [!ScrollViewer.HorizontalScrollBarVisibilityProperty] = new TemplateBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty),
                    [!ScrollViewer.VerticalScrollBarVisibilityProperty] = new TemplateBinding(ScrollViewer.VerticalScrollBarVisibilityProperty)
                };
                context.AvaloniaNameScope.Register(scroll.Name, scroll);
                return new Border
                {
                    [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
                    [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
                    [!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
                    Child = scroll
                };
            }

            /// <summary>A swatch's look: a border filled with its colour.</summary>
            public static object Build_5(IServiceProvider serviceProvider) => new Border
            {
                [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
                [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
                [!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
                [!Decorator.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty)
            };

            /// <summary>The look of the "Add" swatch: a border with a plus sign.</summary>
            public static object Build_6(IServiceProvider serviceProvider) => new Border
            {
                [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
                [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
                [!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
                [!Decorator.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
                Child = new Path
                {
                    Data = Geometry.Parse("M4,0 L4,8 M0,4 L8,4"),
                    Stretch = Stretch.Uniform,
                    Stroke = Brushes.Gray,
                    StrokeThickness = 1
                }
            };
        }
    }
}
