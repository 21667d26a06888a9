using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;

namespace LSS.GUI.Mapping;

/// <summary>
/// A panel that a dialog shows: it tells whether it was accepted.
/// </summary>
public interface IEZDialogPanel
{
    bool IsAccepted { get; set; }
}

/// <summary>
/// Shows a panel with OK and Cancel: through the owner's panel handler when it has one, else in a
/// window of its own.
/// </summary>
public static class EZDialogController
{
    /// <summary>
    /// Shows the panel without waiting; onAccepted runs on OK, onRefuse on Cancel or closing.
    /// </summary>
    public static Window? ShowNonModal(Action<Control>? panelShowRequested, Control panel, Action? onRefuse = null, Action? onAccepted = null)
    {
        var window = CreateWindow(panel, onRefuse, onAccepted);
        if (panelShowRequested != null)
        {
            panelShowRequested(window);
            return null;
        }
        window.Show();
        return window;
    }

    /// <summary>
    /// Shows the panel and completes when it is closed; the panel's IsAccepted tells how.
    /// </summary>
    public static Task ShowDialog(Action<Control>? panelShowRequested, Control panel)
    {
        var closed = new TaskCompletionSource();
        ShowNonModal(panelShowRequested, panel, () => closed.TrySetResult(), () => closed.TrySetResult());
        return closed.Task;
    }

    static Window CreateWindow(Control panel, Action? onRefuse, Action? onAccepted)
    {
        var window = new Window { SizeToContent = SizeToContent.WidthAndHeight, Title = panel.Name ?? "" };
        var ok = new Button { Content = "OK" };
        var cancel = new Button { Content = "Cancel" };
        bool accepted = false;
        ok.Click += (_, _) => { accepted = true; window.Close(); };
        cancel.Click += (_, _) => window.Close();
        window.Closed += (_, _) =>
        {
            if (panel is IEZDialogPanel dialogPanel)
                dialogPanel.IsAccepted = accepted;
            (accepted ? onAccepted : onRefuse)?.Invoke();
        };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 4, Children = { ok, cancel } };
        DockPanel.SetDock(buttons, Dock.Bottom);
        window.Content = new DockPanel { Margin = new Avalonia.Thickness(8), Children = { buttons, panel } };
        return window;
    }
}
