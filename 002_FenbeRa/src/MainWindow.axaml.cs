/*
 * Avalonia main window whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace FenbeRa
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
