// Stand-in for the NP.Ava.Visuals pieces that the program's hand-built dock templates use
// (OverlayWindowBehavior, FindPartBehavior, ToControlContainerConverter, AttachedProperties), written
// from those callers.
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace NP.Ava.Visuals.Behaviors
{
    /// <summary>
    /// Shows Content (through ContentTemplate) in a popup over OverlayedControl while IsOpen is true.
    /// </summary>
    public static class OverlayWindowBehavior
    {
        public static readonly AttachedProperty<Control> OverlayedControlProperty =
            AvaloniaProperty.RegisterAttached<Control, Control>("OverlayedControl", typeof(OverlayWindowBehavior));

        public static readonly AttachedProperty<bool> IsOpenProperty =
            AvaloniaProperty.RegisterAttached<Control, bool>("IsOpen", typeof(OverlayWindowBehavior));

        public static readonly AttachedProperty<object> ContentProperty =
            AvaloniaProperty.RegisterAttached<Control, object>("Content", typeof(OverlayWindowBehavior));

        public static readonly AttachedProperty<IDataTemplate> ContentTemplateProperty =
            AvaloniaProperty.RegisterAttached<Control, IDataTemplate>("ContentTemplate", typeof(OverlayWindowBehavior));

        private static readonly AttachedProperty<Popup> PopupProperty =
            AvaloniaProperty.RegisterAttached<Control, Popup>("Popup", typeof(OverlayWindowBehavior));

        public static Control GetOverlayedControl(AvaloniaObject o) => o.GetValue(OverlayedControlProperty);
        public static void SetOverlayedControl(AvaloniaObject o, Control v) => o.SetValue(OverlayedControlProperty, v);
        public static bool GetIsOpen(AvaloniaObject o) => o.GetValue(IsOpenProperty);
        public static void SetIsOpen(AvaloniaObject o, bool v) => o.SetValue(IsOpenProperty, v);
        public static object GetContent(AvaloniaObject o) => o.GetValue(ContentProperty);
        public static void SetContent(AvaloniaObject o, object v) => o.SetValue(ContentProperty, v);
        public static IDataTemplate GetContentTemplate(AvaloniaObject o) => o.GetValue(ContentTemplateProperty);
        public static void SetContentTemplate(AvaloniaObject o, IDataTemplate v) => o.SetValue(ContentTemplateProperty, v);

        static OverlayWindowBehavior()
        {
            IsOpenProperty.Changed.AddClassHandler<Control>((c, _) => Update(c));
            ContentProperty.Changed.AddClassHandler<Control>((c, _) => Update(c));
            ContentTemplateProperty.Changed.AddClassHandler<Control>((c, _) => Update(c));
        }

        private static void Update(Control c)
        {
            var popup = c.GetValue(PopupProperty);
            if (!GetIsOpen(c))
            {
                if (popup != null)
                    popup.IsOpen = false;
                return;
            }
            if (popup == null)
            {
                popup = new Popup { Placement = PlacementMode.Center };
                c.SetValue(PopupProperty, popup);
                (c as Panel)?.Children.Add(popup);
            }
            popup.PlacementTarget = GetOverlayedControl(c) ?? c;
            popup.Child = new ContentControl { Content = GetContent(c), ContentTemplate = GetContentTemplate(c) };
            popup.IsOpen = true;
        }
    }

    /// <summary>The object from which a template's named parts are looked up.</summary>
    public static class FindPartBehavior
    {
        public static readonly AttachedProperty<object> AncestorObjectProperty =
            AvaloniaProperty.RegisterAttached<Control, object>("AncestorObject", typeof(FindPartBehavior));

        public static object GetAncestorObject(AvaloniaObject o) => o.GetValue(AncestorObjectProperty);
        public static void SetAncestorObject(AvaloniaObject o, object v) => o.SetValue(AncestorObjectProperty, v);
    }
}

namespace NP.Ava.Visuals.Converters
{
    /// <summary>Wraps a value that is not a control in a ContentControl, so that it can be shown; a control passes as it is.</summary>
    public class ToControlContainerConverter : IValueConverter
    {
        public static ToControlContainerConverter Instance { get; } = new ToControlContainerConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Control || value == null ? value : new ContentControl { Content = value };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is ContentControl { Content: var content } ? content : value;
    }
}

namespace NP.Ava.Visuals.Controls
{
    /// <summary>Icons of icon buttons and toggles: the one shown, the one shown when checked, and their margin.</summary>
    public static class AttachedProperties
    {
        public static readonly AttachedProperty<Geometry> IconDataProperty =
            AvaloniaProperty.RegisterAttached<Control, Geometry>("IconData", typeof(AttachedProperties));

        public static readonly AttachedProperty<Geometry> PrimaryIconDataProperty =
            AvaloniaProperty.RegisterAttached<Control, Geometry>("PrimaryIconData", typeof(AttachedProperties));

        public static readonly AttachedProperty<Geometry> AlternateIconDataProperty =
            AvaloniaProperty.RegisterAttached<Control, Geometry>("AlternateIconData", typeof(AttachedProperties));

        public static readonly AttachedProperty<Thickness> IconMarginProperty =
            AvaloniaProperty.RegisterAttached<Control, Thickness>("IconMargin", typeof(AttachedProperties));

        public static Geometry GetIconData(AvaloniaObject o) => o.GetValue(IconDataProperty);
        public static void SetIconData(AvaloniaObject o, Geometry v) => o.SetValue(IconDataProperty, v);
        public static Geometry GetPrimaryIconData(AvaloniaObject o) => o.GetValue(PrimaryIconDataProperty);
        public static void SetPrimaryIconData(AvaloniaObject o, Geometry v) => o.SetValue(PrimaryIconDataProperty, v);
        public static Geometry GetAlternateIconData(AvaloniaObject o) => o.GetValue(AlternateIconDataProperty);
        public static void SetAlternateIconData(AvaloniaObject o, Geometry v) => o.SetValue(AlternateIconDataProperty, v);
        public static Thickness GetIconMargin(AvaloniaObject o) => o.GetValue(IconMarginProperty);
        public static void SetIconMargin(AvaloniaObject o, Thickness v) => o.SetValue(IconMarginProperty, v);
    }
}
