using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PelreRex.Controls
{
    /// <summary>
    /// One item of a TreeList's model. The node's children are loaded from the model when the node
    /// is made; a row is shown for it while it and its ancestors are visible and its ancestors are
    /// expanded. Tag is the model's item.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        private readonly TreeList _tree;
        private readonly List<TreeNode> _children = new List<TreeNode>();
        private bool _isExpanded;
        private bool _isVisible = true;

        internal TreeNode(TreeList tree, TreeNode parent, object tag)
        {
            _tree = tree;
            Parent = parent;
            Tag = tag;
            Nodes = new ReadOnlyCollection<TreeNode>(_children);

            if (tag is INotifyPropertyChanged notify)
                notify.PropertyChanged += OnTagPropertyChanged;

            if (tree.Model != null && tree.Model.HasChildren(tag))
            {
                foreach (var child in tree.Model.GetChildren(tag))
                    _children.Add(new TreeNode(tree, this, child));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Tag { get; }

        /// <summary>
        /// The tree's root node (Tag null, no row) for the top-level nodes.
        /// </summary>
        public TreeNode Parent { get; }

        /// <summary>
        /// Top-level nodes are level 0; the root is -1.
        /// </summary>
        public int Level => Parent == null ? -1 : Parent.Level + 1;

        public ReadOnlyCollection<TreeNode> Nodes { get; }

        public bool HasChildren => _children.Count > 0;

        /// <summary>
        /// Children are loaded with the node, so a node can be expanded exactly when it has any.
        /// </summary>
        public bool IsExpandable => HasChildren;

        public int VisibleChildrenCount => _children.Count(node => node.IsVisible);

        /// <summary>
        /// Every descendant, each node after its own descendants, so a pass over it sees a group's
        /// children settled before the group.
        /// </summary>
        public IEnumerable<TreeNode> AllChildren => _children.SelectMany(node => node.AllChildren.Concat(new[] { node }));

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                if (Parent != null && _isVisible && Parent.ChildrenShown)
                    ChangeRows(_tree.Rows.IndexOf(this) + 1, RowsBelow().ToList(), value);
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                if (Parent != null && Parent.ChildrenShown)
                    ChangeRows(RowIndex(), Block().ToList(), value);
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        private bool ChildrenShown => Parent == null || (_isVisible && _isExpanded && Parent.ChildrenShown);

        /// <summary>
        /// The rows shown under this node while it is expanded, in display order.
        /// </summary>
        internal IEnumerable<TreeNode> RowsBelow() => _children.Where(node => node.IsVisible).SelectMany(node => node.Block());

        private IEnumerable<TreeNode> Block() => _isExpanded ? new[] { this }.Concat(RowsBelow()) : new[] { this };

        /// <summary>
        /// Where this node's row is, or goes: after the parent's row (the root has none, so -1)
        /// and the blocks of the visible siblings before it.
        /// </summary>
        private int RowIndex()
        {
            int index = _tree.Rows.IndexOf(Parent) + 1;
            foreach (var sibling in Parent._children.TakeWhile(node => node != this))
                index += sibling.IsVisible ? sibling.Block().Count() : 0;
            return index;
        }

        private void ChangeRows(int index, List<TreeNode> rows, bool insert)
        {
            // One range operation, so the list raises a single reset and keeps its selection.
            if (insert)
                _tree.Rows.InsertRange(index, rows);
            else
                _tree.Rows.RemoveRange(index, rows.Count);
        }

        internal void Unhook()
        {
            if (Tag is INotifyPropertyChanged notify)
                notify.PropertyChanged -= OnTagPropertyChanged;
        }

        private void OnTagPropertyChanged(object sender, PropertyChangedEventArgs e) => _tree.OnTagPropertyChanged(this, e);

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
