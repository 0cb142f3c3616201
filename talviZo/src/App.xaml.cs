using System.Windows;

namespace talviZo
{
    public partial class App : Application
    {
    }
}
