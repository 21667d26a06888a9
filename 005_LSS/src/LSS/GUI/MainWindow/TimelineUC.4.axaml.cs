/*
 * Builds the content of the timeline's toggle buttons: each public builder returns a Grid holding
 * an "off" and an "on" image that share its single cell, so they overlap. Every image comes from
 * CreateToggleImage, which loads a bitmap from the Timeline asset folder, adds style classes and,
 * for the repeat pair only, binds visibility to the element named selfUC.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;


namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
        private partial class TimelineBuilders
        {
            public static object BuildRepeatToggleButtons(IServiceProvider serviceProvider)
            {
                var grid = new Grid();
                // Visibility of each repeat image follows its own bound property, so the two
                // images may both show or both hide.
                grid.Children.Add(CreateToggleImage("repeat_off.png", "AppContext.GlobalRepeatReadonly", "larger"));
                grid.Children.Add(CreateToggleImage("repeat_on.png", "AppContext.IsGlobalRepeatDisabled", "larger"));
                return grid;
            }

            public static object BuildMarkerToggleButton(IServiceProvider serviceProvider)
            {
                var grid = new Grid();
                // With no binding, the images differ only in source and in the
                // "unchecked"/"checked" class, so which one shows depends on styles that match
                // those classes.
                grid.Children.Add(CreateToggleImage("marker_off.png", null, "unchecked", "larger"));
                grid.Children.Add(CreateToggleImage("marker_on.png", null, "checked", "larger"));
                return grid;
            }

            public static object BuildGridToggleButton(IServiceProvider serviceProvider)
            {
                var grid = new Grid();
                grid.Children.Add(CreateToggleImage("timeline_grid_button_off.png", null, "unchecked", "larger"));
                grid.Children.Add(CreateToggleImage("timeline_grid_button_on.png", null, "checked", "larger"));
                return grid;
            }

            public static object BuildZoomInToggleButton(IServiceProvider serviceProvider)
            {
                var grid = new Grid();
                grid.Children.Add(CreateToggleImage("zoom_in_button_off.png", null, "unchecked"));
                grid.Children.Add(CreateToggleImage("zoom_in_button_on.png", null, "checked"));
                return grid;
            }

            public static object BuildZoomOutToggleButton(IServiceProvider serviceProvider)
            {
                var grid = new Grid();
                grid.Children.Add(CreateToggleImage("zoom_out_button_off.png", null, "unchecked"));
                grid.Children.Add(CreateToggleImage("zoom_out_button_on.png", null, "checked"));
                return grid;
            }

            private static Image CreateToggleImage(string fileName, string isVisiblePath, params string[] classes)
            {
                var image = new Image();
                // A null path skips the binding and leaves the image visible by default.
                if (isVisiblePath != null)
                {
                    // ElementName is resolved in the name scope where the image ends up, so that
                    // scope must contain an element named selfUC.
                    image.Bind(Visual.IsVisibleProperty, new Binding { ElementName = "selfUC", Path = isVisiblePath });
                }
                image.Classes.AddRange(classes);
                // Each call opens the asset and creates a new Bitmap.
                image.Source = new Bitmap(AssetLoader.Open(new Uri("avares://LSS4/Assets/Timeline/" + fileName)));
                RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.MediumQuality);
                return image;
            }
        }
    }
}
