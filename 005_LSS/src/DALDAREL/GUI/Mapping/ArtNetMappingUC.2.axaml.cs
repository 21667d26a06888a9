/*
 * Builds, in code, the visual tree for one mapping entry in a list, with controls that read their
 * data through bindings to the row's DataContext: Title, StartAdd, EndAdd, IsValid, IsDigital and
 * OutputChannels.Channels. BuildMappingLayout takes the owning ArtNetMappingUC from the service
 * provider's root object, so the edit and delete buttons can call that control's handlers. The
 * small static helpers each return one configured control, which BuildMappingLayout places into
 * grid columns. Each call yields a fresh tree, so every list item gets its own controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.VisualTree;
using System;
using System.Linq;

namespace LSS.GUI.Mapping {
	public partial class ArtNetMappingUC : DockWidget {
		private partial class MappingViewBuilder {
			public static object BuildMappingLayout(IServiceProvider serviceProvider) {
				// The direct cast throws if the provider's root object is not an ArtNetMappingUC,
				// so this layout only works when loaded from that control.
				var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
				var owner = (ArtNetMappingUC)rootProvider.RootObject;

				var root = new Grid {
					ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
					Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
				};
				root.Classes.Add("listBoxItem");

				var content = new Grid {
					RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
				};
				Grid.SetColumn(content, 1);
				root.Children.Add(content);

				var topMargin = new Panel();
				Grid.SetRow(topMargin, 0);
				topMargin.Classes.Add("subTopMargin");
				content.Children.Add(topMargin);

				var itemBorder = new Border();
				Grid.SetRow(itemBorder, 1);
				itemBorder.Classes.Add("subItemBorder");
				// The "invalid" class is present only while IsValid is false, which turns on the
				// reddish style added just below.
				itemBorder.BindClass("invalid", new Binding("!IsValid"), null);
				var invalidStyle = new Style(x => x.OfType<Border>().Class("invalid"));
				invalidStyle.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0xFFAA8080u)));
				// The style sits in this border's own Styles, so it reaches only this border and
				// Borders inside it.
				itemBorder.Styles.Add(invalidStyle);
				content.Children.Add(itemBorder);

				var itemGrid = new Grid {
					Margin = new Thickness(0),
					ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,40,Auto,Auto")
				};
				itemGrid.Classes.Add("subItemGrid");
				Grid.SetRow(itemGrid, 1);
				itemBorder.Child = itemGrid;

				var typeBadge = new Border {
					Margin = new Thickness(3),
					Width = 18,
					Height = 18,
					Background = new ImmutableSolidColorBrush(0x88000000u),
					CornerRadius = new CornerRadius(9),
					ClipToBounds = true
				};
				Grid.SetColumn(typeBadge, 0);
				var typeIcons = new Panel();
				// The two icons share one Panel cell and bind to opposite values of IsDigital, so
				// only one of them shows at a time.
				typeIcons.Children.Add(CreateTypeIcon("!IsDigital", "analogIcon.png"));
				typeIcons.Children.Add(CreateTypeIcon("IsDigital", "digitalIcon.png"));
				typeBadge.Child = typeIcons;
				itemGrid.Children.Add(typeBadge);

				var infoPanel = new StackPanel {
					Orientation = Orientation.Vertical
				};
				Grid.SetColumn(infoPanel, 1);
				var titleLabel = CreateSubItemLabel();
				Grid.SetColumn(titleLabel, 1);
				titleLabel.Bind(ContentControl.ContentProperty, new Binding("Title"));
				infoPanel.Children.Add(titleLabel);
				infoPanel.Children.Add(CreateAddressRow("Start DMX/Universe:", "StartAdd"));
				infoPanel.Children.Add(CreateAddressRow("End DMX/Universe:", "EndAdd"));
				itemGrid.Children.Add(infoPanel);

				var channelsHost = new Grid();
				Grid.SetColumn(channelsHost, 3);
				var channelsList = new ItemsControl {
					Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
					ItemsPanel = new FuncTemplate<Panel>(() => (Panel)Build_3(serviceProvider)),
					ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)Build_4(serviceProvider))
				};
				// The dotted path walks OutputChannels, then Channels.
				channelsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("OutputChannels.Channels"));
				channelsHost.Children.Add(channelsList);
				itemGrid.Children.Add(channelsHost);

				itemGrid.Children.Add(CreateStripButton("edit", 30, 4, owner.OnEditStrip));
				itemGrid.Children.Add(CreateStripButton("delete", 28, 5, owner.OnRemoveStrip));

				var bottomMargin = new Panel();
				Grid.SetRow(bottomMargin, 2);
				bottomMargin.Classes.Add("subBottomMargin");
				content.Children.Add(bottomMargin);

				return root;
			}

			private static Image CreateTypeIcon(string visibilityPath, string iconFile) {
				var icon = new Image {
					Width = 14,
					Height = 14,
					Source = new Bitmap(AssetLoader.Open(new Uri("avares://WELSAVIK/Assets/Mapping/" + iconFile)))
				};
				icon.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
				return icon;
			}

			private static Label CreateSubItemLabel() {
				var label = new Label {
					Margin = new Thickness(0),
					Height = 24,
					FontSize = 12,
					VerticalAlignment = VerticalAlignment.Center
				};
				label.Classes.Add("subItemLabel");
				return label;
			}

			private static StackPanel CreateAddressRow(string caption, string valuePath) {
				var row = new StackPanel {
					Orientation = Orientation.Horizontal
				};
				var captionLabel = CreateSubItemLabel();
				captionLabel.Content = caption;
				row.Children.Add(captionLabel);
				var valueLabel = CreateSubItemLabel();
				valueLabel.Bind(ContentControl.ContentProperty, new Binding(valuePath));
				row.Children.Add(valueLabel);
				return row;
			}

			private static Button CreateStripButton(string styleClass, double size, int column, EventHandler<RoutedEventArgs> onClick) {
				var button = new Button {
					Width = size,
					Height = size,
					BorderThickness = new Thickness(0),
					HorizontalAlignment = HorizontalAlignment.Right,
					CornerRadius = new CornerRadius(0),
					Content = new Image()
				};
				Grid.SetColumn(button, column);
				button.Classes.Add(styleClass);
				// A Binding with no path uses the DataContext itself, so the button carries its
				// mapping item as CommandParameter for the handler to read.
				button.Bind(Button.CommandParameterProperty, new Binding());
				// Direct plus Bubble routing makes the handler run for the click raised on this
				// button itself.
				button.AddHandler(Button.ClickEvent, onClick, RoutingStrategies.Direct | RoutingStrategies.Bubble);
				return button;
			}
		}
	}
}
