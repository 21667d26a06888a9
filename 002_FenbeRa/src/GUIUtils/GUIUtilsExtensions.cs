using Avalonia;
using SkiaSharp;

namespace FenbeRa.GUIUtils
{
    /// <summary>
    /// The GUIUtils helpers in the call form the program uses: on the value itself. Each forwards
    /// to the GUIUtils method of the same name.
    /// </summary>
    public static class GUIUtilsExtensions
    {
        public static SKRect RectToSKRect(this Rect rect)
            => GUIUtils.RectToSKRect(rect);
    }
}
