// Stand-in for NP.Ava.UniDock's DockItem (one dockable panel) and the header bar that shows it in a
// stacked group (DockItemPresenter), written from the program's callers.
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;

namespace NP.Ava.UniDock
{
    public class DockItem : ContentControl, IDockGroup, IRemovable
    {
        /// <summary>Raised when the panel is taken out of its group (Remove).</summary>
        public event Action<IRemovable> RemoveEvent;

        /// <summary>Takes the panel out of the group it sits in and tells the listeners.</summary>
        public void Remove()
        {
            DockParent?.DockChildren.Remove(this);
            RemoveEvent?.Invoke(this);
        }

        public static readonly StyledProperty<object> HeaderProperty =
            AvaloniaProperty.Register<DockItem, object>(nameof(Header));

        public static readonly StyledProperty<string> DockIdProperty =
            AvaloniaProperty.Register<DockItem, string>(nameof(DockId));

        public static readonly StyledProperty<bool> CanFloatProperty =
            AvaloniaProperty.Register<DockItem, bool>(nameof(CanFloat), true);

        public static readonly StyledProperty<bool> CanCloseProperty =
            AvaloniaProperty.Register<DockItem, bool>(nameof(CanClose), true);

        /// <summary>True while keyboard focus is inside the panel.</summary>
        public static readonly StyledProperty<bool> IsActiveProperty =
            AvaloniaProperty.Register<DockItem, bool>(nameof(IsActive));

        public static readonly DirectProperty<DockItem, IDockGroup> DockParentProperty =
            AvaloniaProperty.RegisterDirect<DockItem, IDockGroup>(nameof(DockParent), o => o.DockParent, (o, v) => o.DockParent = v);

        private static readonly IList<IDockGroup> NoChildren = Array.Empty<IDockGroup>();

        private IDockGroup _dockParent;

        public DockItem()
        {
            // The panel shows only its content; its header is shown by the group it sits in.
            SetValue(TemplateProperty, new FuncControlTemplate<DockItem>((item, scope) => new ContentPresenter
            {
                Name = "PART_ContentPresenter",
                [!ContentPresenter.ContentProperty] = item[!ContentProperty],
                [!ContentPresenter.ContentTemplateProperty] = item[!ContentTemplateProperty],
                [!ContentPresenter.HorizontalContentAlignmentProperty] = item[!HorizontalContentAlignmentProperty],
                [!ContentPresenter.VerticalContentAlignmentProperty] = item[!VerticalContentAlignmentProperty],
                [!ContentPresenter.PaddingProperty] = item[!PaddingProperty]
            }.RegisterInNameScope(scope)), BindingPriority.Template);
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string DockId
        {
            get => GetValue(DockIdProperty);
            set => SetValue(DockIdProperty, value);
        }

        public bool CanFloat
        {
            get => GetValue(CanFloatProperty);
            set => SetValue(CanFloatProperty, value);
        }

        public bool CanClose
        {
            get => GetValue(CanCloseProperty);
            set => SetValue(CanCloseProperty, value);
        }

        public bool IsActive
        {
            get => GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public IDockGroup DockParent
        {
            get => _dockParent;
            set
            {
                if (SetAndRaise(DockParentProperty, ref _dockParent, value))
                    OnDockParentChanged();
            }
        }

        /// <summary>Called after the panel was put into a group or taken out of one.</summary>
        protected virtual void OnDockParentChanged()
        {
        }

        public IList<IDockGroup> DockChildren => NoChildren;

        public bool IsDockVisible => DockParent != null && DockParent.IsDockVisible;

        public DockManager TheDockManager
        {
            get => DockAttachedProperties.GetTheDockManager(this);
            set => DockAttachedProperties.SetTheDockManager(this, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == IsKeyboardFocusWithinProperty)
                IsActive = change.GetNewValue<bool>();
            else if (change.Property == DockAttachedProperties.TheDockManagerProperty)
            {
                (change.OldValue as DockManager)?.Unregister(this);
                (change.NewValue as DockManager)?.Register(this);
            }
        }

        protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
        {
            base.OnAttachedToLogicalTree(e);
            TheDockManager?.Register(this);
        }

        protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
        {
            TheDockManager?.Unregister(this);
            base.OnDetachedFromLogicalTree(e);
        }
    }

    /// <summary>Shows a panel in a stacked group: its Header in a bar above it, then the panel.</summary>
    public class DockItemPresenter : DockPanel
    {
        public DockItemPresenter(DockItem item)
        {
            DockContext = item;
            var header = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x30, 0x80, 0x80, 0x80)),
                Padding = new Thickness(6, 2),
                Child = new ContentPresenter
                {
                    [!ContentPresenter.ContentProperty] = item[!DockItem.HeaderProperty],
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            SetDock(header, Dock.Top);
            Children.Add(header);
            // A panel's own Width and Height take no part in the layout (its group shares out its
            // length), so the panel fills the cell the group gives it.
            item.ClearValue(WidthProperty);
            item.ClearValue(HeightProperty);
            Children.Add(item);
        }

        /// <summary>The panel shown.</summary>
        public DockItem DockContext { get; }

        /// <summary>Lets go of the panel, so that another presenter can show it.</summary>
        internal void Release() => Children.Clear();
    }
}
