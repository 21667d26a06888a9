/*
 * Wraps a hidden root HierarchyItem so callers work with a list of top-level items. It relays
 * change, add and remove notifications from items below the root through its own ItemChanged,
 * ItemAdded and ItemRemoved delegates. The constructor hooks the root. Each child reported by a
 * hooked item's ChildAdded is hooked in turn, so subscriptions spread downward as children are
 * added, and ChildRemoved unhooks them. Children walks the tree in depth-first pre-order without
 * recursion.
 */
using System.Collections.Generic;
using ReactiveUI;

namespace FenbeRa.Abstract_Classes
{
    public class Hierarchy : ReactiveObject
    {
        private HierarchyItem _root = new();

        public Hierarchy()
        {
            // Hooks the root itself; ItemAdded has no subscribers yet, so nothing is reported for
            // the root.
            _root_ChildAdded(_root);
        }

        public HierarchyItem Root => _root;
        /// <summary>
        /// Pre-order walk that leaves out the root: for root children A (with child A1) and B it
        /// yields A, A1, B. walk stacks the sibling index of each ancestor level so the position
        /// can be restored when climbing back up.
        /// </summary>
        public IEnumerable<HierarchyItem> Children
        {
            get
            {
                if (_root.Count == 0) yield break;
                HierarchyItem item = _root[0];
                List<int> walk = new();
                int index = 0;
                while (true)
                {
                    yield return item;
                    if (item.Count > 0)
                    {
                        item = item[0];
                        walk.Add(index);
                        index = 0;
                        continue;
                    }

                    // Climbs until some ancestor has a next sibling; reaching the root, which has
                    // no Parent, ends the whole walk.
                    while (true)
                    {
                        HierarchyItem parent = item.Parent!;
                        index++;
                        if (index < parent.Count)
                        {
                            item = parent[index];
                            break;
                        }

                        item = parent;
                        if (item.Parent == null)
                            break;

                        index = walk[^1];
                        walk.RemoveAt(walk.Count - 1);
                    }
                    if (item.Parent == null)
                    {
                        item = null;
                        walk = null;
                        break;
                    }
                }
                
            }
        }

        public void Add(HierarchyItem item) => _root.Add(item);
        public void Insert(int index,HierarchyItem item) => _root.Insert(index,item);
        public void Remove(HierarchyItem item) => _root.Remove(item);
        public void Clear() => _root.Clear();

        public delegate void DChanged(HierarchyItem item);
        public DChanged? ItemChanged;
        
        public delegate void DChildAdded(HierarchyItem child);
        public DChildAdded? ItemAdded;
        
        public delegate void DChildRemoved(HierarchyItem child);
        public DChildRemoved? ItemRemoved;
        private void _root_ChildAdded(HierarchyItem child)
        {
            child.Changed += _root_Changed;
            child.ChildAdded += _root_ChildAdded;
            child.ChildRemoved += _root_ChildRemoved;
            ItemAdded?.Invoke(child);
        }

        private void _root_ChildRemoved(HierarchyItem child)
        {
            child.Changed -= _root_Changed;
            child.ChildAdded -= _root_ChildAdded;
            child.ChildRemoved -= _root_ChildRemoved;
            ItemRemoved?.Invoke(child);
        }

        private void _root_Changed(HierarchyItem item) => ItemChanged?.Invoke(item);
    }
}
