using System.Windows;
using System.Windows.Controls;

namespace UI.FeatureView.Views
{
    /// <summary>
    /// Interaction logic for FeatureMainView.xaml
    /// </summary>
    public partial class FeatureMainView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML: the toolbar of the selected device's interface over
        /// FeatureViewRegion, which FeatureMainViewModel navigates.
        /// </summary>
        public FeatureMainView()
        {
            InitializeComponent();
        }
    }
}
