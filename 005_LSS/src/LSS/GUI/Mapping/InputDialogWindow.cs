using System.Threading;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;

namespace LSS.GUI.Windows;

/// <summary>
/// Asks for one line of text: OK answers with it, Cancel or closing with null.
/// </summary>
public sealed class InputDialogWindow : Window
{
    readonly TextBox input = new() { MinWidth = 300 };

    public InputDialogWindow(string prompt)
    {
        Title = prompt;
        SizeToContent = SizeToContent.WidthAndHeight;
        var ok = new Button { Content = "OK" };
        var cancel = new Button { Content = "Cancel" };
        ok.Click += (_, _) => { Value = input.Text ?? ""; Close(); };
        cancel.Click += (_, _) => Close();
        Content = new StackPanel
        {
            Margin = new Avalonia.Thickness(8),
            Spacing = 4,
            Children =
            {
                new TextBlock { Text = prompt },
                input,
                new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 4, Children = { ok, cancel } },
            },
        };
    }

    public string? Value { get; private set; }

    /// <summary>
    /// Shows the dialog over the owner's window and returns once it is closed.
    /// </summary>
    public static string? GetValue(Control? owner, string prompt)
    {
        var dialog = new InputDialogWindow(prompt);
        using var closed = new CancellationTokenSource();
        dialog.Closed += (_, _) => closed.Cancel();
        if (owner != null && TopLevel.GetTopLevel(owner) is Window parent)
            dialog.Show(parent);
        else
            dialog.Show();
        Dispatcher.UIThread.MainLoop(closed.Token);
        return dialog.Value;
    }
}
