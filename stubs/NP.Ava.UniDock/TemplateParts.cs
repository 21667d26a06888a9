// Stand-in for the parts of NP.Ava.UniDock's own templates that the program's hand-built dock templates
// use (DockContentPresenter, DockItemHeaderControl, DragHeaderBehavior), written from
// those callers. They keep what they are given; the stand-in's groups do not use these templates, and
// nothing is dragged.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;

namespace NP.Ava.UniDock
{
    /// <summary>Presents a panel's header or content.</summary>
    public class DockContentPresenter : ContentPresenter
    {
        public static readonly StyledProperty<object> OwningDockItemProperty =
            AvaloniaProperty.Register<DockContentPresenter, object>(nameof(OwningDockItem));

        public static readonly StyledProperty<object> DockDataContextProperty =
            AvaloniaProperty.Register<DockContentPresenter, object>(nameof(DockDataContext));

        public static readonly StyledProperty<bool> IsHeaderProperty =
            AvaloniaProperty.Register<DockContentPresenter, bool>(nameof(IsHeader));

        public object OwningDockItem { get => GetValue(OwningDockItemProperty); set => SetValue(OwningDockItemProperty, value); }
        public object DockDataContext { get => GetValue(DockDataContextProperty); set => SetValue(DockDataContextProperty, value); }
        public bool IsHeader { get => GetValue(IsHeaderProperty); set => SetValue(IsHeaderProperty, value); }
    }

    /// <summary>A panel's header bar, with the buttons its ButtonsTemplate gives.</summary>
    public class DockItemHeaderControl : TemplatedControl
    {
        public static readonly StyledProperty<IControlTemplate> ButtonsTemplateProperty =
            AvaloniaProperty.Register<DockItemHeaderControl, IControlTemplate>(nameof(ButtonsTemplate));

        public IControlTemplate ButtonsTemplate { get => GetValue(ButtonsTemplateProperty); set => SetValue(ButtonsTemplateProperty, value); }
    }

    /// <summary>Marks a header that drags its panel out; the stand-in does not drag.</summary>
    public static class DragHeaderBehavior
    {
        public static readonly AttachedProperty<bool> IsSetProperty =
            AvaloniaProperty.RegisterAttached<Control, bool>("IsSet", typeof(DragHeaderBehavior));

        public static bool GetIsSet(AvaloniaObject obj) => obj.GetValue(IsSetProperty);

        public static void SetIsSet(AvaloniaObject obj, bool value) => obj.SetValue(IsSetProperty, value);
    }
}
