/*
 * Builds the visual tree for one row of the example list and connects its edit and delete buttons
 * to handlers on the owning ExampleUC. Loading the view goes through LoadXamlView, which hands the
 * new view to a static callback when one is set and otherwise builds it with root services that
 * wrap the view. BuildView finds that same ExampleUC through the IRootObjectProvider service. It
 * then stacks a top spacer, a bordered item and a bottom spacer, and binds the label and both
 * buttons to the row's data item.
 */
#nullable enable


namespace LSS.DevExamples.GUI.Examples {
    using System;
    using Avalonia;
    using LSS.GUI;
    using Avalonia.Platform;
    using Avalonia.Markup.Xaml;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media.Imaging;
    using Avalonia.Media.Immutable;
    using Avalonia.Markup.Xaml.XamlIl.Runtime;

    public partial class ExampleUC : global::LSS.GUI.DockWidget
    {
        /// <summary>
        /// Shared by all instances because it is static. When it is non-null, LoadXamlView passes
        /// the view to it instead of building the view.
        /// </summary>
        private static global::System.Action<global::System.Object>? pendingCallback;

        // The constructor's InitializeComponent is the view built in code (InitializeComponent2).
        private void InitializeComponent(bool loadXaml = true) => LoadXamlView(this);

        /// <summary>
        /// The callback and the normal build are exclusive: the early return means a view handed to
        /// pendingCallback is not built by InitializeComponent2.
        /// </summary>
        private static void LoadXamlView(ExampleUC view)
        {
            if (pendingCallback != null) {
                pendingCallback(view);
                return;
            }
            // The root service provider is wrapped together with the view, so templates built
            // later can reach this view as their root object.
            InitializeComponent2(new RootObjectServices(view, XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null)), view);
        }

        private partial class ExampleItemTemplates
        {
            /// <summary>
            /// Requires a provider that exposes an IRootObjectProvider whose RootObject is an
            /// ExampleUC. A root of another type makes the cast throw. A missing provider or root
            /// leaves view null, and the handler subscription further down then throws.
            /// </summary>
            public static global::System.Object BuildView(global::System.IServiceProvider provider)
            {
                ExampleUC? view = null;
                if (provider != null) {
                    object? rootProvider = provider.GetService(typeof(IRootObjectProvider));
                    if (rootProvider != null) {
                        view = (ExampleUC)((IRootObjectProvider)rootProvider).RootObject;
                    }
                }

                // Row of the example list
                global::Avalonia.Controls.Grid AddExampleGrid = new global::Avalonia.Controls.Grid();
                // Only the middle star column holds content here, so the two Auto columns take no
                // width and the row content fills the full width.
                AddExampleGrid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");
                AddExampleGrid.Classes.Add("exampleListBoxItem");
                // Alpha 0 makes the brush fully transparent. Unlike a null background, it still
                // lets the empty parts of the row receive pointer input.
                AddExampleGrid.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);

                global::Avalonia.Controls.Grid contentGrid = new global::Avalonia.Controls.Grid();
                AddExampleGrid.Children.Add(contentGrid);
                Grid.SetColumn(contentGrid, 1);
                contentGrid.RowDefinitions = new RowDefinitions("Auto,Auto,Auto");

                global::Avalonia.Controls.Panel topMargin = new global::Avalonia.Controls.Panel();
                contentGrid.Children.Add(topMargin);
                Grid.SetRow(topMargin, 0);
                topMargin.Classes.Add("subTopMargin");

                global::Avalonia.Controls.Border itemBorder = new global::Avalonia.Controls.Border();
                contentGrid.Children.Add(itemBorder);
                Grid.SetRow(itemBorder, 1);
                itemBorder.Classes.Add("subItemBorder");

                global::Avalonia.Controls.Grid itemGrid = new global::Avalonia.Controls.Grid();
                itemBorder.Child = itemGrid;
                itemGrid.Margin = new Thickness(0);
                // Column 2 is the only star column and stays empty. It absorbs the spare width, so
                // the edit and delete buttons in columns 3 and 4 sit at the right edge.
                itemGrid.ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto,Auto");

