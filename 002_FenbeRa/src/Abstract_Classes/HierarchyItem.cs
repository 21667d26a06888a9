/*
 * A tree node that owns an ordered child list and a parent link, and reports its own edits through
 * three delegates. Changed fires for any property or child-list edit on this node, while
 * ChildAdded and ChildRemoved fire for each direct child attached or detached. Add, Insert,
 * Remove, Clear, the indexer setter and InitChildren edit the child list and set or clear the
 * child's parent link as they go. Counting and Contains recurse through descendants, and Draw is
 * an empty virtual hook that subclasses fill in to paint onto a SkiaSharp canvas.
 */
using System.Collections.Generic;
using ReactiveUI;
using SkiaSharp;

namespace FenbeRa.Abstract_Classes
{
    public class HierarchyItem : ReactiveObject
    {
        private bool _allowEditTitle;
        private bool _allowDelete;
        private bool _allowHidden;
        private bool _isHidden;
        private double _contentHeight;
        private HierarchyItem? _parent;
        private string _name = string.Empty;
        private List<HierarchyItem> _children = new();
        
        public delegate void DChanged(HierarchyItem item);
        public DChanged? Changed;
        
        public delegate void DChildAdded(HierarchyItem child);
        public DChildAdded? ChildAdded;
        
        public delegate void DChildRemoved(HierarchyItem child);
        public DChildRemoved? ChildRemoved;

        public virtual string Title
        {
            get => _name;
            // Every setter raises Changed even when the new value equals the old one.
            set
            {
                _name = value;
                Changed?.Invoke(this);
            }
        }
        
        public virtual bool AllowEdit
        {
            get => _allowEditTitle;
            set
            {
                _allowEditTitle = value;
                Changed?.Invoke(this);
            }
        }
        
        public virtual bool AllowDelete
        {
            get => _allowDelete;
            set
            {
                _allowDelete = value;
                Changed?.Invoke(this);
            }
        }
        public virtual bool AllowHidden
        {
            get => _allowHidden;
            set
            {
                _allowHidden = value;
                Changed?.Invoke(this);
            }
        }
        public virtual bool IsHidden
        {
            get => _isHidden;
            set
            {
                _isHidden = value;
                Changed?.Invoke(this);
            }
        }
        public virtual double ContentHeight
        {
            get => _contentHeight;
            set
            {
                _contentHeight = value;
                Changed?.Invoke(this);
            }
        }
        
        
        
        public int Count => _children.Count;
        /// <summary>
        /// Counts all descendants but not this item itself: a node with two children, one of which
        /// has three children of its own, gives (1 + 0) + (1 + 3) = 5.
        /// </summary>
        public int TotalCount
        {
            get
            {
                int ct = 0;
                foreach (var item in _children)
                    ct += 1 + item.TotalCount;
                return ct;
            }
        }

        /// <summary>
        /// A hidden item returns 0, but a hidden child still adds 1 to its parent while hiding its
        /// own descendants: visible children B with none and A hidden with 2 give (1 + 0) + (1 + 0)
        /// = 2.
        /// </summary>
        public int TotalVisibleCount
        {
            get
            {
                if (IsHidden) return 0;
                int ct = 0;
                foreach (var item in _children)
                    ct += 1 + item.TotalVisibleCount;
                
                return ct;
            }
        }
        
        public HierarchyItem? Parent => _parent;

        /// <summary>
        /// Replaces the whole child list. Old children are cleared recursively, reported removed
        /// and detached. New items are then attached in order with one ChildAdded each and a single
        /// Changed at the end. Unlike Add, this setter neither checks for duplicates nor removes an
        /// item from a previous parent, and a null value only empties the list.
        /// </summary>
        public HierarchyItem[] InitChildren
        {
            set
            {
                foreach (var c in _children)
                {
                    c.Clear();
                    ChildRemoved?.Invoke(c);
                    c._parent = null;
                }
                _children.Clear();

                if(value != null)
                {
                    foreach (var item in value)
                    {
                        _children.Add(item);
                        item._parent = this;
                        ChildAdded?.Invoke(item);
                    }
                }
                
                Changed?.Invoke(this);
            }
        }
        
        /// <summary>
        /// Yields through an iterator, so callers get an enumerable view rather than the underlying
        /// list.
        /// </summary>
        public IEnumerable<HierarchyItem> Children
        {
            get
            {
                foreach (var item in _children)
                    yield return item;
            }   
        }
        
        public HierarchyItem this[int index]
        {
            get => _children[index];
            // The old item is reported removed before its parent link is cleared, then the new
            // item is attached and reported. An index outside 0..Count-1 throws from the list
            // before any event fires.
            set
            {
                var item = _children[index];
                ChildRemoved?.Invoke(item);
                item._parent = null;
                
                _children[index] = value;
                value._parent = this;
                ChildAdded?.Invoke(value);
                Changed?.Invoke(this);
            }
        }

        /// <summary>
        /// Returns false only when item is already a direct child. An item under another parent is
        /// removed there first, which fires that parent's ChildRemoved, so a listener such as
        /// Hierarchy unhooks before the ChildAdded below hooks it again.
        /// </summary>
        public bool Add(HierarchyItem item)
        {
            if (_children.Contains(item))
                return false;
            
            if (item.Parent != null)
                item.Parent.Remove(item);

            _children.Add(item);
            item._parent = this;
            ChildAdded?.Invoke(item);
            Changed?.Invoke(this);
            
            return true;
        }
        
        /// <summary>
        /// Follows the same rules as Add. index may range from 0 to Count; otherwise List.Insert
        /// throws after any detach from a previous parent has already happened.
        /// </summary>
        public bool Insert(int index,HierarchyItem item)
        {
            if (_children.Contains(item))
                return false;
            
            if (item.Parent != null)
                item.Parent.Remove(item);
            
            _children.Insert(index,item);
            item._parent = this;
            ChildAdded?.Invoke(item);
            Changed?.Invoke(this);
            
            return true;
        }

        public bool Remove(HierarchyItem item)
        {
            if (!_children.Contains(item))
                return false;

            // The parent link is cleared only after the events, so ChildRemoved and Changed
            // handlers still see item.Parent as this node.
            _children.Remove(item);
            
            ChildRemoved?.Invoke(item);
            Changed?.Invoke(this);
            
            item._parent = null;

            return true;
        }

        
        
        
        /// <summary>
        /// Searches all descendants depth-first; a node does not count as containing itself.
        /// </summary>
        public bool Contains(HierarchyItem item)
        {
            foreach (var c in _children)
            {
                if (c == item)
                    return true;
                if (c.Contains(item))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Clears each child's subtree before reporting that child removed, so removals are
        /// reported deepest first, each while the child's Parent is still set.
        /// </summary>
        public void Clear()
        {
            foreach (var c in _children)
            {
                c.Clear();
                ChildRemoved?.Invoke(c);
                c._parent = null;
            }
            _children.Clear();
            
            Changed?.Invoke(this);
        }
        
        /// <summary>
        /// Does nothing here; a subclass receives the canvas and two rectangles to paint into.
        /// </summary>
        public virtual void Draw(SKCanvas dc, SKRect headerArea, SKRect contentArea)
        {

        }
    }
}
