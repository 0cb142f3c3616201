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
        /// Code-behind only loads the XAML; the layout is an empty Grid.
        /// </summary>
        public FeatureMainView()
        {
            InitializeComponent();
        }
    }
}
