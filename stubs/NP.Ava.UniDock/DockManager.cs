// Stand-in for NP.Ava.UniDock's DockManager, written from the program's callers: it knows the groups and
// panels of the windows it serves, and saves and restores what of their layout the stand-in keeps (the
// shares of stacked groups, the selected tabs and, if asked, the windows' places and sizes).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace NP.Ava.UniDock
{
    public class DockManager : INotifyPropertyChanged
    {
        private readonly List<IDockGroup> _groups = new List<IDockGroup>();
        private bool _isInEditableState;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>True while the layout is being edited.</summary>
        public bool IsInEditableState
        {
            get => _isInEditableState;
            set
            {
                if (_isInEditableState == value)
                    return;
                _isInEditableState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInEditableState)));
            }
        }

        /// <summary>The groups and panels that use this manager.</summary>
        internal IEnumerable<IDockGroup> AllGroups => _groups;

        internal void Register(IDockGroup group)
        {
            if (!_groups.Contains(group))
                _groups.Add(group);
        }

        internal void Unregister(IDockGroup group) => _groups.Remove(group);

        public void SaveToFile(string filePath)
        {
            var root = new XElement("DockLayout");
            foreach (var group in _groups.Where(g => !string.IsNullOrEmpty(g.DockId)))
            {
                var e = new XElement("Group", new XAttribute("DockId", group.DockId));
                if (group is StackDockGroup stack)
                    e.Add(new XAttribute("Sizes", string.Join(";",
                        Enumerable.Range(0, stack.DockChildren.Count).Select(i => stack.GetSizeCoeff(i).ToString()))));
                if (group is TabbedDockGroup tabbed)
                    e.Add(new XAttribute("SelectedIndex", tabbed.SelectedIndex));
                root.Add(e);
            }
            foreach (var window in Windows())
            {
                var id = DockAttachedProperties.GetWindowId(window);
                if (string.IsNullOrEmpty(id))
                    continue;
                root.Add(new XElement("Window",
                    new XAttribute("WindowId", id),
                    new XAttribute("X", window.Position.X),
                    new XAttribute("Y", window.Position.Y),
                    new XAttribute("Width", window.Bounds.Width.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("Height", window.Bounds.Height.ToString(CultureInfo.InvariantCulture))));
            }
            new XDocument(root).Save(filePath);
        }

        /// <summary>Reads a file written by SaveToFile; throws when it cannot be read.</summary>
        public void RestoreFromFile(string filePath, bool restoreWindowGeometries = false)
        {
            var root = XDocument.Load(filePath).Root;
            if (root == null || root.Name != "DockLayout")
                throw new FormatException($"{filePath} holds no dock layout");

            foreach (var e in root.Elements("Group"))
            {
                var id = (string)e.Attribute("DockId");
                var group = _groups.FirstOrDefault(g => g.DockId == id);
                if (group is StackDockGroup stack && (string)e.Attribute("Sizes") is string sizes)
                {
                    var lengths = sizes.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(GridLength.Parse).ToList();
                    if (lengths.Count == stack.DockChildren.Count)
                        for (int i = 0; i < lengths.Count; i++)
                            stack.SetSizeCoeff(i, lengths[i]);
                }
                if (group is TabbedDockGroup tabbed && (int?)e.Attribute("SelectedIndex") is int selected)
                    tabbed.SelectedIndex = selected;
            }

            if (!restoreWindowGeometries)
                return;
            foreach (var e in root.Elements("Window"))
            {
                var id = (string)e.Attribute("WindowId");
                var window = Windows().FirstOrDefault(w => DockAttachedProperties.GetWindowId(w) == id);
                if (window == null)
                    continue;
                window.Position = new PixelPoint((int)e.Attribute("X"), (int)e.Attribute("Y"));
                window.Width = (double)e.Attribute("Width");
                window.Height = (double)e.Attribute("Height");
            }
        }

        private IEnumerable<Window> Windows() =>
            _groups.OfType<Visual>().Select(v => v.GetVisualRoot()).OfType<Window>().Distinct();
    }
}
