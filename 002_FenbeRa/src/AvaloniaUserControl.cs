/*
 * Declares an Avalonia user control whose constructor only runs its component initialization.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace FenbeRa
{
    public partial class AvaloniaUserControl : UserControl
    {
        public AvaloniaUserControl()
        {
            this.InitializeComponent();
        }
    }
}
