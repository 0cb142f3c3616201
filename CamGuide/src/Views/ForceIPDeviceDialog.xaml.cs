using CamGuide.ViewModels;
using System.Windows;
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

        // A button with a command does not close its dialog by IsCancel, so the click closes it.
        private void ForceIp_Click(object sender, RoutedEventArgs e) => Window.GetWindow(this).Close();
    }
}
