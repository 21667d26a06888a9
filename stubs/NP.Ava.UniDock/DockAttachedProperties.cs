// Stand-in for NP.Ava.UniDock's DockAttachedProperties, written from the program's callers.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace NP.Ava.UniDock
{
    public static class DockAttachedProperties
    {
        /// <summary>The window's dock manager; inherited, so every group and panel in the window finds it.</summary>
        public static readonly AttachedProperty<DockManager> TheDockManagerProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, DockManager>("TheDockManager", typeof(DockAttachedProperties), inherits: true);

        public static DockManager GetTheDockManager(AvaloniaObject obj) => obj.GetValue(TheDockManagerProperty);

        public static void SetTheDockManager(AvaloniaObject obj, DockManager value) => obj.SetValue(TheDockManagerProperty, value);

        /// <summary>The window that floating panels of this window belong to.</summary>
        public static readonly AttachedProperty<Window> DockChildWindowOwnerProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, Window>("DockChildWindowOwner", typeof(DockAttachedProperties));

        public static Window GetDockChildWindowOwner(AvaloniaObject obj) => obj.GetValue(DockChildWindowOwnerProperty);

        public static void SetDockChildWindowOwner(AvaloniaObject obj, Window value) => obj.SetValue(DockChildWindowOwnerProperty, value);

        /// <summary>The name a window's layout is saved under.</summary>
        public static readonly AttachedProperty<string> WindowIdProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, string>("WindowId", typeof(DockAttachedProperties));

        public static string GetWindowId(AvaloniaObject obj) => obj.GetValue(WindowIdProperty);

        public static void SetWindowId(AvaloniaObject obj, string value) => obj.SetValue(WindowIdProperty, value);

        /// <summary>The side a drop target stands for.</summary>
        public static readonly AttachedProperty<DockKind?> DockSideProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, DockKind?>("DockSide", typeof(DockAttachedProperties));

        public static DockKind? GetDockSide(AvaloniaObject obj) => obj.GetValue(DockSideProperty);

        public static void SetDockSide(AvaloniaObject obj, DockKind? value) => obj.SetValue(DockSideProperty, value);

        /// <summary>True while the layout is being edited (group ids and tab-side choosers shown).</summary>
        public static readonly AttachedProperty<bool> IsInDockEditableStateProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsInDockEditableState", typeof(DockAttachedProperties), inherits: true);

        public static bool GetIsInDockEditableState(AvaloniaObject obj) => obj.GetValue(IsInDockEditableStateProperty);

        public static void SetIsInDockEditableState(AvaloniaObject obj, bool value) => obj.SetValue(IsInDockEditableStateProperty, value);

        public static readonly AttachedProperty<bool> ShowGroupBoundariesProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("ShowGroupBoundaries", typeof(DockAttachedProperties), inherits: true);

        public static bool GetShowGroupBoundaries(AvaloniaObject obj) => obj.GetValue(ShowGroupBoundariesProperty);

        public static void SetShowGroupBoundaries(AvaloniaObject obj, bool value) => obj.SetValue(ShowGroupBoundariesProperty, value);

        public static readonly AttachedProperty<IBrush> IconButtonForegroundProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, IBrush>("IconButtonForeground", typeof(DockAttachedProperties), inherits: true);

        public static IBrush GetIconButtonForeground(AvaloniaObject obj) => obj.GetValue(IconButtonForegroundProperty);

        public static void SetIconButtonForeground(AvaloniaObject obj, IBrush value) => obj.SetValue(IconButtonForegroundProperty, value);
    }
}
