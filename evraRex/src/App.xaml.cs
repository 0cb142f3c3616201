using System.Windows;

namespace evraRex
{
    /// <summary>
    /// The program's start: opens mainwindow.xaml (StartupUri).
    /// </summary>
    public partial class App : Application
    {
    }
}
