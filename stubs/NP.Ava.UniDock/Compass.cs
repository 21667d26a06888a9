// Stand-in for NP.Ava.UniDock's drop targets (DropPanelWithCompass, DockCompass, DropDockSideControl),
// written from the program's XAML: plain controls keeping the properties it sets. Nothing is dragged and
// dropped in the stand-in, so they only show what their templates give them.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

namespace NP.Ava.UniDock
{
    public class DropPanelWithCompass : TemplatedControl
    {
        public static readonly StyledProperty<DockKind?> DockSideProperty =
            AvaloniaProperty.Register<DropPanelWithCompass, DockKind?>(nameof(DockSide));

        public static readonly StyledProperty<HorizontalAlignment> CompassHorizontalAlignmentProperty =
            AvaloniaProperty.Register<DropPanelWithCompass, HorizontalAlignment>(nameof(CompassHorizontalAlignment), HorizontalAlignment.Center);

        public static readonly StyledProperty<VerticalAlignment> CompassVerticalAlignmentProperty =
            AvaloniaProperty.Register<DropPanelWithCompass, VerticalAlignment>(nameof(CompassVerticalAlignment), VerticalAlignment.Center);

        public static readonly StyledProperty<bool> ShowHullProperty =
            AvaloniaProperty.Register<DropPanelWithCompass, bool>(nameof(ShowHull), true);

        public static readonly StyledProperty<bool> AllowCenterDockingProperty =
            AvaloniaProperty.Register<DropPanelWithCompass, bool>(nameof(AllowCenterDocking), true);

        public static readonly StyledProperty<bool> AllowHorizontalDockingProperty =
            AvaloniaProperty.Register<DropPanelWithCompass, bool>(nameof(AllowHorizontalDocking), true);

        public static readonly StyledProperty<bool> AllowVerticalDockingProperty =
            AvaloniaProperty.Register<DropPanelWithCompass, bool>(nameof(AllowVerticalDocking), true);

        public DockKind? DockSide { get => GetValue(DockSideProperty); set => SetValue(DockSideProperty, value); }
        public HorizontalAlignment CompassHorizontalAlignment { get => GetValue(CompassHorizontalAlignmentProperty); set => SetValue(CompassHorizontalAlignmentProperty, value); }
        public VerticalAlignment CompassVerticalAlignment { get => GetValue(CompassVerticalAlignmentProperty); set => SetValue(CompassVerticalAlignmentProperty, value); }
        public bool ShowHull { get => GetValue(ShowHullProperty); set => SetValue(ShowHullProperty, value); }
        public bool AllowCenterDocking { get => GetValue(AllowCenterDockingProperty); set => SetValue(AllowCenterDockingProperty, value); }
        public bool AllowHorizontalDocking { get => GetValue(AllowHorizontalDockingProperty); set => SetValue(AllowHorizontalDockingProperty, value); }
        public bool AllowVerticalDocking { get => GetValue(AllowVerticalDockingProperty); set => SetValue(AllowVerticalDockingProperty, value); }
    }

    public class DockCompass : Control
    {
        public static readonly StyledProperty<bool> ShowHullProperty =
            AvaloniaProperty.Register<DockCompass, bool>(nameof(ShowHull), true);

        public static readonly StyledProperty<bool> AllowCenterDockingProperty =
            AvaloniaProperty.Register<DockCompass, bool>(nameof(AllowCenterDocking), true);

        public static readonly StyledProperty<bool> AllowHorizontalDockingProperty =
            AvaloniaProperty.Register<DockCompass, bool>(nameof(AllowHorizontalDocking), true);

        public static readonly StyledProperty<bool> AllowVerticalDockingProperty =
            AvaloniaProperty.Register<DockCompass, bool>(nameof(AllowVerticalDocking), true);

        /// <summary>True while the compass follows the pointer.</summary>
        public static readonly StyledProperty<bool> StartOrEndPointerDetectionProperty =
            AvaloniaProperty.Register<DockCompass, bool>(nameof(StartOrEndPointerDetection));

        public static readonly DirectProperty<DockCompass, bool> IsAttachedProperty =
            AvaloniaProperty.RegisterDirect<DockCompass, bool>(nameof(IsAttached), o => o.IsAttached);

        private bool _isAttached;

        public bool ShowHull { get => GetValue(ShowHullProperty); set => SetValue(ShowHullProperty, value); }
        public bool AllowCenterDocking { get => GetValue(AllowCenterDockingProperty); set => SetValue(AllowCenterDockingProperty, value); }
        public bool AllowHorizontalDocking { get => GetValue(AllowHorizontalDockingProperty); set => SetValue(AllowHorizontalDockingProperty, value); }
        public bool AllowVerticalDocking { get => GetValue(AllowVerticalDockingProperty); set => SetValue(AllowVerticalDockingProperty, value); }
        public bool StartOrEndPointerDetection { get => GetValue(StartOrEndPointerDetectionProperty); set => SetValue(StartOrEndPointerDetectionProperty, value); }

        /// <summary>True while the compass is in a window.</summary>
        public bool IsAttached
        {
            get => _isAttached;
            private set => SetAndRaise(IsAttachedProperty, ref _isAttached, value);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            IsAttached = true;
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            IsAttached = false;
            base.OnDetachedFromVisualTree(e);
        }
    }

    public class DropDockSideControl : Control
    {
        public static readonly StyledProperty<DockKind> SelectDockSideProperty =
            AvaloniaProperty.Register<DropDockSideControl, DockKind>(nameof(SelectDockSide));

        /// <summary>The side this target stands for.</summary>
        public DockKind SelectDockSide { get => GetValue(SelectDockSideProperty); set => SetValue(SelectDockSideProperty, value); }
    }
}
