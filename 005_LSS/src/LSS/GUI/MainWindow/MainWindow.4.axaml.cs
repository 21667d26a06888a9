/*
 * Builds the content shown inside a timeline border: a padded text block that never wraps, with
 * its text bound to the Name property of its data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using ReflectionBinding = Avalonia.Data.Binding;

namespace LSS.GUI.MainWindow
{
    public partial class MainWindow : LSSWindow
    {
        #region TimelineBorder
        static Control BuildBorderContent()
        {
            return new Border() 
            { 
                Padding = new Thickness(6,2,6,2),
                Child = new TextBlock()
                {
                    [!TextBlock.TextProperty] = new ReflectionBinding("Name"),
                    TextWrapping = TextWrapping.NoWrap
                }
            };
        }
        #endregion TimelineBorder
    }
}
