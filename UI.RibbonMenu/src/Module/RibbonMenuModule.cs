/*
 * Prism module that places the ribbon bar in RibbonMenuRegion once the module is initialised, and
 * registers the About dialog under its content name.
 */
using CamGuide.Core.Data;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using UI.RibbonMenu.Views;

namespace UI.RibbonMenu.Module
{
    public class RibbonMenuModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The view type is registered with the region, and Prism resolves and adds it when
            // that region is set up.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(RegionNames.RibbonMenuRegion, typeof(RibbonMenuBarView));
        }

        /// <summary>
        /// The Info command opens this dialog by name.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterDialog<AboutDialog>(ContentNames.AboutDialogContent);
        }
    }
}
