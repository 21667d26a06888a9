// Stand-in for NP.Ava.UniDock's dock groups, written from the program's callers: a group keeps its
// DockChildren and shows them (the subclasses say how); docking by dragging is not rebuilt.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using Avalonia.VisualTree;

namespace NP.Ava.UniDock
{
    public abstract class DockGroupBase : Control, IDockGroup
    {
        public static readonly StyledProperty<string> DockIdProperty =
            AvaloniaProperty.Register<DockGroupBase, string>(nameof(DockId));

        public static readonly DirectProperty<DockGroupBase, IDockGroup> DockParentProperty =
            AvaloniaProperty.RegisterDirect<DockGroupBase, IDockGroup>(nameof(DockParent), o => o.DockParent, (o, v) => o.DockParent = v);

        private IDockGroup _dockParent;
        private Control _host;
        private readonly List<IDockGroup> _shownChildren = new List<IDockGroup>();

        protected DockGroupBase()
        {
            DockChildren.CollectionChanged += OnDockChildrenChanged;
        }

        public string DockId
        {
            get => GetValue(DockIdProperty);
            set => SetValue(DockIdProperty, value);
        }

        public IDockGroup DockParent
        {
            get => _dockParent;
            set => SetAndRaise(DockParentProperty, ref _dockParent, value);
        }

        [Content]
        public ObservableCollection<IDockGroup> DockChildren { get; } = new ObservableCollection<IDockGroup>();

        IList<IDockGroup> IDockGroup.DockChildren => DockChildren;

        public bool IsDockVisible => this.GetVisualRoot() != null;

        public DockManager TheDockManager
        {
            get => DockAttachedProperties.GetTheDockManager(this);
            set => DockAttachedProperties.SetTheDockManager(this, value);
        }

        private void OnDockChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Children that left the group (Clear included, which names none) are no longer docked here.
            foreach (var old in _shownChildren)
                if (old.DockParent == this && !DockChildren.Contains(old))
                    old.DockParent = null;
            if (e.Action == NotifyCollectionChangedAction.Reset)
                OnChildrenReset();
            _shownChildren.Clear();
            _shownChildren.AddRange(DockChildren);
            foreach (var child in DockChildren)
                child.DockParent = this;
            Rebuild();
        }

        /// <summary>After Clear, the group no longer knows which children it lost; subclasses that keep per-child state drop it here.</summary>
        protected virtual void OnChildrenReset()
        {
        }

        /// <summary>Rebuilds what the group shows from DockChildren.</summary>
        protected void Rebuild()
        {
            if (_host != null)
            {
                ReleaseHost(_host);
                VisualChildren.Remove(_host);
                LogicalChildren.Remove(_host);
            }
            _host = BuildHost();
            if (_host != null)
            {
                LogicalChildren.Add(_host);
                VisualChildren.Add(_host);
            }
            InvalidateMeasure();
        }

        /// <summary>Builds the control that shows the children.</summary>
        protected abstract Control BuildHost();

        /// <summary>Takes the children out of an old host, so that the new one can show them.</summary>
        protected abstract void ReleaseHost(Control host);

        /// <summary>The control that shows one child: a group stands as it is, a panel gets its header bar.</summary>
        protected static Control ShowChild(IDockGroup child) => child switch
        {
            DockItem item => new DockItemPresenter(item),
            Control c => c,
            _ => null
        };

        protected static void ReleaseChild(Control shown)
        {
            if (shown is DockItemPresenter p)
                p.Release();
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

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == DockAttachedProperties.TheDockManagerProperty)
            {
                (change.OldValue as DockManager)?.Unregister(this);
                (change.NewValue as DockManager)?.Register(this);
            }
        }
    }
}
