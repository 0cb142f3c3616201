using CamGuide.ViewModels;
using System.Windows.Controls;

namespace CamGuide.Views
{
    /// <summary>
    /// ForceIPDeviceDialogContent: a new address for the explorer's selected camera; the button
    /// applies it and closes the dialog.
    /// </summary>
    public partial class ForceIPDeviceDialog : UserControl
    {
        public ForceIPDeviceDialog(DeviceViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
