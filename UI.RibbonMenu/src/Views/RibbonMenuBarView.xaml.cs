using System.Windows.Controls;

namespace UI.RibbonMenu.Views
{
    /// <summary>
    /// The ribbon in RibbonMenuRegion; its view model is RibbonMenuBarViewModel.
    /// </summary>
    public partial class RibbonMenuBarView : UserControl
    {
        public RibbonMenuBarView()
        {
            InitializeComponent();
        }
    }
}
