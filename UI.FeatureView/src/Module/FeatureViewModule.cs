using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using UI.FeatureView.Views;

namespace UI.FeatureView.Module
{
    public class FeatureViewModule : IModule
    {
        /// <summary>
        /// Places each control in its region as soon as that region is created, and shows the default
        /// view in FeatureViewRegion (the shell holds FeatureMainView by then).
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("DeviceFeatureViewRegion", typeof(DeviceFeatureViewControl));
            regionManager.RegisterViewWithRegion("StreamFeatureViewRegion", typeof(StreamFeatureViewControl));
            regionManager.RequestNavigate("FeatureViewRegion", UI.Constant.RegionName.FeatureMenu.DefaultView);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These names are the targets of RequestNavigate in FeatureMainViewModel; change both
            // sides together.
            containerRegistry.RegisterForNavigation<DeviceFeatureViewControl>("DeviceFeatureViewContent");
            containerRegistry.RegisterForNavigation<StreamFeatureViewControl>("StreamFeatureViewContent");
        }
    }
}
