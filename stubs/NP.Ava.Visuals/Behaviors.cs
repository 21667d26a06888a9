// Stand-in for NP.Ava.Visuals' behaviors used by the program's dock styles (HandleEventBehavior,
// FindResourceBehavior, VisualHelper), written from the program's callers.
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace NP.Ava.Visuals.Behaviors
{
    /// <summary>Marks the given routed event handled where it reaches the element, so that it goes no further up.</summary>
    public static class HandleEventBehavior
    {
        public static readonly AttachedProperty<RoutedEvent> TheEventProperty =
            AvaloniaProperty.RegisterAttached<Interactive, RoutedEvent>("TheEvent", typeof(HandleEventBehavior));

        public static RoutedEvent GetTheEvent(AvaloniaObject obj) => obj.GetValue(TheEventProperty);

        public static void SetTheEvent(AvaloniaObject obj, RoutedEvent value) => obj.SetValue(TheEventProperty, value);

        private static void Handle(object sender, RoutedEventArgs e) => e.Handled = true;

        static HandleEventBehavior()
        {
            TheEventProperty.Changed.AddClassHandler<Interactive>((element, change) =>
            {
                if (change.OldValue is RoutedEvent old)
                    element.RemoveHandler(old, (EventHandler<RoutedEventArgs>)Handle);
                if (change.NewValue is RoutedEvent routedEvent)
                    element.AddHandler(routedEvent, (EventHandler<RoutedEventArgs>)Handle);
            });
        }
    }

    /// <summary>Sets the property TheProp of an element to the resource found under ResourceKey.</summary>
    public static class FindResourceBehavior
    {
        public static readonly AttachedProperty<AvaloniaProperty> ThePropProperty =
            AvaloniaProperty.RegisterAttached<Control, AvaloniaProperty>("TheProp", typeof(FindResourceBehavior));

        public static readonly AttachedProperty<object> ResourceKeyProperty =
            AvaloniaProperty.RegisterAttached<Control, object>("ResourceKey", typeof(FindResourceBehavior));

        public static AvaloniaProperty GetTheProp(AvaloniaObject obj) => obj.GetValue(ThePropProperty);

        public static void SetTheProp(AvaloniaObject obj, AvaloniaProperty value) => obj.SetValue(ThePropProperty, value);

        public static object GetResourceKey(AvaloniaObject obj) => obj.GetValue(ResourceKeyProperty);

        public static void SetResourceKey(AvaloniaObject obj, object value) => obj.SetValue(ResourceKeyProperty, value);

        static FindResourceBehavior()
        {
            ThePropProperty.Changed.AddClassHandler<Control>((c, _) => Apply(c));
            ResourceKeyProperty.Changed.AddClassHandler<Control>((c, _) => Apply(c));
        }

        private static void Apply(Control c)
        {
            var prop = GetTheProp(c);
            var key = GetResourceKey(c);
            if (prop == null || key == null)
                return;
            if (c.TryFindResource(key, out var value))
                c.SetValue(prop, value);
            else
            {
                // Not found yet: the element may not be in a window; try again once it is.
                void OnAttached(object sender, VisualTreeAttachmentEventArgs e)
                {
                    c.AttachedToVisualTree -= OnAttached;
                    if (GetResourceKey(c) == key && c.TryFindResource(key, out var found))
                        c.SetValue(prop, found);
                }
                c.AttachedToVisualTree += OnAttached;
            }
        }
    }

    public static class VisualHelper
    {
        /// <summary>The four sides, to choose from.</summary>
        public static IEnumerable<Dock> Docks { get; } = new[] { Dock.Left, Dock.Top, Dock.Right, Dock.Bottom };
    }
}
