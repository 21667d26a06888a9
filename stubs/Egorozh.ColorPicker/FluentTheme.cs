// Stand-in for Egorozh.ColorPicker.Dialog's FluentTheme, written from the program's callers: the styles of
// the picker's palette, as the first commit's compiled XAML (001_CompiledAvaloniaXaml) builds them.
using System;
using Avalonia.Styling;
using CompiledAvaloniaXaml;

namespace Egorozh.ColorPicker.Dialog
{
    public class FluentTheme : Styles
    {
        public FluentTheme(IServiceProvider serviceProvider)
        {
            ColorPickerStyles.PopulateStyles(serviceProvider, this);
        }
    }
}
