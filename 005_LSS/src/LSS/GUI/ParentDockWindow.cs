/*
 * Wraps a DockWidget as a dock item and tracks three flags: whether it sits in the dock tree
 * (IsOpened), whether its dock root lies outside an LSSWindow (IsFloating), and whether its ribbon
 * toggle button is enabled. Opening puts it back into the tree along a saved path of DockItemInfo
 * entries, and closing removes it from its parent. The path is captured again whenever the dock
 * parent, IsActive or IsOpened change. A DockParent subscription recomputes the flags and then the
 * ribbon toggle state of every window of the last opened LSSWindow.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Rendering;
using Avalonia.Layout;
using NP.Ava.UniDock;
using ReactiveUI;
using Avalonia.VisualTree;
using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;

namespace LSS.GUI
{
    public class ParentDockWindow : DockItem, IDisposable
    {
        /// <summary>
        /// A set through the Avalonia property system takes the LockManager write lock before
        /// SetIsOpened, but the CLR IsOpened setter calls SetIsOpened without taking it.
        /// </summary>
        public static readonly DirectProperty<ParentDockWindow, bool> IsOpenedProperty =
            AvaloniaProperty.RegisterDirect<ParentDockWindow, bool>(nameof(IsOpened),
                o => o.IsOpened,
                (o, v) => { using (LockManager.Instance.WriteLock()) o.SetIsOpened(v); },
                unsetValue: false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// The value is computed and its setter ignores input, so bound controls learn of changes
        /// only through RaiseIsTitleBarVisibleProperty.
        /// </summary>
        public static readonly DirectProperty<ParentDockWindow, bool> IsTitleBarVisibleProperty =
            AvaloniaProperty.RegisterDirect<ParentDockWindow, bool>(nameof(IsTitleBarVisible),
                o => o.IsTitleBarVisible,
                (o, v) => {},
                unsetValue: false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// Property-system sets are ignored; the backing field changes only in
        /// UpdateParentDockWindowProperties.
        /// </summary>
        public static readonly DirectProperty<ParentDockWindow, bool> IsFloatingProperty =
            AvaloniaProperty.RegisterDirect<ParentDockWindow, bool>(nameof(IsFloating),
                o => o.IsFloating,
                (o, v) => {},
                unsetValue: false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        /// <summary>
        /// A set through the property system is discarded; only the CLR setter changes the value
        /// and raises the change.
        /// </summary>
        public static readonly DirectProperty<ParentDockWindow, bool> IsRibbonToggleButtonEnabledProperty =
            AvaloniaProperty.RegisterDirect<ParentDockWindow, bool>(nameof(IsRibbonToggleButtonEnabled),
                o => o.IsRibbonToggleButtonEnabled,
                (o, v) => {},
                unsetValue: false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

        private bool          isOpened;
        private bool          isFloating;
        private bool          isRibbonToggleButtonEnabled = true;
        /// <summary>
        /// Cached from Content when a dock manager is assigned, and cleared when it is removed;
        /// help requests go through this cache.
        /// </summary>
        private DockWidget    contentDockWidget;
        private IDisposable   subscriptionOfParent;
        /// <summary>
        /// Keeps the last dock path while the window is detached, so Open can put it back where it
        /// was.
        /// </summary>
        private DockWindowContext context = new DockWindowContext();
        public DockWindowContext DockWindowContext => context;
    
        public ParentDockWindow()
        {
            // WhenAnyValue also emits the current value, so the flags are computed once during
            // construction as well as on every later reparenting.
            subscriptionOfParent = this.WhenAnyValue(x => x.DockParent).Subscribe(x => {
                UpdateParentDockWindowProperties();
            });

            PropertyChanged += (sender, e) =>
            {
                // The path is refreshed only while attached; after detaching, the last captured
                // path stays in the context for Open to use.
                if (e.Property.Name == nameof(IsActive) || e.Property.Name == nameof(IsOpened)) {
                    if (DockParent == null) return;
                    context.dockPath = GetDockPath();
                }
                else if (e.Property.Name == nameof(TheDockManager)) {
                    // Docked and Undocked are paired with the arrival and removal of the dock
                    // manager, acting on the same cached widget.
                    if (TheDockManager != null) {
                        contentDockWidget = Content as DockWidget;
                        contentDockWidget?.Docked();
                    }
                    else {
                        contentDockWidget?.Undocked();
                        contentDockWidget = null;
                    }
                }
            };            
        }

        public bool IsOpened
        {
            get => isOpened;
            set => SetIsOpened(value);
        }

        public void RaiseIsTitleBarVisibleProperty()
        {
            // The old value is passed as the opposite of the current one, so a change notification
            // is raised even though no field changed.
            RaisePropertyChanged(IsTitleBarVisibleProperty, !IsTitleBarVisible, IsTitleBarVisible);
        }
        private void SetIsOpened(bool value)
        {
            if (value == IsOpened) return;
            // The field is set before Open or Close; their reparenting re-enters SetIsOpened
            // through the DockParent subscription, and the equality check above stops it there.
            SetAndRaise(IsOpenedProperty, ref isOpened, value);
            if (value) {
                Open();
                var dockWidget = Content as DockWidget;
                dockWidget.ParentDockWindow = this;
                dockWidget.ParentWindow.RequestOfLayoutChangeEvent();
            }
            else {
                Close();
                var dockWidget = Content as DockWidget;
                // The parent window is read before ParentDockWindow is cleared, and its layout is
                // then asked to update.
                var parentWindow = dockWidget.ParentWindow;
                dockWidget.ParentDockWindow = null;
                parentWindow.RequestOfLayoutChangeEvent();
                isOpened = false;
            }
        }

        public bool IsFloating
        {
            get => isFloating;
            set {} 
        }

        public bool IsTitleBarVisible 
        {
            get {
                var dockWindow = Content as DockWidget;
                if (dockWindow == null || dockWindow.ParentWindow == null)
                    return true;
                // Only a MainWindow host ties title bar visibility to IsMainTopBarsVisible; no
                // widget, no parent window or any other window gives true.
                return dockWindow.ParentWindow is MainWindow.MainWindow ? dockWindow.ParentWindow.AppContext.IsMainTopBarsVisible : true;
            }
        }

        public bool IsHelpVisible
        {
            get {
                var dockWindow = Content as DockWidget;
                return dockWindow != null ? dockWindow.IsHelpVisible : false;
            }
        }

        public bool IsRibbonToggleButtonEnabled
        {
            get => isRibbonToggleButtonEnabled;
            set 
            {
                // Raises a change only on a real transition, so writing the same value twice is
                // silent.
                if (isRibbonToggleButtonEnabled == value)
                    return;
                bool oldValue = isRibbonToggleButtonEnabled;
                isRibbonToggleButtonEnabled = value;
                RaisePropertyChanged(IsRibbonToggleButtonEnabledProperty, oldValue, value);
            }
        }

        private void UpdateParentDockWindowProperties()
        {
            // When the parent disappears from outside, this runs SetIsOpened(false); Close then
            // does nothing because DockParent is already null.
            IsOpened = (DockParent != null);
            var root = DockGroupTreeUtils.GetDockGroupRoot(this) as RootDockGroup;
            bool newIsFloating = false;
            if (root != null)
            {
                var visualRoot = root.GetVisualRoot();
                // Floating means the root group is hosted outside an LSSWindow; with no
                // RootDockGroup, the window counts as not floating.
                newIsFloating = !(visualRoot is LSSWindow);
            }
            isFloating = newIsFloating;
            RaisePropertyChanged(IsFloatingProperty, !newIsFloating, newIsFloating);

            // When no closable window is open, every closable toggle is disabled; window flags set
            // in the constructor can affect this.
            if (AreAllWindowsClosed) {
                foreach (var x in AllParentDocWindows) {
                    if (x != null && x.CanClose)
                        x.IsRibbonToggleButtonEnabled = false;
                }
                return;
            }
            foreach (var x in AllParentDocWindows) {
                if (x != null && x.CanClose)
                    x.IsRibbonToggleButtonEnabled = !x.IsFloating || !x.IsOpened;
            }
        }

        /// <summary>
        /// Windows of the last opened window when it is an LSSWindow, otherwise an empty array, so
        /// the loops above do nothing.
        /// </summary>
        ParentDockWindow[] AllParentDocWindows 
            => ApplicationController.GetInstance().Context.LastOpenedWindow is LSSWindow lastWindow
                ? lastWindow.ParentDockWindows
                : new ParentDockWindow[0];
        
        /// <summary>
        /// True only when at least one window exists and no closable one is open; windows with
        /// CanClose false are ignored. For example, two closable closed windows plus one open
        /// non-closable window give true. No window, an empty array or a null first slot give
        /// false.
        /// </summary>
        bool AreAllWindowsClosed {
            get {
                var activeWindow = ApplicationController.GetInstance().Context.LastOpenedWindow;
                if (activeWindow == null) return false;
                var pdw = activeWindow.ParentDockWindows;
                if (pdw.Length == 0) return false;
                if (pdw[0] == null) return false; 
                bool allWindowsClosed = true;
                foreach (var x in pdw) {
                    if (x.CanClose && x.IsOpened) {
                        allWindowsClosed = false;
                        break;
                    }
                }
                return allWindowsClosed;
            }
        }

        public void Dispose()
        {
            // Child widgets are disposed first, while Content still links them, because the search
            // walks Content's logical tree.
            DisposeChildWidgets();
            var childDockGroup = Content as DockWidget;
            if (childDockGroup != null)
            {
                childDockGroup.Dispose();
                childDockGroup.ParentDockWindow = null;
            }
            subscriptionOfParent?.Dispose();
            Content = null;
            GC.SuppressFinalize(this);
        }

        public void Open()
        {
            // Only a detached window is inserted; the saved path is replaced by the shorter path
            // that was actually used.
            if (DockParent == null) {
                context.dockPath = SetDockPath(context.dockPath);
            }
        }

        public void Close()
        {
            if (DockParent != null) {
                // Removing the window from its parent's children detaches it, which fires the
                // DockParent subscription.
                var index = DockParent.DockChildren.IndexOf(this);
                DockParent.DockChildren.RemoveAt(index);
            }
        }

        protected override void OnDockParentChanged()
        {
            base.OnDockParentChanged();
            // When attached, the path is captured again. On macOS, CanFloat is reset to false on
            // every reparenting.
            if (DockParent != null) {
                context.dockPath = GetDockPath();
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                CanFloat = false;
        }

        /// <summary>
        /// Walks from this item up to the root and records, for each ancestor, this branch's index,
        /// that ancestor's size coefficient and its orientation (horizontal unless it is a
        /// StackDockGroup). Entries are inserted at the front, so the root comes first: root &gt;
        /// stack &gt; tabbed &gt; this gives [root, stack, tabbed].
        /// </summary>
        public IList<DockItemInfo> GetDockPath()
        {
            int index = 0;
            List<DockItemInfo> list = new List<DockItemInfo>();
            for (IDockGroup dockGroup = this; dockGroup.DockParent != null; dockGroup = dockGroup.DockParent)                 
            {            
                try
                {                    
                    index = dockGroup.DockParent.DockChildren.IndexOf(dockGroup);                
                    GridLength height = DockGroupHelper.GetSizeCoeff(dockGroup.DockParent, index);
                    Orientation orientation = Orientation.Horizontal;
                    var stackDockGroup = dockGroup.DockParent as StackDockGroup;
                    if (stackDockGroup != null)
                        orientation = stackDockGroup.TheOrientation;
                    list.Insert(0, new DockItemInfo(dockGroup.DockParent, index, orientation, height));
                }
                catch
                {
                    // Any exception during the walk discards the partial path, so the fallback
                    // below is used.
                    list.Clear(); 
                    break;
                }
            }

            // A detached window or a failed walk gives a single entry for the dock root at index 0
            // with a 1* size.
            if (list.Count == 0) {
                IDockGroup root = DockGroupTreeUtils.GetDockGroupRoot(this);
                GridLength height = new GridLength(1, GridUnitType.Star);
                Orientation orientation = Orientation.Horizontal;
                list.Insert(0, new DockItemInfo(root, 0, orientation, height));
            }

            return list;
        }

        /// <summary>
        /// Scans the path from the innermost parent outward and inserts the window into the first
        /// group that is visible and still attached or is the content's root group. It returns the
        /// path prefix up to that entry. For example, with [root, stack, tabbed] where the tab
        /// group was removed but the stack remains, the window goes into the stack at its saved
        /// index and [root, stack] is returned.
        /// </summary>
        public IList<DockItemInfo> SetDockPath(IList<DockItemInfo> path)
        {
            var dockWidget = Content as DockWidget;
            RootDockGroup rootDockGroup = dockWidget.ParentWindow.RootDockGroup;
            var newPath = new List<DockItemInfo>();
            for (int i = path.Count - 1; i >= 0; --i)
            {
                DockItemInfo currItem = path[i];                
                if (currItem.parent.IsDockVisible && (currItem.parent == rootDockGroup || currItem.parent.DockParent != null))
                {                                    
                    StackDockGroup stackDockGroup = currItem.parent as StackDockGroup;
                    if (stackDockGroup != null)
                    {
                        // Saved indexes past the end are clamped, so index 5 in a group of 3
                        // children becomes 3 and the window is appended.
                        int index = currItem.index <= stackDockGroup.DockChildren.Count ? currItem.index : stackDockGroup.DockChildren.Count;
                        stackDockGroup.DockChildren.Insert(index, this);
                        // For a stack, the saved size coefficient is put back at the new index.
                        DockGroupHelper.SetSizeCoeff(stackDockGroup, index, currItem.height);
                    }
                    else
                    {
                        TabbedDockGroup tabbedDockGroup = currItem.parent as TabbedDockGroup;
                        if (tabbedDockGroup != null)
                        {
                            int index = currItem.index <= tabbedDockGroup.DockChildren.Count ? currItem.index : tabbedDockGroup.DockChildren.Count;
                            tabbedDockGroup.DockChildren.Insert(index, this);
                        }
                        else if (currItem.parent == rootDockGroup)
                        {
                            IDockGroup theOnlyChild = rootDockGroup.DockChildren[0];
                            // If the root's first child is already a group, the window goes to its
                            // front. Otherwise that child and the window are wrapped together in a
                            // new horizontal stack.
                            if ((theOnlyChild is StackDockGroup) || (theOnlyChild is TabbedDockGroup)) {
                                theOnlyChild.DockChildren.Insert(0, this);
                            }
                            else {
                                rootDockGroup.DockChildren.RemoveAt(0);
                                var newStackDockGroup = new StackDockGroup() { TheOrientation = Orientation.Horizontal };
                                newStackDockGroup.DockChildren.Add(theOnlyChild);
                                newStackDockGroup.DockChildren.Add(this);
                                rootDockGroup.DockChildren.Add(newStackDockGroup);
                                DockGroupHelper.SetSizeCoeff(rootDockGroup, 0, new GridLength(1, GridUnitType.Star));
                                DockGroupHelper.SetSizeCoeff(rootDockGroup, 1, new GridLength(1, GridUnitType.Star));
                            }
                        }
                    }
                    for (int j = 0; j <= i; j++)
                        newPath.Add(path[j]);
                    break;
                }                 
            }

            // if no path is restored
            if (newPath.Count == 0 ) {
                // With no usable entry, the window goes to the front of the root's first child,
                // and a root entry at index 0 becomes the new path.
                rootDockGroup.DockChildren[0].DockChildren.Insert(0, this);
                newPath.Insert(0, new DockItemInfo(rootDockGroup, 0, Orientation.Horizontal, new GridLength(1, GridUnitType.Star))); 
            }

            return newPath;
        }

        protected override void OnSizeChanged(SizeChangedEventArgs e)
        {
            base.OnSizeChanged(e);
        }
        
        public void OnHelpButtonClick()
        {
            // Runs under the write lock on the cached widget, so nothing happens before a dock
            // manager is assigned.
            using (LockManager.Instance.WriteLock()) {
                contentDockWidget?.OnHelp();
            }
        }

        void DisposeChildWidgets() 
        {
            var childWidgets = GetAllChildWidgets();
            foreach (var childWidget in childWidgets)
            {
                childWidget.Dispose();
            }
        }

        List<IChildWidget> GetAllChildWidgets() 
        {
            var alChildWidgets = new List<IChildWidget>();
            GetAllChildWidgets(ref alChildWidgets, Content as DockWidget);
            return alChildWidgets;
        }

        /// <summary>
        /// Recursive depth-first walk of the logical tree. A child that is an IChildWidget is
        /// collected, and a child that is a Visual is searched further, so one can be both
        /// collected and searched.
        /// </summary>
        void GetAllChildWidgets(ref List<IChildWidget> refAlChildWidgets, ILogical parent)
        {
            var children = parent.GetLogicalChildren(); 
            foreach (var child in children)
            {
                if (child is IChildWidget)
                    refAlChildWidgets.Add(child as IChildWidget);
                if (child is Visual)
                    GetAllChildWidgets(ref refAlChildWidgets, child);
            }
        }
    }
}
