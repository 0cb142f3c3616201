using System.Windows;

namespace meltaNix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Does nothing; the main window is opened through StartupUri.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }

    }
}
