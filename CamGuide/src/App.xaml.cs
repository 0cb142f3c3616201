using CamGuide.Core.Data;
using CamGuide.ViewModels;
using CamGuide.Views;
using Prism.Ioc;
using Service.Camera.Implementations;
using Service.Core.Interfaces.Camera;
using Service.Core.Interfaces.Log;
using Service.Core.Interfaces.ProjectHelper;
using Service.Log.Implementations;
using Service.ProjectHelper.PrismHelpers;
using Service.ProjectHelper.WindowHelpers;
using System.Threading;
using System.Windows;
using UI.DisplayView.Module;
using UI.FeatureView.Module;
using UI.RibbonMenu.Module;

namespace CamGuide
{
    /// <summary>
    /// CamGuide's start: one instance only; the display, ribbon and feature modules; the services
    /// as singletons; the shell.
    /// </summary>
    public partial class App : PrismApplicationHelper
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            SettingMinMaxThread();
            AddInversionModule<DisplayViewModule>()
                .AddInversionModule<RibbonMenuModule>()
                .AddInversionModule<FeatureViewModule>();
            // Runs Prism's start (RegisterTypes, modules, CreateShell) unless CamGuide already runs.
            CheckApplicationIsRunning(e, "CamGuide");
        }

        protected override Window CreateShell() => Container.Resolve<ShellWindow>();

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<ICameraService, CameraService>();
            containerRegistry.RegisterSingleton<ILogService, LogService>();
            containerRegistry.RegisterInstance(SynchronizationContext.Current);
            containerRegistry.RegisterSingleton<IWindowService, WindowService>();
            // The explorer's view model is shared with the ForceIP dialog that it opens.
            containerRegistry.RegisterSingleton<DeviceViewModel>();
            containerRegistry.RegisterDialog<ForceIPDeviceDialog>(ContentNames.ForceIPDeviceDialogContent);
        }
    }
}
