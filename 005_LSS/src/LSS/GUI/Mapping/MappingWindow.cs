/*
 * Builds, in code, the visual tree for one row of the mapping window's list: a fixed 22-pixel grid
 * with an icon, a title and a small delete button. The row's controls bind to Icon, Title and
 * CanRemove on whatever data context the row receives. The owning window is taken from the service
 * provider's root object so that the delete button's clicks reach that window's handler.
 */
using SkiaSharp;

namespace LSS.GUI.Mapping;

using System;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.Layout;
using global::Avalonia.Markup.Xaml;
using global::Avalonia.Media;

public partial class MappingWindow : LSSWindow
{
	private partial class WindowContentBuilder
	{
		public static object BuildContent(IServiceProvider serviceProvider)
		{
			// The cast assumes the root object is a MappingWindow; any other root makes it throw
			// before anything is built.
			var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider))!;
			var owner = (MappingWindow)rootProvider.RootObject;

			// Equal Height, MinHeight and MaxHeight pin the row at 22 pixels; only the middle
			// 22-pixel row holds content, between two zero-height rows.
			var itemGrid = new Grid
			{
				Height = 22.0,
				MinHeight = 22.0,
				MaxHeight = 22.0,
				RowDefinitions = new RowDefinitions
				{
					new RowDefinition(new GridLength(0.0, GridUnitType.Pixel)),
					new RowDefinition(new GridLength(22.0, GridUnitType.Pixel)),
					new RowDefinition(new GridLength(0.0, GridUnitType.Pixel)),
				},
			};
			itemGrid.Classes.Add("listItem");

			// The auto columns size to the 16-pixel icon plus 3-pixel margins and the 22-pixel
			// button panel, and the star column gives the title all remaining width.
			var contentGrid = new Grid
			{
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				Height = 22.0,
				ColumnDefinitions = new ColumnDefinitions
				{
					new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
					new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
					new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
				},
			};
			Grid.SetRow(contentGrid, 1);
			itemGrid.Children.Add(contentGrid);

			var iconBorder = new Border
			{
				Margin = new Thickness(3.0, 3.0, 3.0, 3.0),
				Width = 16.0,
				Height = 16.0,
			};
			Grid.SetColumn(iconBorder, 0);
			contentGrid.Children.Add(iconBorder);

			var iconImage = new Image
			{
				Width = 16.0,
				Height = 16.0,
			};
			// Binding paths resolve against the row's data context at run time, not against the
			// window.
			iconImage.Bind(Image.SourceProperty, new Binding("Icon"));
			iconBorder.Child = iconImage;

			var titleLabel = new Label
			{
				Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
				Height = 22.0,
				FontSize = 11.0,
				FontWeight = FontWeight.Normal,
				VerticalAlignment = VerticalAlignment.Center,
			};
			Grid.SetColumn(titleLabel, 1);
			titleLabel.Bind(ContentControl.ContentProperty, new Binding("Title"));
			contentGrid.Children.Add(titleLabel);

			var buttonPanel = new Panel
			{
				Width = 22.0,
				Height = 22.0,
				HorizontalAlignment = HorizontalAlignment.Right,
			};
			Grid.SetColumn(buttonPanel, 2);
			contentGrid.Children.Add(buttonPanel);

			var deleteButton = new Button
			{
				Margin = new Thickness(2.0, 2.0, 2.0, 2.0),
				MinWidth = 18.0,
				MaxWidth = 18.0,
				MinHeight = 18.0,
				MaxHeight = 18.0,
				BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0),
				CornerRadius = new CornerRadius(0.0, 0.0, 0.0, 0.0),
			};
			// CanRemove drives both enabled state and visibility, so a row that cannot be removed
			// shows no button at all.
			deleteButton.Bind(InputElement.IsEnabledProperty, new Binding("CanRemove"));
			deleteButton.Bind(Visual.IsVisibleProperty, new Binding("CanRemove"));
			deleteButton.AddHandler(Button.ClickEvent, new EventHandler<RoutedEventArgs>(owner.deleteGridButton_OnRemove));
			buttonPanel.Children.Add(deleteButton);

			var deleteImage = new Image
			{
				Margin = new Thickness(3.0, 3.0, 3.0, 3.0),
				Width = 12.0,
				Height = 12.0,
			};
			deleteImage.Classes.Add("deleteIconStyle");
			Grid.SetColumn(deleteImage, 0);
			deleteButton.Content = deleteImage;

			// Only the outer grid is returned; every other control is reached through its
			// children.
			return itemGrid;
		}
	}
}
