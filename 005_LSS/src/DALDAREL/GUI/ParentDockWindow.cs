/*
 * Wraps a DockWidget as a UniDock item that can be closed and later reopened at the place it left.
 * ReactiveUI watches its DockParent, and each change sets IsOpened, recomputes IsFloating from the
 * root group's visual root and updates the ribbon toggle of every closable window. Setting
 * IsOpened to true reinserts the item along the dock path saved in its DockWindowContext. Setting
 * it to false first lets the PropertyChanged handler save the current path, then removes the item
 * from its parent. Dispose tears down the child widgets, the content widget and the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Rendering;
using Avalonia.VisualTree;

using ReactiveUI;

using System.Reactive.Linq;

using NP.Ava.UniDock;
using System.Runtime.InteropServices;

namespace LSS.GUI
{
    public class ParentDockWindow : DockItem, IDisposable
    {
        public ParentDockWindow() : base()
        {
            isRibbonToggleButtonEnabled = true;

            this.context = new DockWindowContext();

            // WhenAnyValue emits the current DockParent as soon as it is subscribed, so
            // UpdateParentDockWindowProperties runs once here and again on every later parent
            // change.
            subscriptionOfParent = this.WhenAnyValue
                (
                    x => x.DockParent
                )
                .Subscribe
                    (
                        x => UpdateParentDockWindowProperties()
                    );

            this.PropertyChanged +=
                (sender, e) =>
                {
                    // When IsOpened turns false, SetAndRaise fires this before Close detaches the
                    // item, so the path recorded here is the position being left, and Open later
                    // reuses it.
                    if (e.Property.Name == nameof(IsActive) ||
                        e.Property.Name == nameof(IsOpened))
                    {
                        // A detached item has no path to record, so the last saved path is kept.
                        if (this.DockParent == null)
                            return;

                        this.context.dockPath = GetDockPath();
                    }
                    else if (e.Property.Name == nameof(TheDockManager))
                    {
                        // The content widget is cached only while a dock manager is attached, and
                        // OnHelpButtonClick uses that cache, so help does nothing between Undocked
                        // and the next Docked.
                        if (this.TheDockManager != null)
                        {
                            contentDockWidget = this.Content as DockWidget;
                            if (contentDockWidget != null)
                                contentDockWidget.Docked();
                        }
                        else
                        {
                            if (contentDockWidget != null)
                            {
                                contentDockWidget.Undocked();
                                contentDockWidget = null;
                            }
                        }
                    }
                };
        }


        /// <summary>
        /// Writes through the Avalonia property system wrap SetIsOpened in the shared LockManager
        /// write lock, while the CLR IsOpened setter calls it without the lock.
        /// </summary>
        public static readonly DirectProperty<ParentDockWindow, bool> IsOpenedProperty =
            AvaloniaProperty.RegisterDirect<ParentDockWindow, bool>
            (
                nameof(IsOpened),
                o => o.IsOpened,
                (o, v) => { using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) o.SetIsOpened(v); }
            );

        /// <summary>
        /// Holds the last recorded dock path, which is written by the PropertyChanged handler,
        /// OnDockParentChanged and Open.
        /// </summary>
        DockWindowContext context;

        public DockWindowContext DockWindowContext
        {
            get => context;
        }

        private bool isOpened;
        public bool IsOpened
        {
            get => isOpened;
            set => SetIsOpened(value);
        }

        /// <summary>
        /// The setter ignores values and the getter is computed from the content widget and its
        /// parent window, so changes must be announced through RaiseIsTitleBarVisibleProperty.
        /// </summary>
        public static readonly DirectProperty<ParentDockWindow, bool> IsTitleBarVisibleProperty =
            AvaloniaProperty.RegisterDirect<ParentDockWindow, bool>
            (
                nameof(IsTitleBarVisible),
                o => o.IsTitleBarVisible,
                (o, v) => { }
            );

        public void RaiseIsTitleBarVisibleProperty()
        {
            // Because the value is computed, the old value passed is the negation of the current
            // one, so listeners always see a change and re-read the property.
            this.RaisePropertyChanged
            (
                (DirectPropertyBase<bool>)IsTitleBarVisibleProperty,
                // This is the old value
                !IsTitleBarVisible,
                IsTitleBarVisible
            );
        }

        /// <summary>
        /// Equal values return at once, which ends the round trip where Open or Close changes
        /// DockParent, the subscription calls UpdateParentDockWindowProperties and that sets
        /// IsOpened to the same value again. The property is raised before Open or Close runs, so
        /// handlers see the new value while the item is still in its old place.
        /// </summary>
        void SetIsOpened(bool value)
        {
            if (value == IsOpened)
                return;

            SetAndRaise(IsOpenedProperty, ref isOpened, value);

            // Open reinserts only a detached item; if IsOpened became true because the item was
            // docked some other way, this branch just links the widget back.
            if (value)
            {
                Open();
                // Both branches expect Content to be a DockWidget that has a ParentWindow.
                var dockWidget = this.Content as DockWidget;

                dockWidget.ParentDockWindow = this;

                // Let the parent window know that the window layout changed
                dockWidget.ParentWindow.RequestOfLayoutChangeEvent();
            }
            else
            {
                Close();

                var dockWidget = this.Content as DockWidget;
                // The parent window is read before the back-reference is cleared, and is then told
                // that the layout changed.
                var parent = dockWidget.ParentWindow;

                dockWidget.ParentDockWindow = null;

                // Let the parent window know that the window layout changed
                parent.RequestOfLayoutChangeEvent();

                isOpened = false;
            }
        }

        bool isFloating;
        /// <summary>
        /// Assignments are ignored; only UpdateParentDockWindowProperties sets the backing field.
        /// </summary>
        public bool IsFloating
        {
            get => isFloating;
            set { /* do nothing */ }
        }


        public bool IsTitleBarVisible
        {
            // Returns true when there is no widget or parent window; otherwise false only for a
            // MainWindow whose AppContext hides the main top bars.
            get
            {
                var dockWidget = this.Content as DockWidget;
                if (dockWidget == null || dockWidget.ParentWindow == null)
                    return true;
                else
                    return !(dockWidget.ParentWindow is MainWindow.MainWindow) 
                            || dockWidget.ParentWindow.AppContext.IsMainTopBarsVisible;

            }
        }

        public bool IsHelpVisible
        {
            get
            {
                // Returns false when Content is not a DockWidget; otherwise forwards the widget's
                // value.
                if ((this.Content as DockWidget) is not DockWidget dockWidget)
                    return false;

                return dockWidget.IsHelpVisible;
            }
        }

        private bool isRibbonToggleButtonEnabled;

        public bool IsRibbonToggleButtonEnabled
        {
            get => isRibbonToggleButtonEnabled;
            set
            {
                // Notifies only on a real change and passes the previous value as the old value.
                if (isRibbonToggleButtonEnabled == value)
                    return;

                bool oldValue = isRibbonToggleButtonEnabled;

                isRibbonToggleButtonEnabled = value;

                this.RaisePropertyChanged(IsRibbonToggleButtonEnabledProperty, oldValue, value);
            }
        }

        public static readonly DirectProperty<ParentDockWindow, bool> IsFloatingProperty =
            AvaloniaProperty.RegisterDirect<ParentDockWindow, bool>
            (
                nameof(IsFloating),
                o => o.IsFloating,
                (o, v) => { }
            );

        public static readonly DirectProperty<ParentDockWindow, bool> IsRibbonToggleButtonEnabledProperty =
            AvaloniaProperty.RegisterDirect<ParentDockWindow, bool>
            (
                nameof(IsRibbonToggleButtonEnabled),
                o => o.IsRibbonToggleButtonEnabled,
                (o, v) => { }
            );

        /// <summary>
        /// IsOpened follows DockParent. Floating means the root group is rendered in something
        /// other than a DALDARELWindow; with no root group the item counts as not floating.
        /// </summary>
        void UpdateParentDockWindowProperties()
        {
            // The item counts as opened exactly when it is attached to a dock group; the setter
            // runs the Open or Close logic only when this differs from the current value.
            IsOpened =  this.DockParent != null;

            // A root group whose visual root is not a DALDARELWindow marks the item as floating;
            // with no root group, isFloating stays false.
            RootDockGroup? dockRoot = this.GetDockGroupRoot() as RootDockGroup;
            bool isFloatingNew = false;

            if (dockRoot != null)
            {
                IRenderRoot? renderRoot = ((Visual)dockRoot).GetVisualRoot();

                isFloatingNew = !(renderRoot is DALDARELWindow);
            }

            isFloating = isFloatingNew;

            // Passing the negation as the old value makes listeners see a change even when the
            // floating state did not change.
            this.RaisePropertyChanged(IsFloatingProperty, !isFloatingNew, isFloatingNew);

            // If every closable window is closed, the toggle is disabled on all closable windows,
            // and windows that cannot close are never touched.
            if (this.AreAllWindowsClosed)
            {
                var parentDockWindows = this.AllParentDocWindows;

                if (parentDockWindows != null)
                {
                    foreach (var parentDockWindow in parentDockWindows)
                    {
                        if (parentDockWindow != null && parentDockWindow.CanClose)
                            parentDockWindow.IsRibbonToggleButtonEnabled = false;
                    }
                }
            }
            else
            {
                var parentDockWindows = this.AllParentDocWindows;

                if (parentDockWindows != null)
                {
                    foreach (var parentDockWindow in parentDockWindows)
                    {
                        // Each closable window is enabled unless it is both opened and floating:
                        // an opened floating window gets false, while a closed one or an opened
                        // docked one gets true.
                        if (parentDockWindow != null && parentDockWindow.CanClose)
                            parentDockWindow.IsRibbonToggleButtonEnabled = 
                                !parentDockWindow.IsFloating || !parentDockWindow.IsOpened;
                    }
                }
            }

        }

        /// <summary>
        /// Lists the ParentDockWindows of the application's last opened window, or an empty array
        /// when there is none.
        /// </summary>
        private ParentDockWindow[] AllParentDocWindows
        {
            get
            {
                var daldarelWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
                if (daldarelWindow == null)
                    return new ParentDockWindow[] { };

                return daldarelWindow.ParentDockWindows;
            }
        }

        private bool AreAllWindowsClosed
        {
            // Windows that cannot close are ignored. The result is false when there is no last
            // opened window, when the list is empty or when its first entry is null, so the
            // disabling branch is skipped in those cases.
            get
            {
                var daldarelWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
                if (daldarelWindow == null)
                    return false;

                var parentDockWindows = daldarelWindow.ParentDockWindows;

                if (parentDockWindows.Length == 0)
                    return false;

                if (parentDockWindows[0] == null)
                    return false;

                bool areAllWindowsClosed = true;

                foreach (var parentDockWindow in parentDockWindows)
                {
                    if (parentDockWindow.CanClose && parentDockWindow.IsOpened)
                    {
                        areAllWindowsClosed = false;
                        break;
                    }
                }

                return areAllWindowsClosed;
            }
        }

        public void Dispose()
        {
            // Child widgets are disposed before the content widget that holds them.
            DisposeChildWidgets();

            var widget = Content as DockWidget;
            if (widget != null)
            {
                widget.Dispose();

                widget.ParentDockWindow = null;
            }

            // Disposing the subscription stops later DockParent changes from reaching
            // UpdateParentDockWindowProperties.
            if (subscriptionOfParent != null)
                subscriptionOfParent.Dispose();

            this.Content = null;

            GC.SuppressFinalize(this);
        }

        IDisposable? subscriptionOfParent;

        public void Open()
        {
            // open only if closed
            bool isOpened = this.DockParent != null;

            if (!isOpened)
            {
                // Stores the trimmed path that SetDockPath returns in place of the saved one.
                context.dockPath = this.SetDockPath(context.dockPath);
            }
        }

        public void Close()
        {
            ParentDockWindow dockItem = this;

            bool isOpened = dockItem.DockParent != null;

            // close only if opened
            if (isOpened)
            {
                // Removing the item changes DockParent, which triggers the subscription and so
                // UpdateParentDockWindowProperties.
                var indChild = dockItem.DockParent.DockChildren.IndexOf(dockItem as IDockGroup);

                dockItem.DockParent.DockChildren.RemoveAt(indChild);
            }
        }

        protected override void OnDockParentChanged()
        {
            base.OnDockParentChanged();

            // Each new parent refreshes the saved path.
            if (this.DockParent != null)
            {
                context.dockPath = this.GetDockPath();
            }

            // On macOS, floating is turned off each time the parent changes.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                CanFloat = false;
        }

        public IList<DockItemInfo> GetDockPath()
        {
            int ind = 0;

            IDockGroup? dockItem = this;

            List<DockItemInfo> refList = new List<DockItemInfo>();

            // Walks from the item up to the root, inserting each level at the front so the list
            // runs from the root down. Each entry holds the parent group, the child's index in it,
            // the parent's orientation (Horizontal unless the parent is a StackDockGroup) and the
            // size coefficient at that index. For example, an item at index 1 of a vertical stack
            // that is child 0 of the root yields the root entry with index 0, then the stack entry
            // with index 1 and Vertical.
            while (dockItem.DockParent != null)
            {
                try
                {
                    ind = dockItem.DockParent.DockChildren.IndexOf(dockItem);

                    GridLength sizeCoeff = dockItem.DockParent.GetSizeCoeff(ind);

                    Orientation orient = Orientation.Horizontal;

                    var stackGroup = dockItem.DockParent as StackDockGroup;
                    if (stackGroup != null)
                        orient = stackGroup.TheOrientation;

                    refList.Insert
                    (
                        0,
                        new DockItemInfo(dockItem.DockParent, ind, orient, sizeCoeff)
                    );

                    dockItem = dockItem.DockParent;
                }
                catch
                {
                    // Any failure during the walk discards the partial path rather than keeping a
                    // broken one.
                    refList.Clear();
                    break;
                }
            }

            // With no parent, or after a failure, the path falls back to a single entry: the root
            // group, index 0, Horizontal and one star.
            if (refList.Count == 0)
            {
                IDockGroup prentDockWindow = this.GetDockGroupRoot();

                GridLength sizeCoeff = new GridLength(1, GridUnitType.Star);

                Orientation orient = Orientation.Horizontal;

                refList.Insert
                (
                    0,
                    new DockItemInfo(prentDockWindow, 0, orient, sizeCoeff)
                );
            }

            return refList;
        }

        public IList<DockItemInfo> SetDockPath(IList<DockItemInfo> path)
        {
            var dockWidget = this.Content as DockWidget;
            RootDockGroup dockRoot = dockWidget.ParentWindow.RootDockGroup;

            List<DockItemInfo> list = new List<DockItemInfo>();

            DockItemInfo dockPath;
            // Goes from the deepest saved entry toward the root and reinserts the item into the
            // first group that is still visible and either is the current root or still has a
            // parent.
            for (int ind = path.Count - 1; ind >= 0; ind--)
            {
                dockPath = path[ind];

                if (dockPath.parent.IsDockVisible)
                {
                    if (dockPath.parent == dockRoot || dockPath.parent.DockParent != null)
                    {
                        var stackGroup = dockPath.parent as StackDockGroup;
                        if (stackGroup != null)
                        {
                            // Saved indexes past the end are clamped: a saved index of 3 in a
                            // stack that now has 2 children inserts the item at 2.
                            int ind1 =
                            (
                                (dockPath.index <= stackGroup.DockChildren.Count) ? dockPath.index : stackGroup.DockChildren.Count
                            );

                            stackGroup.DockChildren.Insert(ind1, this);

                            // Restores the size coefficient that was saved as height.
                            stackGroup.SetSizeCoeff(ind1, dockPath.height);
                        }
                        else
                        {
                            var tabbedGroup = dockPath.parent as TabbedDockGroup;
                            if (tabbedGroup != null)
                            {
                                int ind1 =
                                (
                                    (dockPath.index <= tabbedGroup.DockChildren.Count) ? dockPath.index : tabbedGroup.DockChildren.Count
                                );

                                tabbedGroup.DockChildren.Insert(ind1, this);
                            }
                            else if (dockPath.parent == dockRoot)
                            {
                                // item is the empty space at this moment
                                var stem = dockRoot.DockChildren[0];
                                // The root itself was chosen. If its first child can hold items,
                                // the item goes to that child's front; otherwise the child and the
                                // item are wrapped in a new horizontal stack with star sizes.
                                if (stem is StackDockGroup || stem is TabbedDockGroup)
                                {
                                    stem.DockChildren.Insert(0, this);
                                }
                                else
                                {
                                    dockRoot.DockChildren.RemoveAt(0);

                                    StackDockGroup newStackGroup = new StackDockGroup()
                                    {
                                        TheOrientation = Orientation.Horizontal
                                    };

                                    newStackGroup.DockChildren.Add(stem);
                                    newStackGroup.DockChildren.Add(this);

                                    dockRoot.DockChildren.Add(newStackGroup);

                                    dockRoot.SetSizeCoeff(0, new GridLength(1, GridUnitType.Star));
                                    dockRoot.SetSizeCoeff(1, new GridLength(1, GridUnitType.Star));
                                }
                            }
                        }

                        // Keeps the entries from the root down to the group used and drops deeper
                        // levels. For example, with three entries and a match at ind 1, entries 0
                        // and 1 are returned.
                        for (int ind1 = 0; ind1 <= ind; ind1++)
                        {
                            list.Add(path[ind1]);
                        }

                        break;
                    }
                }
            }

            // No usable group was found, so the item goes first into the root's first child and
            // the path becomes a single root entry.
            if (list.Count == 0)
            {
                dockRoot.DockChildren[0].DockChildren.Insert(0, this);

                GridLength height = new GridLength(1, GridUnitType.Star);
                Orientation orientation = Orientation.Horizontal;

                list.Insert
                (
                    0,
                    new DockItemInfo(dockRoot, 0, orientation, height)
                );

            }

            return list;
        }

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);
        }

        public void OnHelpButtonClick()
        {
            // Runs the help action of the cached widget under the shared write lock.
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (contentDockWidget != null)
                    contentDockWidget.OnHelp();
            }
        }


        /// <summary>
        /// Set while a dock manager is attached and cleared on detach.
        /// </summary>
        DockWidget? contentDockWidget = null;

        void DisposeChildWidgets()
        {
            var allChildWidgets = GetAllChildWidgets();

            foreach (var childWidget in allChildWidgets)
            {
                childWidget.Dispose();
            }
        }

        List<IChildWidget> GetAllChildWidgets()
        {
            List<IChildWidget> allChildWidgets = new List<IChildWidget>();

            var content = this.Content as DockWidget;

            GetAllChildWidgets(ref allChildWidgets, content);

            return allChildWidgets;
        }

        void GetAllChildWidgets(ref List<IChildWidget> refAlChildWidgets, ILogical? parent)
        {
            // Walks the content's logical tree depth-first, collects every IChildWidget and
            // descends only into children that are Visuals.
            foreach (var child in parent.GetLogicalChildren())
            {
                if (child != null && child is IChildWidget)
                    refAlChildWidgets.Add(child as IChildWidget);

                if (child is Visual)
                    GetAllChildWidgets(ref refAlChildWidgets, child);
            }
        }
    }
}
