using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PelreRex.Controls
{
    /// <summary>
    /// A ListView that shows an ITreeModel as rows: Rows, the ItemsSource, holds the shown nodes in
    /// display order, and each row's DataContext is its TreeNode (the model's item is its Tag).
    /// The model is asked for the top-level items with a null parent.
    /// </summary>
    public class TreeList : ListView
    {
        private ITreeModel _model;

        public TreeList()
        {
            Rows = new ObservableCollectionAdv<TreeNode>();
            Root = new TreeNode(this, null, null);
            ItemsSource = Rows;
        }

        /// <summary>
        /// Raised, with the node as sender, when a property of a node's Tag changes.
        /// </summary>
        public event PropertyChangedEventHandler TagPropertyChanged;

        public ObservableCollectionAdv<TreeNode> Rows { get; }

        public TreeNode Root { get; private set; }

        public ReadOnlyCollection<TreeNode> Nodes => Root.Nodes;

        public TreeNode SelectedNode => SelectedItem as TreeNode;

        /// <summary>
        /// Setting it rebuilds every node from the model, all collapsed and visible.
        /// </summary>
        public ITreeModel Model
        {
            get { return _model; }
            set
            {
                foreach (var node in Root.AllChildren)
                    node.Unhook();
                _model = value;
                Root = new TreeNode(this, null, null);
                Rows.RemoveRange(0, Rows.Count);
                Rows.InsertRange(0, Root.RowsBelow());
            }
        }

        internal void OnTagPropertyChanged(TreeNode node, PropertyChangedEventArgs e) => TagPropertyChanged?.Invoke(node, e);
    }
}
