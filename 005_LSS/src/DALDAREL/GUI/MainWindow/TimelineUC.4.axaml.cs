/*
 * Builds, in code, the timeline's track context menu and the layered images for its player
 * buttons. Every menu item sends its click to the owner's ContextMenu_Click handler. Each button
 * grid stacks several images in one cell and binds each image's visibility to a player property,
 * reached through the owner's AppContext.Player path, so the player's state decides which image
 * shows. The pause images depend on two player flags at once, which are combined through the
 * converter stored under the BoolAnd resource key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using SkiaSharp;
using System;
using System.Buffers;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
        private static partial class TimelineBuilders
        {
            /// <summary>
            /// The asset files must be embedded as Avalonia resources in the WELSAVIK assembly for
            /// these URIs to open.
            /// </summary>
            private const string TimelineAssetsPath = "avares://WELSAVIK/Assets/Timeline/";

            /// <summary>
            /// Each item is built by CreateMenuItem, so all of them share one click handler, and
            /// that handler receives the clicked MenuItem as sender. The separators only split the
            /// items into visual groups.
            /// </summary>
            public static object BuildTrackContextMenu(TimelineUC owner)
            {
                var menu = new ContextMenu();
                menu.Items.Add(CreateMenuItem(owner, "Delete Track"));
                menu.Items.Add(new Separator());
                menu.Items.Add(CreateMenuItem(owner, "Insert Track Above"));
                menu.Items.Add(CreateMenuItem(owner, "Insert Track Bellow"));
                menu.Items.Add(new Separator());
                menu.Items.Add(CreateMenuItem(owner, "Select All"));
                menu.Items.Add(CreateMenuItem(owner, "Move Up"));
                menu.Items.Add(CreateMenuItem(owner, "Move Down"));
                return menu;
            }

            public static object BuildPlayerControlsGrid(TimelineUC owner)
            {
                // The grid has no row or column definitions, so every image sits in the same cell,
                // and later children draw over earlier ones where both are visible.
                var grid = new Grid();
                grid.Children.Add(CreateImage("play_off.png", PlayerBinding(owner, "IsPaused")));
                grid.Children.Add(CreateImage("play_on.png", PlayerBinding(owner, "IsStoped")));
                // Each pause image needs two flags, so it uses a MultiBinding instead of a single
                // path.
                grid.Children.Add(CreateImage("pause_off.png", PlayerAndBinding(owner, "IsPlaying", "IsNotPlayingFromHighlightTime")));
                grid.Children.Add(CreateImage("pause_on.png", PlayerAndBinding(owner, "IsPlaying", "IsPlayingFromHighlightTime")));
                return grid;
            }

            public static object BuildPlayPauseGrid(TimelineUC owner)
            {
                var grid = new Grid();
                // The off image is bound to IsPlayingFromHighlightTime and the on image to its
                // negated counterpart, so the two images show in opposite states.
                grid.Children.Add(CreateImage("play_pause_off.png", PlayerBinding(owner, "IsPlayingFromHighlightTime")));
                grid.Children.Add(CreateImage("play_pause_on.png", PlayerBinding(owner, "IsNotPlayingFromHighlightTime")));
                return grid;
            }

            public static object BuildStopGrid(TimelineUC owner)
            {
                var grid = new Grid();
                grid.Children.Add(CreateImage("stop_button_off.png", PlayerBinding(owner, "IsStoped")));
                grid.Children.Add(CreateImage("stop_button_on.png", PlayerBinding(owner, "IsNotStoped")));
                return grid;
            }

            private static MenuItem CreateMenuItem(TimelineUC owner, string header)
            {
                var item = new MenuItem { Header = header };
                // The handler is subscribed and never removed, so the item holds a reference to
                // the owner for as long as the item lives.
                item.Click += owner.ContextMenu_Click;
                return item;
            }

            private static Image CreateImage(string fileName, IBinding isVisibleBinding)
            {
                var image = new Image();
                image.Bind(Visual.IsVisibleProperty, isVisibleBinding);
                // A new Bitmap is decoded on every call. AssetLoader.Open throws if the composed
                // avares URI matches no embedded resource.
                image.Source = new Bitmap(AssetLoader.Open(new Uri(TimelineAssetsPath + fileName)));
                RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.MediumQuality);
                return image;
            }

            private static Binding PlayerBinding(TimelineUC owner, string playerProperty)
            {
                // Setting Source to owner makes the path resolve from the control itself rather
                // than from its DataContext.
                return new Binding("AppContext.Player." + playerProperty) { Source = owner };
            }

            private static MultiBinding PlayerAndBinding(TimelineUC owner, string firstProperty, string secondProperty)
            {
                var binding = new MultiBinding
                {
                    Converter = owner.FindResource("BoolAnd") as IMultiValueConverter,
                    Mode = BindingMode.OneWay
                };
                binding.Bindings.Add(PlayerBinding(owner, firstProperty));
                binding.Bindings.Add(PlayerBinding(owner, secondProperty));
                return binding;
            }
        }
    }
}
