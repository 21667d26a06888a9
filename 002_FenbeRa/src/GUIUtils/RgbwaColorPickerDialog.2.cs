/*
 * Builds one clickable palette swatch for the RGBWA color picker dialog, taking the owning dialog
 * from the service provider's root object. The button's styling classes, colors and command
 * parameter come from its data item, while its command comes from the enclosing window. The swatch
 * face is split into a wide main color and a narrow side strip.
 */
#pragma warning disable CS8618
#pragma warning disable CS0169
#pragma warning disable CS0414
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Metadata;
using Avalonia.Animation.Animators;
using Avalonia.Styling;

namespace FenbeRa.GUIUtils;
public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
{
    private partial class XamlClosure_3
    {
        public static object Build_11(IServiceProvider serviceProvider)
        {
            var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!;
            // The cast assumes the root object is this dialog type; the dialog instance is only
            // needed to attach its double-tap handler below.
            var dialog = (RgbwaColorPickerDialog)rootProvider.RootObject;

            var patch = new Button();
            patch.Classes.Add("palette");
            // The "light" and "dark" classes switch on and off with entries 0 and 1 of the data
            // item's indexer, so styles can react to them.
            patch.BindClass("light", new Binding("[0]"), null);
            patch.BindClass("dark", new Binding("[1]"), null);
            patch.Margin = new Thickness(2, 2, 2, 2);
            patch.Padding = new Thickness(0, 0, 0, 0);
            patch.Width = 22;
            patch.Height = 19;
            patch.BorderThickness = new Thickness(1, 1, 1, 1);
            patch.BorderBrush = new ImmutableSolidColorBrush(Color.FromArgb(255, 68, 68, 68));
            patch.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            patch.VerticalContentAlignment = VerticalAlignment.Stretch;
            // The command lives on the window rather than on the data item, so the binding
            // searches up the tree for the first ancestor Window.
            patch.Bind(Button.CommandProperty, new Binding("SelectColorCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(Window)
                }
            });
            patch.Bind(Button.CommandParameterProperty, new Binding("Name"));
            // Double-tap is routed to the dialog's own handler, separately from the click command.
            patch.AddHandler(InputElement.DoubleTappedEvent, dialog.PalettePatch_DoubleTapped);

            var grid = new Grid();
            patch.Content = grid;
            // Example: width 22 minus the 1-pixel borders leaves 20, the fixed column takes 4, and
            // the star column gets 16, of which 15 show after the main part's 1-pixel right
            // margin.
            grid.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(4, GridUnitType.Pixel)
            };

            var mainPart = new Border();
            grid.Children.Add(mainPart);
            Grid.SetColumn(mainPart, 0);
            mainPart.Margin = new Thickness(0, 0, 1, 0);
            // A mutable brush is used so its Color can follow the binding to R1Color.
            var mainBrush = new SolidColorBrush();
            mainBrush.Bind(SolidColorBrush.ColorProperty, new Binding("R1Color"));
            mainPart.Background = mainBrush;

            var sidePart = new Border();
            grid.Children.Add(sidePart);
            Grid.SetColumn(sidePart, 1);
            var sideBrush = new SolidColorBrush();
            sideBrush.Bind(SolidColorBrush.ColorProperty, new Binding("R2Color"));
            sidePart.Background = sideBrush;

            return patch;
        }
    }
}
