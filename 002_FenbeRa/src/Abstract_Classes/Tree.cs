/*
 * Keeps a tree of TreeNode objects under one fixed root, passing add, insert, remove and clear to
 * that root and reporting node changes, additions and removals through the tree's own delegates.
 * Init_Node is attached to each initialized node's NodeAdded event, so any node that event passes
 * in is wired up the same way and given this tree as ParentTree; Deinit_Node undoes this on
 * removal. AllNodes walks the nodes below the root depth-first without recursion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace FenbeRa.Abstract_Classes;

public class Tree : ReactiveUI.ReactiveObject
{
    public delegate void DChanged(TreeNode node);
    public delegate void DNodeAdded(TreeNode node);
    public delegate void DNodeRemoved(TreeNode node);

    public DChanged NodeChanged;
    public DNodeAdded NodeAdded;
    public DNodeRemoved NodeRemoved;

    public Tree()
    {
        // The root already exists from its field initializer, so it gets wired up here before any
        // delegate subscribers exist.
        Init_Node(Root);

        var InfiniteStructure = 100;
        var _defaultStructure = new List<Type>[1];
        _defaultStructure[0] = new List<Type>();
        // Builds one level listing TreeNode 100 times; the setter then puts one more TreeNode
        // first, giving 101 entries.
        for(int i=0;i<InfiniteStructure;i++)
        {
            _defaultStructure[0].Add(typeof(TreeNode));
        }

        AllowedStructure = _defaultStructure;
    }

    private TreeNode _root = new TreeNode();
    public TreeNode Root
    {
        get => _root;
    }


    private List<Type>[] _allowedStructure = new List<Type>[0];
    public List<Type>[] AllowedStructure
    {
        internal get => _allowedStructure;
        set
        {
            // Each level is copied into a new list, so later edits to the caller's lists do not
            // reach the tree.
            _allowedStructure = new List<Type>[value.Length];

            for (int i = 0; i < value.Length; i++)
            {
                var _l0 = value[i];
                var _l1 = new List<Type>();
                foreach (var type in _l0)
                {
                    _l1.Add(type);
                }
                _l1.Insert(0,typeof(TreeNode));

                _allowedStructure[i] = _l1;
            }
        }
    }
    public int Count => _root.Count;
    public IEnumerable<TreeNode> Nodes => _root.Nodes;
    public IEnumerable<TreeNode> AllNodes
    {
        get
        {
            int i;
            var _l0 = _root;
            // Stack of child indexes along the path; the leading 0 is popped when climbing out of
            // the root.
            var _l1 = new List<int>();
            _l1.Add(0);

            i = 0;

            // Pre-order: with children A(B) and C this yields A, B, C but never the root; the loop
            // stops when climbing past the root reaches a null ParentNode.
            while (_l0 != null)
            {
                if (i < _l0.Count)
                {
                    _l1.Add(i);
                    _l0 = _l0[i];
                    i = 0;
                    yield return _l0;

                    continue;
                }
                else
                {
                    i = _l1[_l1.Count - 1];
                    _l1.RemoveAt(_l1.Count - 1);
                    _l0 = _l0.ParentNode;

                    i++;
                }
            }
        }
    }

    public TreeNode[] InitNodes
    {
        set
        {
            foreach (var node in value)
            {
                Add(node);
            }
        }
    }

    public virtual void Add(TreeNode node)
    {
        _root.Add(node);
    }
    public virtual void Insert(int index, TreeNode node)
    {
        _root.Insert(index, node);
    }
    public virtual void Remove(TreeNode node)
    {
        if (_root.Remove(node) == true)
        {
            return;
        }

        // Returning right after a removal stops the AllNodes walk once the tree has been changed.
        foreach (var _node in AllNodes)
        {
            if (_node.Remove(node) == true)
            {
                return;
            }
        }
    }
    public virtual void Remove(List<TreeNode> nodes)
    {
        _root.Remove(nodes);
    }
    public virtual void Clear()
    {
        _root.Clear();
    }
    public bool IsAllowedToAdd(TreeNode node)
    {
        return _root.IsAllowedToAdd(node);
    }

    private void Init_Node(TreeNode node)
    {
        node.Changed += new TreeNode.DChanged(Node_Changed);
        node.NodeAdded += new TreeNode.DNodeAdded(Init_Node);
        node.NodeRemoved += new TreeNode.DNodeRemoved(Deinit_Node);
        node.ParentTree = this;
        foreach (var _node in node.AllNodes)
        {
            _node.ParentTree = this;
        }

        NodeAdded?.Invoke(node);
    }

    private void Deinit_Node(TreeNode node)
    {
        // Removal with new delegate instances works because delegates compare equal by target and
        // method.
        node.Changed -= new TreeNode.DChanged(Node_Changed);
        node.NodeAdded -= new TreeNode.DNodeAdded(Init_Node);
        node.NodeRemoved -= new TreeNode.DNodeRemoved(Deinit_Node);
        node.ParentTree = null;
        foreach (var _node in node.AllNodes)
        {
            _node.ParentTree = null;
        }

        NodeRemoved?.Invoke(node);
    }

    private void Node_Changed(TreeNode node)
    {
        NodeChanged?.Invoke(node);
    }
}
