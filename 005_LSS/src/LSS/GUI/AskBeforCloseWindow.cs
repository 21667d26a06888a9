using Avalonia.Controls;
using Avalonia.Layout;

namespace LSS.GUI
{
    /// <summary>What the user chose when asked before the main window closes with unsaved changes.</summary>
    public enum CloseAction
    {
        Save,
        DontSave,
        Cancel,
    }

    public sealed class AskBeforeCloseResult
    {
        public AskBeforeCloseResult(CloseAction closeAction) => CloseActionSelected = closeAction;

        public CloseAction CloseActionSelected { get; }
    }

    /// <summary>
    /// Asks whether to save before the main window closes: Save, Don't save or Cancel.
    /// </summary>
    public sealed class AskBeforCloseWindow : Window
    {
        public AskBeforCloseWindow()
        {
            Title = "Close";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            CanResize = false;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };
            buttons.Children.Add(Choice("Save", CloseAction.Save));
            buttons.Children.Add(Choice("Don't save", CloseAction.DontSave));
            buttons.Children.Add(Choice("Cancel", CloseAction.Cancel));
            Content = new StackPanel
            {
                Margin = new Avalonia.Thickness(16),
                Spacing = 16,
                Children = { new TextBlock { Text = "The workspace has unsaved changes. Save them before closing?" }, buttons },
            };
        }

        private Button Choice(string text, CloseAction action)
        {
            var button = new Button { Content = text, MinWidth = 90 };
            button.Click += (_, _) => Close(new AskBeforeCloseResult(action));
            return button;
        }
    }
}
