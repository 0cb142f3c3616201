/*
 * Binds the description pane's XAML to the injected DescriptionViewModel, which fills Param and
 * Range from each SelectFeatureEvent.
 */
using CamGuide.ViewModels;
using System.Windows.Controls;

namespace CamGuide.Views
{
    /// <summary>
    /// The description pane in DescriptionViewRegion.
    /// </summary>
    public partial class DescriptionView : UserControl
    {
        public DescriptionView(DescriptionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
