/*
 * Builds, in code, the visual tree for one entry of the example list, as a template factory in the
 * nested ExampleItemTemplates class of ExampleUC. It finds the owning ExampleUC through the XAML
 * service provider and wires the row's edit and delete buttons to that control's click handlers.
 * Each entry nests a padded grid around a bordered row holding a round icon, a description label
 * bound to the item's Description, and the two buttons, whose CommandParameter carries the item
 * itself.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Interactivity;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using ReactiveUI;
using LSS.GUI;
using LSS;
using Avalonia.VisualTree;
using System.Net.Http;
using Avalonia.Media;
using Melanchall.DryWetMidi.Multimedia;
using Melanchall.DryWetMidi.Core;
using LSS.DevExamples;
using Avalonia.Controls.Primitives;
using Avalonia.Media.Immutable;
using Avalonia.Data;
using Avalonia.Layout;

namespace LSS.DevExamples.GUI.Examples;

public partial class ExampleUC : DockWidget
{
    private partial class ExampleItemTemplates
    {
        public static object BuildView2(IServiceProvider serviceProvider)
        {
            // The provider must supply an IRootObjectProvider whose root is an ExampleUC; a
            // missing service gives a null reference when RootObject is read, and any other root
            // type throws an InvalidCastException.
            var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
            var owner = (ExampleUC)rootProvider.RootObject;

            // Three columns: the auto-sized outer ones stay empty here and the star column holds
            // the content. The background has zero alpha, so it is invisible but not null, which
            // keeps empty parts of the entry hit-testable.
            var itemGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto)
                },
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
            };
            itemGrid.Classes.Add("exampleListBoxItem");

            // Rows 0 and 2 take spacer panels and row 1 the bordered row, so the vertical padding
            // comes from the subTopMargin and subBottomMargin styles.
            var contentGrid = new Grid
            {
                RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                }
            };
            Grid.SetColumn(contentGrid, 1);
            itemGrid.Children.Add(contentGrid);

            var topMargin = new Panel();
            Grid.SetRow(topMargin, 0);
            topMargin.Classes.Add("subTopMargin");
            contentGrid.Children.Add(topMargin);

            var itemBorder = new Border();
            Grid.SetRow(itemBorder, 1);
            itemBorder.Classes.Add("subItemBorder");
            contentGrid.Children.Add(itemBorder);

            // Columns: 0 icon, 1 label, 2 a star column left empty to push the buttons right, 3
            // edit, 4 delete.
            var rowGrid = new Grid
            {
                Margin = new Thickness(0),
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            Grid.SetRow(rowGrid, 1);
            itemBorder.Child = rowGrid;

            // An 18×18 border with corner radius 9 is a circle, and ClipToBounds trims the 14×14
            // image to that shape.
            var iconBorder = new Border
            {
                Margin = new Thickness(3),
                Width = 18,
                Height = 18,
                Background = new ImmutableSolidColorBrush(0x88000000u),
                CornerRadius = new CornerRadius(9),
                ClipToBounds = true
            };
            Grid.SetColumn(iconBorder, 0);
            rowGrid.Children.Add(iconBorder);

            // Each call opens the asset stream and decodes a new Bitmap for this entry.
            var icon = new Image
            {
                Width = 14,
                Height = 14,
                Source = new Bitmap(AssetLoader.Open(new Uri("avares://WELSAVIK/Assets/Mapping/digitalIcon.png")))
            };
            iconBorder.Child = icon;

            var descriptionLabel = new Label
            {
                Margin = new Thickness(0),
                Height = 24,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(descriptionLabel, 1);
            descriptionLabel.Classes.Add("subItemLabel");
            // The binding has no explicit source, so it reads Description from the DataContext the
            // list gives this entry.
            descriptionLabel.Bind(ContentControl.ContentProperty, new Binding("Description"));
            rowGrid.Children.Add(descriptionLabel);

            var editButton = new Button
            {
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                CornerRadius = new CornerRadius(0),
                Content = new Image()
            };
            Grid.SetColumn(editButton, 3);
            editButton.Classes.Add("edit");
            // Registering with Direct and Bubble routing lets the owner's handler run for the
            // button's click.
            editButton.AddHandler(Button.ClickEvent,
                new EventHandler<RoutedEventArgs>(owner.editGroupObjectTextButton_OnClick),
                RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // A Binding with no path resolves to the DataContext itself, so the parameter is the
            // whole item shown by this entry.
            editButton.Bind(Button.CommandParameterProperty, new Binding());
            rowGrid.Children.Add(editButton);

            var deleteButton = new Button
            {
                BorderThickness = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                CornerRadius = new CornerRadius(0),
                Content = new Image()
            };
            Grid.SetColumn(deleteButton, 4);
            deleteButton.Classes.Add("delete");
            deleteButton.AddHandler(Button.ClickEvent,
                new EventHandler<RoutedEventArgs>(owner.removeGroupObjectButton_OnClick),
                RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // Same whole-item parameter as the edit button, so the delete handler receives the
            // entry being removed.
            deleteButton.Bind(Button.CommandParameterProperty, new Binding());
            rowGrid.Children.Add(deleteButton);

            var bottomMargin = new Panel();
            Grid.SetRow(bottomMargin, 2);
            bottomMargin.Classes.Add("subBottomMargin");
            contentGrid.Children.Add(bottomMargin);

            // The outer grid is the template's root and carries the exampleListBoxItem class for
            // styling.
            return itemGrid;
        }
    }
}
