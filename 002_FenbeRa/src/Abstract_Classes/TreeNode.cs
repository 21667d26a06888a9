/*
 * Maintains an ordered tree in which each node owns a list of children and a back-reference to its
 * parent, and may hold a Tree whose AllowedStructure is an array of permitted type paths from root
 * to leaf. Structural edits (Add, Insert, Remove, Clear, InitNodes and the indexer) change the
 * child list and the parent link together and report through the NodeAdded, NodeRemoved and
 * Changed delegates. Add and Insert test a proposed child by building root-to-leaf traces of node
 * instances and prefix-matching them by type against the allowed paths. When a direct add fails,
 * Add can create an intermediate node from an allowed path and place it either under this node or
 * in this node's position under its parent.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenbeRa.Abstract_Classes
{
    public class TreeNode : ReactiveUI.ReactiveObject
    {
        public delegate void DChanged(TreeNode node);
        public delegate void DNodeAdded(TreeNode node);
        public delegate void DNodeRemoved(TreeNode node);

        /// <summary>
        /// Public delegate fields that are invoked only when non-null; because they are fields,
        /// assigning with = replaces all earlier handlers, while += chains them.
        /// </summary>
        public DChanged Changed;
        public DNodeAdded NodeAdded;
        public DNodeRemoved NodeRemoved;

        private string _title = string.Empty;
        private bool _allowMoving;
        private bool _allowEdit;
        private bool _allowDelete;
        private bool _allowHidden;
        private bool _isHidden;

        /// <summary>
        /// Add, Insert, Remove, Clear, InitNodes and the indexer set or clear each child's
        /// _parentNode in the same step as they change this list.
        /// </summary>
        private List<TreeNode> _childNodes = new List<TreeNode>();
        /// <summary>
        /// Only the internal ParentTree setter assigns this; while it is null, IsAllowedToAdd and
        /// IsAllowedToAddWithMissingNode accept any node.
        /// </summary>
        private Tree _parentTree = null;
        private TreeNode _parentNode = null;

        #region Construktor
        public TreeNode()
        {
            // Only AllowMoving starts true; the edit, delete and hidden flags keep their default
            // of false.
            AllowMoving = true;
        }
        #endregion

        #region Properties
        public virtual string Title
        {
            get { return _title; }
            set 
            { 
                _title = value;
                if (Changed != null) Changed(this);
            }
        }
        public virtual bool AllowEdit
        {
            get { return _allowEdit; }
            set 
            { 
                _allowEdit = value;
                if (Changed != null) Changed(this);
            }
        }
        public virtual bool AllowDelete
        {
            get { return _allowDelete; }
            set 
            { 
                _allowDelete = value;
                if (Changed != null) Changed(this);
            }
        }
        public virtual bool AllowMoving
        {
            get { return _allowMoving; }
            set { _allowMoving = value; }
        }
        public virtual bool AllowHidden
        {
            get { return _allowHidden; }
            set 
            { 
                _allowHidden = value;
                if (Changed != null) Changed(this);
            }
        }
        public virtual bool IsHidden
        {
            get { return _isHidden; }
            set 
            { 
                _isHidden = value;
                if (Changed != null) Changed(this);
            }
        }

        public int Count
        {
            get { return _childNodes.Count; }
        }
        /// <summary>
        /// Counts all descendants but not this node: two children, one with three children of its
        /// own, give 2 + 3 = 5.
        /// </summary>
        public int TotalCount
        {
            get
            {
                var count = 0;
                foreach (var child in _childNodes)
                    count += 1 + child.TotalCount;
                return count;
            }
        }
        /// <summary>
        /// A hidden node returns 0 for itself, but its parent's loop still adds 1 for it, so a
        /// hidden child counts once while its whole subtree is left out.
        /// </summary>
        public int TotalVisibleCount
        {
            get
            {
                if (IsHidden)
                    return 0;

                var count = 0;
                foreach (var child in _childNodes)
                    count += 1 + child.TotalVisibleCount;
                return count;
            }
        }

        public TreeNode ParentNode
        {
            get { return _parentNode; }
        }
        /// <summary>
        /// Walks ParentNode links upward and returns the topmost node, which is this node when it
        /// has no parent.
        /// </summary>
        public TreeNode RootNode
        {
            get
            {
                TreeNode node = this;
                while (node.ParentNode != null)
                {
                    node = node.ParentNode;
                }
                return node;
            }
        }
        public Tree ParentTree
        {
            get { return _parentTree; }
            internal set { _parentTree = value; }
        }
        /// <summary>
        /// Counts this node as well as every ancestor, so a root is level 1 and its children are
        /// level 2; IsAllowedToAddWithMissingNode uses this value as an index into an allowed path.
        /// </summary>
        public int Level
        {
            get
            {
                int counter = 0;
                TreeNode node = this;
                while (node != null)
                {
                    node = node.ParentNode;
                    counter++;
                }
                return counter;
            }
        }

        /// <summary>
        /// Write-only replacement of all children: old children are cleared recursively and
        /// reported as removed, and then the new array is added, with a single Changed at the end.
        /// </summary>
        public TreeNode[] InitNodes
        {
            set
            {
                foreach (var node in _childNodes)
                {
                    node.Clear();
                    if (NodeRemoved != null) NodeRemoved(node);
                    node._parentNode = null;
                }
                _childNodes.Clear();

                if (value != null)
                    foreach (var node in value)
                    {
                        // Nodes that fail IsAllowedToAdd are dropped without notice, and an
                        // accepted node is not detached from a parent it already has.
                        if (IsAllowedToAdd(node))
                        {
                            _childNodes.Add(node);
                            node._parentNode = this;
                            if (NodeAdded != null) NodeAdded(node);
                        }
                    }
                if (Changed != null) Changed(this);
            }
        }
        /// <summary>
        /// Yields lazily from the live child list, so adding or removing children of this node
        /// while enumerating makes the list enumerator throw.
        /// </summary>
        public IEnumerable<TreeNode> Nodes
        {
            get
            {
                foreach (var node in _childNodes)
                    yield return node;
            }
        }
        /// <summary>
        /// Breadth-first list of all descendants, excluding this node, ordered level by level and
        /// left to right within each level.
        /// </summary>
        public List<TreeNode> AllNodes
        {
            get
            {
                List<TreeNode> list = new List<TreeNode>();

                var levelList = new List<TreeNode>();
                levelList.Add(this);
                while (levelList.Count > 0)
                {
                    var new_levelList = new List<TreeNode>();
                    foreach (var level in levelList)
                    {
                        foreach (var node in level.Nodes)
                        {
                            new_levelList.Add(node);
                            list.Add(node);
                        }
                    }
                    levelList = new_levelList;
                }
                return list;
            }
        }
        public List<TreeNode> Leafs
        {
            get
            {
                List<TreeNode> list = new List<TreeNode>();
                foreach (var child in _childNodes)
                {
                    if (child.Count == 0) list.Add(child);
                }
                return list;
            }
        }
        /// <summary>
        /// Breadth-first search that returns the childless nodes below this one, or this node
        /// itself when it has no children.
        /// </summary>
        public List<TreeNode> AllLeafs
        {
            get
            {
                List<TreeNode> list = new List<TreeNode>();

                var levelList = new List<TreeNode>();
                levelList.Add(this);
                while (levelList.Count > 0)
                {
                    var new_levelList = new List<TreeNode>();
                    foreach (var level in levelList)
                    {
                        // Because a childless node is its own leaf, the permission checks still
                        // build one trace for a node that has no children.
                        if (level.Count == 0)
                        {
                            list.Add(level);
                            continue;
                        }
                            foreach (var node in level.Nodes)
                            {
                                new_levelList.Add(node);
                            }
                    }
                    levelList = new_levelList;
                }
                return list;
            }
        }
        public TreeNode this[int index]
        {
            get { return _childNodes[index]; }
            // Swaps in the new child at the same position; unlike Add, this step neither runs
            // IsAllowedToAdd nor detaches the value from any previous parent.
            set
            {
                var removed = _childNodes[index];
                if (NodeRemoved != null) NodeRemoved(removed);
                removed._parentNode = null;
                _childNodes[index] = value;
                value._parentNode = this;
                if (NodeAdded != null) NodeAdded(value);

                if (Changed != null) Changed(this);
            }
        }
        #endregion

        #region Funktionen
        /// <summary>
        /// Tries every node even after a failure, because &amp;= does not stop early; the result is
        /// true only if each Add succeeded.
        /// </summary>
        public bool Add(List<TreeNode> nodes)
        {
            bool returnValue = true;
            foreach (var node in nodes)
                returnValue &= Add(node);
            return returnValue;
        }
        public bool Add(TreeNode node)
        {
            if (IsAllowedToAdd(node))
            {
                // A node that is already a direct child is rejected instead of being added twice.
                if (_childNodes.Contains(node)) return false;

                //Safty: Secure only allowed Tree structure
                if (!IsAllowedToAdd(node)) return false;

                //Safty: Take Node out of other parent node
                if (node.ParentNode != null)
                    node.ParentNode.Remove(node);

                _childNodes.Add(node);
                node._parentNode = this;
                if (NodeAdded != null) NodeAdded(node);

                if (Changed != null) Changed(this);
                return true;
            }
            else
            {
                // Fallback path: look for an intermediate node type from an allowed path that
                // would make the structure valid under this node.
                TreeNode additionalNode;
                if (IsAllowedToAddWithMissingNode(out additionalNode, new List<TreeNode>() { node }))
                {
                    // The intermediate node is attached first, so that its ParentNode and Level
                    // are set before node is added beneath it.
                    Add(additionalNode);
                    additionalNode.Add(node);
                    return true;
                }
                else if (ParentNode != null)
                {
                    // Second fallback: the parent wraps both this node and the new node in a
                    // created node, which then takes this node's place in the parent.
                    TreeNode replaceParentNode;
                    if (ParentNode.IsAllowedToAddWithMissingNode(out replaceParentNode, new List<TreeNode>() { node }))
                    {
                        // The parent and the index must be saved first, because
                        // replaceParentNode.Add(this) removes this node from its parent and clears
                        // ParentNode.
                        var parentNode = ParentNode;
                        var index = ParentNode.IndexOf(this);
                        replaceParentNode.Add(this);
                        replaceParentNode.Add(node);
                        return parentNode.Insert(index, replaceParentNode);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same as the direct branch of Add, but places the node at index and has no fallback to
        /// intermediate nodes.
        /// </summary>
        public bool Insert(int index, TreeNode node)
        {
            if (_childNodes.Contains(node)) return false;

            //Safty: Secure only allowed Tree structure
            if (!IsAllowedToAdd(node)) return false;

            //Safty: Take Node out of other parent node (node=insert node)
            if (node.ParentNode != null)
                node.ParentNode.Remove(node);

            _childNodes.Insert(index, node);
            node._parentNode = this;
            if (NodeAdded != null) NodeAdded(node);

            if (Changed != null) Changed(this);
            return true;
        }
        /// <summary>
        /// Only direct children are removed; for a deeper descendant this returns false.
        /// </summary>
        public bool Remove(TreeNode node)
        {
            if (!_childNodes.Contains(node)) return false;

            _childNodes.Remove(node);
            if (NodeRemoved != null) NodeRemoved(node);

            // NodeRemoved and Changed run before _parentNode is cleared, so handlers still see the
            // node's old parent.
            if (Changed != null) Changed(this);
            node._parentNode = null;
            return true;
        }

        /// <summary>
        /// Depth-first: each child's subtree is handled before this node's own children, so every
        /// listed node is detached wherever it sits below this node, and nodes that are not found
        /// are ignored.
        /// </summary>
        public void Remove(List<TreeNode> removingNodes)
        {
            foreach (var child in _childNodes)
                child.Remove(removingNodes);
            foreach (var node in removingNodes)
                Remove(node);
        }
        /// <summary>
        /// Recurses first, so each descendant raises its own NodeRemoved and Changed before this
        /// node reports its direct children as removed.
        /// </summary>
        public void Clear()
        {
            foreach (var node in _childNodes)
            {
                node.Clear();
                if (NodeRemoved != null) NodeRemoved(node);
                node._parentNode = null;
            }
            _childNodes.Clear();

            if (Changed != null) Changed(this);
        }
        public int IndexOf(TreeNode node)
        {
            return _childNodes.IndexOf(node);
        }

        /// <summary>
        /// Depth-first search of all descendants; this node itself does not count as contained.
        /// </summary>
        public bool Contains(TreeNode node)
        {
            foreach (var child in _childNodes)
            {
                if (child == node) return true;
                if (child.Contains(node)) return true;
            }
            return false;
        }
        /// <summary>
        /// Is true when node is any ancestor of this one, and false when node is this node itself.
        /// </summary>
        public bool HasParent(TreeNode node)
        {
            TreeNode parent = ParentNode;
            while (parent != null)
            {
                if (parent == node) return true;
                parent = parent.ParentNode;
            }
            return false;
        }

        /// <summary>
        /// Empty virtual drawing hook for subclasses that render onto a SkiaSharp canvas.
        /// </summary>
        public virtual void Draw(SKCanvas canvas, SKRect headerArea, SKRect contentArea)
        { }

        /// <summary>
        /// Returns true as soon as the path to any one leaf of node matches an allowed path, so the
        /// remaining leaves are never checked.
        /// </summary>
        public bool IsAllowedToAdd(TreeNode node)
        {
            if (_parentTree == null) return true;

            foreach (var leaf in node.AllLeafs)
            {
                List<TreeNode> trace = new List<TreeNode>();
                TreeNode parentOfLeaf = leaf;
                while (parentOfLeaf != node)
                {
                    trace.Insert(0, parentOfLeaf);
                    parentOfLeaf = parentOfLeaf.ParentNode;
                }
                // The trace becomes root, ..., this, node, ..., leaf; for a root R with this node
                // as its child and node N holding leaf L, it is [R, this, N, L].
                trace.Insert(0, node);
                parentOfLeaf = this;
                while (parentOfLeaf != null)
                {
                    trace.Insert(0, parentOfLeaf);
                    parentOfLeaf = parentOfLeaf.ParentNode;
                }

                if (AllowedStructureContains(ParentTree.AllowedStructure, trace))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsAllowedToAdd(List<TreeNode> nodes)
        {
            foreach (var node in nodes)
                if (!IsAllowedToAdd(node))
                    return false;
            return true;
        }
        private static bool AllowedStructureContains(List<Type>[] allowedStructure, List<TreeNode> tracePath)
        {
            foreach (var path in allowedStructure)
            {
                if (AllowedStructureContains(path, tracePath))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Prefix match by type: an allowed path [A, B, C] accepts the traces [A] and [A, B],
        /// rejects [A, B, C, D] on length, and accepts subclasses at each position through
        /// IsAssignableFrom.
        /// </summary>
        private static bool AllowedStructureContains(List<Type> allowedStructure, List<TreeNode> tracePath)
        {
            if (allowedStructure.Count < tracePath.Count)
                return false;

            for (int i = 0; i < tracePath.Count; i++)
            {
                if (!allowedStructure[i].IsAssignableFrom(tracePath[i].GetType()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true with missingNode left null when there is no parent tree; otherwise the
        /// first allowed path in array order that fits wins.
        /// </summary>
        public bool IsAllowedToAddWithMissingNode(out TreeNode missingNode, List<TreeNode> nodes)
        {
            missingNode = null;

            if (_parentTree == null) return true;

            foreach (var allowedStr in _parentTree.AllowedStructure)
            {
                // This node sits at index Level - 1 of a trace, so allowedStr[Level] is the type
                // of the slot just below it; paths too short to have that slot are skipped.
                if (allowedStr.Count <= Level) continue;

                bool result = true;
                foreach (var node in nodes)
                {
                    bool lokResult = true;
                    foreach (var leaf in node.AllLeafs)
                    {
                        List<TreeNode> trace = new List<TreeNode>();
                        TreeNode parentOfLeaf = leaf;
                        while (parentOfLeaf != node)
                        {
                            trace.Insert(0, parentOfLeaf);
                            parentOfLeaf = parentOfLeaf.ParentNode;
                        }
                        trace.Insert(0, node);
                        // Each trace gets a new instance of the candidate type, created through
                        // its parameterless constructor, so that type matching has a real object
                        // at the inserted slot.
                        trace.Insert(0, (TreeNode)Activator.CreateInstance(allowedStr[Level]));
                        parentOfLeaf = this;
                        while (parentOfLeaf != null)
                        {
                            trace.Insert(0, parentOfLeaf);
                            parentOfLeaf = parentOfLeaf.ParentNode;
                        }


                        // Unlike IsAllowedToAdd, every leaf of every node must fit the candidate,
                        // and its trace may match any allowed path, not only allowedStr.
                        if (!AllowedStructureContains(ParentTree.AllowedStructure, trace))
                        {
                            lokResult = false;
                            break;
                        }
                    }

                    if (!lokResult)
                    {
                        result = false;
                        break;
                    }
                }

                if (result)
                {
                    // The caller receives a fresh instance, not one of the temporary trace
                    // instances.
                    missingNode = (TreeNode)Activator.CreateInstance(allowedStr[Level]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the parent, not this node, for an intermediate node, so the result would sit beside
        /// this node; a root always returns false.
        /// </summary>
        public bool IsAllowedToAddWithMovingDestination(out TreeNode newDestinationNode, List<TreeNode> nodes)
        {
            newDestinationNode = null;
            if (ParentNode == null) return false;

            if (!ParentNode.IsAllowedToAddWithMissingNode(out newDestinationNode, nodes))
                return false;
            return true;
        }

        public bool IsAllowedToAddWithReplaceNode(out TreeNode replacingNode, List<TreeNode> nodes)
        {
            if (ParentNode == null)
            {
                replacingNode = null;
                return false;
            }

            if (!ParentNode.IsAllowedToAddWithMissingNode(out replacingNode, nodes))
                return false;

            List<TreeNode> trace = new List<TreeNode>();
            TreeNode node = this;
            while (node != null)
            {
                trace.Insert(0, node);
                node = node.ParentNode;
            }
            trace.Add(replacingNode);
            trace.Add(this);

            AllowedStructureContains(ParentTree.AllowedStructure, trace);
            return false;
        }
        #endregion
    }
}
