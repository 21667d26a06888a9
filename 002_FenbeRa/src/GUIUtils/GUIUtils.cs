using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using SkiaSharp;

namespace FenbeRa.GUIUtils
{
    /// <summary>
    /// Helpers the windows share: pointer positions and distances, list box containers, file
    /// dialogs, opening help pages, and small bitmap tools.
    /// </summary>
    public static class GUIUtils
    {
        public static Point GetPosition(PointerEventArgs e, Visual relativeTo)
        {
            return e.GetPosition(relativeTo);
        }

        public static Point GetPosition(DragEventArgs e, Visual relativeTo)
        {
            return e.GetPosition(relativeTo);
        }

        public static double Distance(Point a, Point b)
        {
            return Point.Distance(a, b);
        }

        /// <summary>
        /// True when the pointer lies within the control's own area (0,0 to its size).
        /// </summary>
        public static bool MousePointIsInsideRect(PointerEventArgs e, Control control)
        {
            return new Rect(control.Bounds.Size).Contains(e.GetPosition(control));
        }

        public static bool MousePointIsInsideRect(DragEventArgs e, Control control)
        {
            return new Rect(control.Bounds.Size).Contains(e.GetPosition(control));
        }

        /// <summary>
        /// Reads what the drag code wrote with System.Text.Json.
        /// </summary>
        public static object? DeserializeJson(string json, Type type)
        {
            return System.Text.Json.JsonSerializer.Deserialize(json, type);
        }

        public static ListBox? GetParentListBox(ListBoxItem? item)
        {
            return item?.FindAncestorOfType<ListBox>();
        }

        /// <summary>
        /// The item containers the list box has created now.
        /// </summary>
        public static List<ListBoxItem> GetListBoxItems(this ListBox listBox)
        {
            return listBox.GetRealizedContainers().OfType<ListBoxItem>().ToList();
        }

        /// <summary>
        /// The container of every item, in item order; items without a container are skipped.
        /// </summary>
        public static List<ListBoxItem> GetAllListBoxItems(ListBox listBox)
        {
            var items = new List<ListBoxItem>();
            for (int i = 0; i < listBox.ItemCount; i++)
            {
                if (listBox.ContainerFromIndex(i) is ListBoxItem item)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        public static FilePickerFileType CreateFilterFromExtensions(string name, params string[] extensions)
        {
            return new FilePickerFileType(name)
            {
                Patterns = extensions.Select(ext => "*." + ext.TrimStart('*', '.')).ToList()
            };
        }

        /// <summary>
        /// Shows the open-file dialog over owner (else over the main window) and returns the
        /// chosen file's path, or null when cancelled. With allowMultiple the first file is
        /// returned.
        /// </summary>
        public static async Task<string?> GetOpenFileNameUsingFilters(string title, IReadOnlyList<FilePickerFileType> filters,
            bool allowMultiple, string? startPath, Visual? owner = null)
        {
            var topLevel = GetTopLevel(owner);
            if (topLevel == null)
            {
                return null;
            }

            var options = new FilePickerOpenOptions
            {
                Title = title,
                FileTypeFilter = filters,
                AllowMultiple = allowMultiple
            };
            string? folder = string.IsNullOrEmpty(startPath) ? null
                : Directory.Exists(startPath) ? startPath : Path.GetDirectoryName(startPath);
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                options.SuggestedStartLocation = await topLevel.StorageProvider.TryGetFolderFromPathAsync(folder);
            }

            var files = await topLevel.StorageProvider.OpenFilePickerAsync(options);
            return files.Count > 0 ? files[0].TryGetLocalPath() : null;
        }

        /// <summary>
        /// Opens a window centred on the screen that holds the mouse pointer. Avalonia reports the
        /// pointer only through a window's own input, so the pointer's screen is taken as the one the
        /// active window of the program stands on; anything that is not a window (a message box
        /// that builds its window itself) is left to centre itself.
        /// </summary>
        public static void CenterWindowOnScreenWhereIsTheMousePointer(object target)
        {
            if (target is not Window window)
                return;

            var active = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?
                .Windows.FirstOrDefault(w => w.IsActive);
            var screen = active?.Screens.ScreenFromWindow(active) ?? window.Screens.Primary;
            if (screen == null)
                return;

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Opened += (_, _) =>
            {
                var area = screen.WorkingArea;
                var size = PixelSize.FromSize(window.Bounds.Size, window.RenderScaling);
                window.Position = new PixelPoint(area.X + (area.Width - size.Width) / 2, area.Y + (area.Height - size.Height) / 2);
            };
        }

        /// <summary>
        /// Opens a web address, or a help page given relative to the program's folder, in the
        /// system's browser.
        /// </summary>
        public static void OpenUrl(string url, Visual? owner = null)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                uri = new Uri(Path.Combine(AppContext.BaseDirectory, url));
            }

            var topLevel = GetTopLevel(owner);
            if (topLevel != null)
            {
                _ = topLevel.Launcher.LaunchUriAsync(uri);
            }
        }

        public static SKRect RectToSKRect(Rect rect)
        {
            return new SKRect((float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom);
        }

        /// <summary>
        /// The bounds of the screen showing the visual, or an empty rectangle when it is not shown.
        /// </summary>
        public static PixelRect GetScreenBounds(Visual visual)
        {
            var topLevel = TopLevel.GetTopLevel(visual);
            var screen = topLevel?.Screens?.ScreenFromVisual(visual);
            return screen?.Bounds ?? default;
        }

        /// <summary>
        /// A copy of the image whose longer side is at most maxSize, keeping its proportions.
        /// </summary>
        public static SKBitmap ResizeImage(int maxSize, SKBitmap image)
        {
            int longer = Math.Max(image.Width, image.Height);
            if (longer <= maxSize || longer == 0)
            {
                return image.Copy();
            }

            double scale = (double)maxSize / longer;
            var info = new SKImageInfo(Math.Max(1, (int)Math.Round(image.Width * scale)), Math.Max(1, (int)Math.Round(image.Height * scale)));
            return image.Resize(info, SKFilterQuality.Medium);
        }

        /// <summary>
        /// A transparent image crossed by translucent white diagonal stripes, laid over previews
        /// as a watermark.
        /// </summary>
        public static SKBitmap CreateWatermarkImage(int width, int height)
        {
            var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);
            using var paint = new SKPaint
            {
                Color = new SKColor(255, 255, 255, 48),
                StrokeWidth = Math.Max(1, width / 100f),
                IsAntialias = true
            };
            int step = Math.Max(1, width / 10);
            for (int x = -height; x < width; x += step)
            {
                canvas.DrawLine(x, height, x + height, 0, paint);
            }
            return bitmap;
        }

        private static TopLevel? GetTopLevel(Visual? owner)
        {
            if (owner != null)
            {
                return TopLevel.GetTopLevel(owner);
            }

            return (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        }
    }
}
