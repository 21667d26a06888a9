/*
 * Dialog where the user enters an activation code, which is handed back when it closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace LSS2022
{
    public partial class ActivationKeyWindow : Window
    {
        public ActivationKeyWindow()
        {
            InitializeComponent();
        }

        public string? Code { get; set; }

        private void OnActivate(object? sender, RoutedEventArgs e)
        {
            // Code may be null if the text box holds no text.
            Code = tbCode.Text;
            // The true value becomes the result of a ShowDialog call that awaits this window.
            Close(true); // Return DialogResult equivalent
        }
    }
}
