/*
 * Defines an attached bool property that, when true on a NumericUpDown, lets the mouse wheel step
 * its value while the box is not focused. The static constructor watches changes to the property
 * and adds or removes the wheel handler on that box. The handler steps by Increment, clamps to
 * Minimum and Maximum, and marks the event handled.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Reactive;
using static FenbeRa.ProtectedStrings;

namespace FenbeRa.GUIUtils
{
    public static class NumberEditBehavior
    {
        /// <summary>
        /// Registered on Control, but only NumericUpDown hosts react to it; the default of false
        /// means no handler is attached.
        /// </summary>
        public static readonly AttachedProperty<bool> HandleWheelWhenNotFocusedProperty =
            AvaloniaProperty.RegisterAttached<Control, bool>(
                GetString(-886318205),
                typeof(NumberEditBehavior),
                defaultValue: false);

        static NumberEditBehavior()
        {
            // Subscribed once for the whole process, when the type is first used.
            HandleWheelWhenNotFocusedProperty.Changed.Subscribe(new AnonymousObserver<AvaloniaPropertyChangedEventArgs<bool>>(args =>
            {
                if (args.Sender is NumericUpDown box)
                {
                    // NewValue is optional; an absent value counts as false and removes the
                    // handler.
                    if (args.NewValue.GetValueOrDefault())
                    {
                        box.PointerWheelChanged += OnPointerWheelChanged;
                    }
                    else
                    {
                        box.PointerWheelChanged -= OnPointerWheelChanged;
                    }
                }
            }));
        }

        public static bool GetHandleWheelWhenNotFocused(Control control) =>
            control.GetValue(HandleWheelWhenNotFocusedProperty);

        public static void SetHandleWheelWhenNotFocused(Control control, bool value) =>
            control.SetValue(HandleWheelWhenNotFocusedProperty, value);

        private static void OnPointerWheelChanged(object? sender, PointerWheelEventArgs e)
        {
            // A focused box is left to the control's own wheel handling, and the event is not
            // marked handled.
            if (sender is not NumericUpDown numUpDown || numUpDown.IsFocused) return;

            // Example: Value 9, Increment 2, Maximum 10 gives 9 + 2 = 11 > 10, so Value becomes 10
            // rather than 11.
            if (e.Delta.Y > 0 && numUpDown.Maximum < numUpDown.Value + numUpDown.Increment)
            {
                numUpDown.Value = numUpDown.Maximum;
            }
            else if (e.Delta.Y > 0)
            {
                numUpDown.Value += numUpDown.Increment;
            }
            else if (e.Delta.Y < 0 && numUpDown.Value - numUpDown.Increment < numUpDown.Minimum)
            {
                numUpDown.Value = numUpDown.Minimum;
            }
            else if (e.Delta.Y < 0)
            {
                numUpDown.Value -= numUpDown.Increment;
            }

            // Stops the wheel event from bubbling further up, for example to a scrolling parent,
            // even when Delta.Y is zero and the value did not change.
            e.Handled = true;
        }
    }
}
