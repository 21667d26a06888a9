// Stand-in for MsBox.Avalonia's window and view (MsBox.Avalonia.Windows), written from the program's callers:
// a plain Avalonia window showing the title, header, message, a symbol and the buttons, answering with the
// button pressed.
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia.Windows
{
    /// <summary>The window a message box opens in; its Content is an MsBoxView.</summary>
    public class MsBoxWindow : Window
    {
        public MsBoxWindow()
        {
            ShowInTaskbar = false;
        }

        /// <summary>Styled as a plain Window: the theme has no look for this subclass, which drew it solid black.</summary>
        protected override Type StyleKeyOverride => typeof(Window);
    }

    /// <summary>One button shown by an MsBoxView: its text, the answer it gives and which keys press it.</summary>
    internal sealed record MsBoxButton<T>(string Text, T Result, bool IsDefault, bool IsCancel, bool IsPrimary);

    /// <summary>The content of a message box's window.</summary>
    internal class MsBoxView<T> : UserControl, IFullApi<T>
    {
        private T _result;
        private readonly IReadOnlyList<MsBoxButton<T>> _buttons;

        public MsBoxView(AbstractMessageBoxParams p, IReadOnlyList<MsBoxButton<T>> buttons, T closedResult)
        {
            _result = closedResult;
            _buttons = buttons;
            Focusable = true;

            var root = new DockPanel { Margin = new Thickness(16), LastChildFill = true };

            var buttonRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Spacing = 8,
                Margin = new Thickness(0, 16, 0, 0)
            };
            foreach (var b in buttons)
            {
                var button = new Button { Content = b.Text, MinWidth = 72, HorizontalContentAlignment = HorizontalAlignment.Center };
                if (b.IsPrimary)
                    button.FontWeight = FontWeight.Bold;
                var answer = b.Result;
                button.Click += (_, _) => { SetButtonResult(answer); Close(); };
                buttonRow.Children.Add(button);
            }
            DockPanel.SetDock(buttonRow, Dock.Bottom);
            root.Children.Add(buttonRow);

            var glyph = IconGlyph(p.Icon);
            if (glyph != null)
            {
                var symbol = new TextBlock
                {
                    Text = glyph,
                    FontSize = 28,
                    FontWeight = FontWeight.Bold,
                    Margin = new Thickness(0, 0, 16, 0),
                    VerticalAlignment = VerticalAlignment.Top
                };
                DockPanel.SetDock(symbol, Dock.Left);
                root.Children.Add(symbol);
            }

            var texts = new StackPanel { Spacing = 8 };
            if (!string.IsNullOrEmpty(p.ContentHeader))
                texts.Children.Add(new TextBlock { Text = p.ContentHeader, FontWeight = FontWeight.Bold, TextWrapping = TextWrapping.Wrap });
            texts.Children.Add(new SelectableTextBlock
            {
                Text = p.ContentMessage ?? string.Empty,
                TextWrapping = TextWrapping.Wrap
            });
            root.Children.Add(texts);

            Content = root;
        }

        public void SetButtonResult(T result) => _result = result;

        internal T GetButtonResult() => _result;

        public void Close() => (VisualRoot as Window)?.Close();

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            foreach (var b in _buttons)
            {
                if ((e.Key == Key.Enter && b.IsDefault) || (e.Key == Key.Escape && b.IsCancel))
                {
                    SetButtonResult(b.Result);
                    Close();
                    e.Handled = true;
                    return;
                }
            }
        }

        private static string IconGlyph(Icon icon) => icon switch
        {
            Icon.Info => "i",
            Icon.Question => "?",
            Icon.Warning => "!",
            Icon.Error => "\u2715",
            Icon.Success => "\u2713",
            _ => null
        };
    }
}
