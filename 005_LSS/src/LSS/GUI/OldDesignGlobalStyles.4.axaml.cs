/*
 * Style collection whose styles come from its paired XAML markup.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace LSS.GUI
{
    public partial class OldDesignGlobalStyles : Styles
    {
        public OldDesignGlobalStyles()
        {
            // Without this load, the collection stays empty.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
