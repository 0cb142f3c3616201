/*
 * Swaps the main window for a container-resolved window of type TTo, posting the swap to the given
 * synchronization context instead of running it inline.
 */
using System.Threading;
using System.Windows;
using Prism.Ioc;
using Service.Core.Interfaces.ProjectHelper;

namespace Service.ProjectHelper.WindowHelpers;

public class WindowService(
    SynchronizationContext synchronizationContext,
    IContainerProvider containerProvider) : IWindowService
{
    public void Transit<TTo>() where TTo : Window =>
        synchronizationContext.Post(_ =>
        {
            // Resolving first means a failed resolve throws before the current main window is
            // closed.
            TTo toWindow = containerProvider.Resolve<TTo>();
            Application.Current.MainWindow.Close();
            toWindow.Show();
        },null);

}
