/*
 * Builds, in code, a small padded cell whose text shows the bound item itself on a single line.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using LSS;
using LSS.GUI.MainWindow;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace LSS.GUI.MainWindow
{

    public partial class MainWindow : LSSWindow
    {
        private partial class MainWindowXamlBuilder
        {
            public static object BuildTree(IServiceProvider serviceProvider)
            {
                var border = new Border();
                border.Padding = new Thickness(6, 2, 6, 2);

                var textBlock = new TextBlock();
                border.Child = textBlock;

                // A Binding with no path binds to the DataContext as a whole, so whatever object
                // the template is applied to becomes the text.
                textBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding());
                textBlock.TextWrapping = TextWrapping.NoWrap;

                return border;
            }
        }
    }
}
