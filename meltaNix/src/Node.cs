/*
 * A tree item for the main window's TreeView, holding a name, icon path, kind, optional device
 * info and links to its parent and children. Only IconPath and Name raise PropertyChanged through
 * SetProperty; the other properties are plain auto-properties. AddChild appends a child and sets
 * its Parent, keeping both directions linked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PvDotNet;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace meltaNix
{
    public class Node : INotifyPropertyChanged
    {
        #region Bindable Properties
        public string IconPath
        {
            get { return _iconPath; }
            set { SetProperty(ref _iconPath, value); }
        }
        private string _iconPath;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        private string _name;

        /// <summary>
        /// Holds the interface Name on network interface nodes; other nodes leave it null.
        /// </summary>
        public string ID
        {
            get; set;
        }

        public ItemType ItemType
        {
            get; set;
        }

        /// <summary>
        /// The private setter is used only by the constructor, so bindings see one collection for
        /// the node's lifetime.
        /// </summary>
        public ObservableCollection<Node> Children
        {
            get { return _children; }
            private set { SetProperty(ref _children, value); }
        }
        private ObservableCollection<Node> _children = null;
        /// <summary>
        /// Set by AddChild, and null on a tree's top node.
        /// </summary>
        public Node Parent { get; set; }

        public PvDeviceInfo DeviceInfo { get; set; }
        #endregion

        public Node()
        {
            this.Children = new ObservableCollection<Node>();
        }

        public void AddChild(Node child)
        {
            try
            {
                this.Children.Add(child);
                child.Parent = this;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName]String propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Equal values return false without raising the event.
        /// </summary>
        protected virtual bool SetProperty<T>(
            ref T member, T value, [CallerMemberName]String propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(member, value)) { return false; }

            member = value;
            this.NotifyPropertyChanged(propertyName);

            return true;
        }
        #endregion
    }

    // TreeViewItem display types 
    public enum ItemType
    {
        /// <summary>
        /// Interface kinds come first, then device kinds, then the opened variants for devices
        /// shown as open. Each has its own icon in MainWindow.SetIconPath.
        /// </summary>
        InterfaceGEV,
        InterfaceU3V,
        DeviceGEV,
        DeviceU3V,
        OpenedGEV,
        OpenedU3V,
    }

}