                // Margin="3" Width="18" Height="18" Background="#88000000" CornerRadius="9"
                global::Avalonia.Controls.Border iconBorder = new global::Avalonia.Controls.Border();
                itemGrid.Children.Add(iconBorder);
                Grid.SetColumn(iconBorder, 0);
                iconBorder.Margin = new Thickness(3);
                iconBorder.Width = 18;
                iconBorder.Height = 18;
                iconBorder.Background = new ImmutableSolidColorBrush(0x88000000u);
                // A radius of half the 18-pixel size turns the border into a circle. With
                // ClipToBounds set, the icon is cut to that area.
                iconBorder.CornerRadius = new CornerRadius(9);
                iconBorder.ClipToBounds = true;

                // Width="14" Height="14" Source="/Assets/Mapping/digitalIcon.png"
                global::Avalonia.Controls.Image icon = new global::Avalonia.Controls.Image();
                iconBorder.Child = icon;
                // At 14 by 14 inside the 18 by 18 border, the icon leaves about 2 pixels of
                // background on each side.
                icon.Width = 14;
                icon.Height = 14;
                // The relative asset path is resolved against the base URI of the view's resource.
                // Each built row loads its own Bitmap.
                icon.Source = new Bitmap(AssetLoader.Open(
                    new Uri("/Assets/Mapping/digitalIcon.png", UriKind.Relative),
                    new Uri("avares://WELSAVIK/DevExamples/GUI/Examples/ExampleUC.axaml")));

                // Grid.Column="1" Classes="subItemLabel" Margin="0" Height="24" FontSize="12" VerticalAlignment="Center"
                global::Avalonia.Controls.Label descriptionLabel = new global::Avalonia.Controls.Label();
                itemGrid.Children.Add(descriptionLabel);
                Grid.SetColumn(descriptionLabel, 1);
                descriptionLabel.Classes.Add("subItemLabel");
                descriptionLabel.Margin = new Thickness(0);
                descriptionLabel.Height = 24;
                descriptionLabel.FontSize = 12;
                descriptionLabel.VerticalAlignment = VerticalAlignment.Center;
                // The label shows the Description property of the row's data item.
                descriptionLabel.Bind(ContentControl.ContentProperty, new Binding("Description"));

                // Grid.Column="3" Classes="edit" BorderThickness="0" HorizontalAlignment="Right" CornerRadius="0,0,0,0" Click="editExampleTextButton_OnClick" CommandParameter="{Binding}"
                global::Avalonia.Controls.Button editButton = new global::Avalonia.Controls.Button();
                itemGrid.Children.Add(editButton);
                Grid.SetColumn(editButton, 3);
                editButton.Classes.Add("edit");
                editButton.BorderThickness = new Thickness(0);
                editButton.HorizontalAlignment = HorizontalAlignment.Right;
                editButton.CornerRadius = new CornerRadius(0);
                // The handler is attached to the view found above, not to the row, so every row
                // shares the view's handler methods.
                editButton.Click += view!.editExampleTextButton_OnClick;
                // A Binding with no path binds to the DataContext itself, so the CommandParameter
                // holds the row's whole data item.
                editButton.Bind(Button.CommandParameterProperty, new Binding());
                editButton.Content = new global::Avalonia.Controls.Image();

                // Grid.Column="4" Classes="delete" BorderThickness="0" HorizontalAlignment="Right" CornerRadius="0,0,0,0" Click="removeListItemButton_OnClick" CommandParameter="{Binding}"
                global::Avalonia.Controls.Button deleteButton = new global::Avalonia.Controls.Button();
                itemGrid.Children.Add(deleteButton);
                Grid.SetColumn(deleteButton, 4);
                deleteButton.Classes.Add("delete");
                deleteButton.BorderThickness = new Thickness(0);
                deleteButton.HorizontalAlignment = HorizontalAlignment.Right;
                deleteButton.CornerRadius = new CornerRadius(0);
                deleteButton.Click += view.removeListItemButton_OnClick;
                // Like the edit button, the delete button carries the row's data item, and it is
                // told apart only by its class and handler.
                deleteButton.Bind(Button.CommandParameterProperty, new Binding());
                deleteButton.Content = new global::Avalonia.Controls.Image();

                // Grid.Row="2" Classes="subBottomMargin"
                global::Avalonia.Controls.Panel bottomMargin = new global::Avalonia.Controls.Panel();
                contentGrid.Children.Add(bottomMargin);
                Grid.SetRow(bottomMargin, 2);
                bottomMargin.Classes.Add("subBottomMargin");

                // The outer grid is the row's root, and it is returned as the template's result.
                return AddExampleGrid;
            }
        }
    }
}
