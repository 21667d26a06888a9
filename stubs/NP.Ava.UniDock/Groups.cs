// Stand-in for NP.Ava.UniDock's RootDockGroup, StackDockGroup and TabbedDockGroup, written from the
// program's callers.
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;

namespace NP.Ava.UniDock
{
    /// <summary>The top of a window's dock tree; shows its children one over the other (normally one).</summary>
    public class RootDockGroup : DockGroupBase
    {
        /// <summary>The group's one child; setting it replaces whatever the group held.</summary>
        public IDockGroup TheChild
        {
            get => DockChildren.FirstOrDefault();
            set
            {
                DockChildren.Clear();
                if (value != null)
                    DockChildren.Add(value);
            }
        }

        protected override Control BuildHost()
        {
            var panel = new Panel();
            foreach (var child in DockChildren)
            {
                var shown = ShowChild(child);
                if (shown != null)
                    panel.Children.Add(shown);
            }
            return panel;
        }

        protected override void ReleaseHost(Control host)
        {
            var panel = (Panel)host;
            foreach (var c in panel.Children)
                ReleaseChild(c);
            panel.Children.Clear();
        }
    }

    /// <summary>Shows its children side by side (or one above another), with splitters between them.</summary>
    public class StackDockGroup : DockGroupBase
    {
        public static readonly StyledProperty<Orientation> TheOrientationProperty =
            AvaloniaProperty.Register<StackDockGroup, Orientation>(nameof(TheOrientation), Orientation.Vertical);

        /// <summary>The look of the header bars of the group's panels; kept for the program's templates.</summary>
        public static readonly StyledProperty<IControlTemplate> HeaderControlTemplateProperty =
            AvaloniaProperty.Register<StackDockGroup, IControlTemplate>(nameof(HeaderControlTemplate));

        private readonly List<GridLength> _sizeCoeffs = new List<GridLength>();

        public IControlTemplate HeaderControlTemplate
        {
            get => GetValue(HeaderControlTemplateProperty);
            set => SetValue(HeaderControlTemplateProperty, value);
        }

        public Orientation TheOrientation
        {
            get => GetValue(TheOrientationProperty);
            set => SetValue(TheOrientationProperty, value);
        }

        /// <summary>The share of the group's length that the child at index takes (1* unless set).</summary>
        public GridLength GetSizeCoeff(int index) =>
            index >= 0 && index < _sizeCoeffs.Count ? _sizeCoeffs[index] : new GridLength(1, GridUnitType.Star);

        public void SetSizeCoeff(int index, GridLength length)
        {
            while (_sizeCoeffs.Count <= index)
                _sizeCoeffs.Add(new GridLength(1, GridUnitType.Star));
            _sizeCoeffs[index] = length;
            Rebuild();
        }

        protected override void OnChildrenReset() => _sizeCoeffs.Clear();

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == TheOrientationProperty)
                Rebuild();
        }

        protected override Control BuildHost()
        {
            var grid = new Grid();
            bool horizontal = TheOrientation == Orientation.Horizontal;
            int cell = 0;
            for (int i = 0; i < DockChildren.Count; i++)
            {
                var shown = ShowChild(DockChildren[i]);
                if (shown == null)
                    continue;
                if (cell > 0)
                {
                    // A splitter between two children lets the user share the length between them.
                    var splitter = new GridSplitter
                    {
                        ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows
                    };
                    AddCell(grid, splitter, cell++, GridLength.Auto, horizontal);
                }
                AddCell(grid, shown, cell++, GetSizeCoeff(i), horizontal);
            }
            return grid;
        }

        private static void AddCell(Grid grid, Control c, int cell, GridLength length, bool horizontal)
        {
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition(length));
                Grid.SetColumn(c, cell);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition(length));
                Grid.SetRow(c, cell);
            }
            grid.Children.Add(c);
        }

        protected override void ReleaseHost(Control host)
        {
            var grid = (Grid)host;
            foreach (var c in grid.Children)
                ReleaseChild(c);
            grid.Children.Clear();
        }
    }

    /// <summary>Shows its children as tabs, each tab headed by the panel's Header.</summary>
    public class TabbedDockGroup : DockGroupBase
    {
        public static readonly StyledProperty<Dock> TabStripPlacementProperty =
            AvaloniaProperty.Register<TabbedDockGroup, Dock>(nameof(TabStripPlacement), Dock.Top);

        public static readonly StyledProperty<int> SelectedIndexProperty =
            AvaloniaProperty.Register<TabbedDockGroup, int>(nameof(SelectedIndex), 0, defaultBindingMode: BindingMode.TwoWay);

        public Dock TabStripPlacement
        {
            get => GetValue(TabStripPlacementProperty);
            set => SetValue(TabStripPlacementProperty, value);
        }

        public int SelectedIndex
        {
            get => GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>The panels shown as tabs: the group's DockChildren.</summary>
        public IList<IDockGroup> Items => DockChildren;

        protected override Control BuildHost()
        {
            var tabs = new TabControl
            {
                [!TabControl.TabStripPlacementProperty] = this[!TabStripPlacementProperty]
            };
            foreach (var child in DockChildren)
            {
                var tab = new TabItem();
                if (child is DockItem item)
                {
                    tab[!HeaderedContentControl.HeaderProperty] = item[!DockItem.HeaderProperty];
                    tab.Content = item;
                }
                else if (child is Control c)
                {
                    tab.Header = child.DockId;
                    tab.Content = c;
                }
                tabs.Items.Add(tab);
            }
            tabs.SelectedIndex = DockChildren.Count == 0 ? -1 : System.Math.Clamp(SelectedIndex, 0, DockChildren.Count - 1);
            tabs.SelectionChanged += (_, _) =>
            {
                if (tabs.SelectedIndex >= 0)
                    SetCurrentValue(SelectedIndexProperty, tabs.SelectedIndex);
            };
            return tabs;
        }

        protected override void ReleaseHost(Control host)
        {
            var tabs = (TabControl)host;
            foreach (var tab in tabs.Items.OfType<TabItem>())
                tab.Content = null;
            tabs.Items.Clear();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == SelectedIndexProperty && VisualChildren.FirstOrDefault() is TabControl tabs
                && tabs.SelectedIndex != SelectedIndex)
                tabs.SelectedIndex = SelectedIndex;
        }
    }
}
