/*
 * Builds two parts of the channel list's view in code: a vertically wrapping items panel and a
 * color swatch Border that shows each item's ViewColor. Build_3 and Build_4 return these through
 * the service-provider factory signature but never use the provider.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using NP.Utilities;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Timers;

namespace LSS.GUI.Mapping;

public partial class ArtNetMappingUC : DockWidget
{
    private static partial class MappingViewBuilder
    {
        // The names BuildMappingLayout (DALDAREL ArtNetMappingUC.2.axaml.cs) gives the channel
        // list's items panel and item template.
        private static object Build_3(System.IServiceProvider serviceProvider) => BuildItemsPanel();
        private static object Build_4(System.IServiceProvider serviceProvider) => BuildColorSwatch();

        public static WrapPanel BuildItemsPanel()
        {
            // The brush's alpha byte is zero, so it is fully transparent. Unlike a null
            // background, it still lets the panel's empty area receive pointer input.
            return new WrapPanel
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(0, 0, 0, 0),
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
            };
        }

        public static Border BuildColorSwatch()
        {
            var border = new Border();
            // Column 0 only takes effect when the border's parent is a Grid.
            Grid.SetColumn(border, 0);
            border.Classes.Add("colorRGB");
            // The path resolves against the swatch's DataContext, so each item's own ViewColor
            // fills its swatch.
            border.Bind(Border.BackgroundProperty, new Binding("ViewColor"));
            return border;
        }
    }
}
