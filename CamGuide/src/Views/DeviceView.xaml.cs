/*
 * Binds the device explorer's XAML to the shared DeviceViewModel and hands a double-clicked node
 * to its Open.
 */
using CamGuide.Core.Data;
using CamGuide.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace CamGuide.Views
{
    /// <summary>
    /// The device explorer in DeviceViewRegion.
    /// </summary>
    public partial class DeviceView : UserControl
    {
        public DeviceView(DeviceViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// The sender's DataContext is the clicked item's DeviceNode; Open ignores category nodes.
        /// </summary>
        private void Node_MouseDoubleClick(object sender, RoutedEventArgs e) =>
            ((DeviceViewModel)DataContext).Open((DeviceNode)((FrameworkElement)sender).DataContext);
    }
}
