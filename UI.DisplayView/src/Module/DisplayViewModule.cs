using CamGuide.Core.Data;
using Prism.Ioc;
using Prism.Modularity;
using UI.DisplayView.Views;

namespace UI.DisplayView.Module
{
    public class DisplayViewModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        /// <summary>
        /// A device document navigates its region to these names with the DeviceNode.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<DisplayViewControl>(ContentNames.DisplayViewContent);
            containerRegistry.RegisterForNavigation<DisplaySplitViewControl>(ContentNames.DisplaySplitViewContent);
        }
    }
}
