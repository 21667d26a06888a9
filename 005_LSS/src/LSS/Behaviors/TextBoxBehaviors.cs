/*
 * Adds an attached property that makes a TextBox select all of its text on a fast second press.
 * Setting the property to true on a TextBox attaches a tunnelling pointer-press handler. Any press
 * within 300 ms of the previous one selects everything and marks the event handled. The timestamp
 * is static, so presses on different text boxes count against each other.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using System;

namespace LSS.Behaviors
{
    public static class TextBoxBehaviors
    {
        /// <summary>
        /// The default is false. Only changes to true have any effect.
        /// </summary>
        public static readonly AttachedProperty<bool> SelectAllOnDoubleClickProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("SelectAllOnDoubleClick", typeof(TextBoxBehaviors), false);

        static TextBoxBehaviors()
        {
            SelectAllOnDoubleClickProperty.Changed.Subscribe(OnPropertyChanged);
        }

        private static void OnPropertyChanged(AvaloniaPropertyChangedEventArgs<bool> e)
        {
            // Setting the property back to false does not detach a handler that is already
            // attached.
            if (e.Sender is TextBox tb && e.NewValue.GetValueOrDefault())
            {
                // Tunnel routing lets this run before the TextBox's own pointer handling, which
                // Handled then suppresses.
                tb.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            }
        }

        private static DateTime _lastClickTime = DateTime.MinValue;

        private static void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                var now = DateTime.Now;
                // Presses at 0 ms and 250 ms select all. A third press at 400 ms is 150 ms after
                // the second and selects all again, because every press updates the timestamp.
                if ((now - _lastClickTime).TotalMilliseconds < 300)
                {
                    tb.SelectAll();
                    e.Handled = true;
                }
                _lastClickTime = now;
            }
        }

        public static void SetSelectAllOnDoubleClick(AvaloniaObject element, bool value)
        {
            element.SetValue(SelectAllOnDoubleClickProperty, value);
        }

        public static bool GetSelectAllOnDoubleClick(AvaloniaObject element)
        {
            return element.GetValue(SelectAllOnDoubleClickProperty);
        }
    }
}
