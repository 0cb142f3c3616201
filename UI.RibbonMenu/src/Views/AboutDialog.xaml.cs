using System.Reflection;
using System.Windows.Controls;

namespace UI.RibbonMenu.Views
{
    /// <summary>
    /// AboutDialogContent: the program's name and version.
    /// </summary>
    public partial class AboutDialog : UserControl
    {
        public AboutDialog()
        {
            InitializeComponent();
            _version.Text = "Version " + Assembly.GetEntryAssembly()?.GetName().Version;
        }
    }
}
