using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace evraRex.TreeListview
{
    /// <summary>
    /// The tree a TreeList shows: the children of an item, the top items for null.
    /// </summary>
    public interface ITreeModel
    {
        IEnumerable GetChildren(object parent);
    }

    /// <summary>
    /// A ListView showing a tree: each row is a TreeNode, and the row's cells bind to the node's
    /// model object (Tag). Expanding a node puts its children's rows right after its own, so row
    /// order is tree order.
    /// </summary>
    public class TreeList : ListView
    {
        private ITreeModel _model;
        private TreeNode _root;

        public TreeList()
        {
            ItemsSource = Rows;
        }

        internal ObservableCollection<TreeNode> Rows { get; } = new ObservableCollection<TreeNode>();

        /// <summary>Setting it shows the model's top items.</summary>
        public ITreeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                Rows.Clear();
                _root = new TreeNode(this, null);
                _root.IsExpanded = true;
            }
        }

        /// <summary>The top nodes.</summary>
        public ReadOnlyCollection<TreeNode> Nodes
        {
            get { return _root.Nodes; }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, ((TreeNode)item).Tag);
        }
    }

    public class TreeNode
    {
        private readonly TreeList _tree;
        private ReadOnlyCollection<TreeNode> _nodes;
        private bool _isExpanded;

        internal TreeNode(TreeList tree, object tag)
        {
            _tree = tree;
            Tag = tag;
        }

        /// <summary>The model object of this row.</summary>
        public object Tag { get; }

        public ReadOnlyCollection<TreeNode> Nodes
        {
            get
            {
                return _nodes ?? (_nodes = _tree.Model.GetChildren(Tag).Cast<object>()
                    .Select(child => new TreeNode(_tree, child)).ToList().AsReadOnly());
            }
        }

        /// <summary>Shows or hides the rows of the nodes below.</summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded)
                    return;
                foreach (var node in ShownBelow().ToList())
                    _tree.Rows.Remove(node);
                _isExpanded = value;
                int row = _tree.Rows.IndexOf(this) + 1;
                foreach (var node in ShownBelow())
                    _tree.Rows.Insert(row++, node);
            }
        }

        private IEnumerable<TreeNode> ShownBelow()
        {
            return _isExpanded ? Nodes.SelectMany(node => node.ShownBelow().Prepend(node)) : Enumerable.Empty<TreeNode>();
        }
    }
}
