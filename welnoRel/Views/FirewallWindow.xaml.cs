using System;
using System.Linq;
using System.Windows;

namespace welnoRel.Views
{
    /// <summary>
    /// Shows whether the firewall allows each program of the suite and adds or removes the selected
    /// rules, through the same netsh helpers of App that /install and /uninstall use.
    /// </summary>
    public partial class FirewallWindow : Window
    {
        /// <summary>
        /// One inbound rule, named and pointing at the program as App's /install names them.
        /// </summary>
        public class Rule
        {
            public string Name { get; set; }
            public string FilePath { get; set; }
            public bool Allowed { get; set; }
        }

        private static readonly string[] Programs = { "CamGuide", "meltaNix", "evraRex", "welnoRel", "talviZo" };

        private readonly string _binaries = (Environment.GetEnvironmentVariable("CVSCAM_ROOT") ?? "C:\\Program Files\\EVNEDOR\\solmetorCam") + "\\Binaries\\";

        private static App App
        {
            get { return (App)Application.Current; }
        }

        public FirewallWindow()
        {
            InitializeComponent();
            Refresh();
        }

        private void Refresh()
        {
            try
            {
                _rules.ItemsSource = Programs.Select(p => "SolmetorCam SDK " + p)
                    .Zip(Programs, (name, p) => new Rule { Name = name, FilePath = _binaries + p + ".exe", Allowed = App.CheckAllowedApp(name) })
                    .ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Applies the step to every selected rule, then reads all rules back.
        /// </summary>
        private void ForSelected(Action<Rule> action)
        {
            try
            {
                foreach (Rule rule in _rules.SelectedItems.Cast<Rule>().ToList())
                {
                    action(rule);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            Refresh();
        }

        private void OnAllowClick(object sender, RoutedEventArgs e)
        {
            ForSelected(r => App.AddAllowedApp(r.Name, r.FilePath));
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            ForSelected(r => App.RemoveAllowedApp(r.Name));
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            Refresh();
        }
    }
}
