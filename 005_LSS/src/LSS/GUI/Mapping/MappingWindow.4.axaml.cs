/*
 * Builds in code the visual tree for one 22-pixel list row and returns its outer grid. The icon
 * and title are bound to the item's Icon and Title, and a small delete button is bound to
 * CanRemove. The button's clicks go to the owning MappingWindow's deleteGridButton_OnRemove, which
 * is found through the service provider's root object.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using LSS.GUI.Controls;
using LSS.GUI.MenuEntries;
using LSS.GUI.MidiPlayerWindow;
using LSS.Helpers.ImageLibrary;
using Avalonia.Markup.Xaml;
using Avalonia;
using Avalonia.Controls.Selection;
using System;
using LSS.ProjectIO;
using Avalonia.Input;
using Avalonia.Skia;
using Avalonia.Data;
using Avalonia.Layout;

namespace LSS.GUI.Mapping
{
    public partial class MappingWindow : LSSWindow
    {
        private partial class XamlClosure_31
        {
            public static object BuildListItem(IServiceProvider serviceProvider)
            {
                // The root object must be a MappingWindow, or the cast throws; the window is
                // needed only to reach its remove handler.
                var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!;
                var window = (MappingWindow)rootProvider.RootObject;

                // Equal Height, MinHeight and MaxHeight pin the row at 22 whatever its content.
                // The zero-height first and last rows leave only row 1 to show anything.
                var root = new Grid
                {
                    Height = 22d,
                    MinHeight = 22d,
                    MaxHeight = 22d,
                    RowDefinitions = new RowDefinitions("0,22,0")
                };
                // The listItem class gives styles a hook on each row.
                root.Classes.Add("listItem");

                var row = new Grid
                {
                    Margin = new Thickness(0d),
                    Height = 22d,
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
                };
                Grid.SetRow(row, 1);
                root.Children.Add(row);

                var iconBorder = new Border
                {
                    Margin = new Thickness(3d),
                    Width = 16d,
                    Height = 16d
                };
                Grid.SetColumn(iconBorder, 0);
                row.Children.Add(iconBorder);

                var icon = new Image
                {
                    Width = 16d,
                    Height = 16d
                };
                // The binding has no source, so it resolves against the row's inherited data
                // context, which is the list item.
                icon.Bind(Image.SourceProperty, new Binding("Icon"));
                iconBorder.Child = icon;

                var titleLabel = new Label
                {
                    Margin = new Thickness(0d),
                    Height = 22d,
                    FontSize = 11d,
                    FontWeight = FontWeight.Normal,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(titleLabel, 1);
                row.Children.Add(titleLabel);
                BindingHelpers.BindContent(titleLabel, new Binding("Title"));

                var buttonPanel = new Panel
                {
                    Width = 22d,
                    Height = 22d,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                Grid.SetColumn(buttonPanel, 2);
                row.Children.Add(buttonPanel);

                var deleteButton = new Button
                {
                    Margin = new Thickness(2d),
                    MinWidth = 18d,
                    MaxWidth = 18d,
                    MinHeight = 18d,
                    MaxHeight = 18d,
                    BorderThickness = new Thickness(0d),
                    CornerRadius = new CornerRadius(0d)
                };
                buttonPanel.Children.Add(deleteButton);
                // One CanRemove value drives both bindings, so a non-removable item's button is
                // hidden and also unclickable.
                deleteButton.Bind(InputElement.IsEnabledProperty, new Binding("CanRemove"));
                deleteButton.Bind(Visual.IsVisibleProperty, new Binding("CanRemove"));
                // Direct and Bubble routing both reach the window's handler.
                deleteButton.AddHandler(Button.ClickEvent, window.deleteGridButton_OnRemove, RoutingStrategies.Direct | RoutingStrategies.Bubble);

                var deleteIcon = new Image
                {
                    Margin = new Thickness(3d),
                    Width = 12d,
                    Height = 12d
                };
                // No Source is set here, so the deleteIconStyle class is the only way this method
                // leaves for styles to give the image a picture.
                deleteIcon.Classes.Add("deleteIconStyle");
                Grid.SetColumn(deleteIcon, 0);
                deleteButton.Content = deleteIcon;

                return root;
            }
        }
    }
}
