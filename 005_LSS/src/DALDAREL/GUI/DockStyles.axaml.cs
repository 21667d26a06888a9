/*
 * A style collection whose entries come from its paired XAML markup, filled in when an instance is
 * built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace DALDAREL.GUI
{
    public class DockStyles : Avalonia.Styling.Styles
    {
        public DockStyles()
        {
            // The styles stay empty until this load runs, so it belongs in the constructor.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
