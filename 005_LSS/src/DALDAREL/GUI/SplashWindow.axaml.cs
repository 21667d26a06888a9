/*
 * Defines a splash window that stays out of the taskbar, has no system decorations, and loads its
 * content from its paired XAML markup when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Layout;
using Avalonia.Media.Imaging;

namespace LSS.GUI
{
    public class SplashWindow : Window
    {
        public SplashWindow()
        {
            // Configure basic window settings
            this.ShowInTaskbar = false;

            // Initialize the component
            InitializeComponent();

            // Set the window to have no decorations
            this.SystemDecorations = SystemDecorations.None;
        }

        /// <summary>
        /// Loads the paired XAML into this window only when loadXaml is true; the constructor
        /// relies on the default.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
