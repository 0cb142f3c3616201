// Stand-in for Prism.Wpf and Prism.DryIoc.Wpf: dialogs, view-model wiring, the XAML command action,
// the navigation registrations and PrismApplication.
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Services.Dialogs;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Interactivity")]

namespace Prism.Ioc
{
    public static class ContainerRegistryWpfExtensions
    {
        /// <summary>Makes the view a target of RequestNavigate under the name (by default its type name).</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
        {
            RegionManager.ViewTypes[name ?? typeof(TView).Name] = typeof(TView);
            return registry;
        }

        /// <summary>Makes the view the content of IDialogService.ShowDialog under the name (by default its type name).</summary>
        public static IContainerRegistry RegisterDialog<TView>(this IContainerRegistry registry, string name = null) =>
            registry.RegisterForNavigation<TView>(name);
    }
}

namespace Prism.Services.Dialogs
{
    public interface IDialogService
    {
        void ShowDialog(string name);
    }

    public class DialogService : IDialogService
    {
        /// <summary>Shows the view registered under the name in a modal window titled by its view model's Title.</summary>
        public void ShowDialog(string name)
        {
            var view = (FrameworkElement)ContainerLocator.Container.Resolve(RegionManager.ViewTypes[name]);
            var window = new Window
            {
                Content = view,
                DataContext = view.DataContext,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current?.MainWindow,
            };
            window.SetBinding(Window.TitleProperty, new Binding("Title"));
            window.ShowDialog();
        }
    }
}

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj) => (bool)obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject obj, bool value) => obj.SetValue(AutoWireViewModelProperty, value);

        /// <summary>A.Views.X gets A.ViewModels.XViewModel (A.ViewModels.XModel when X ends in View), built by the container.</summary>
        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue) return;
            string name = d.GetType().FullName.Replace(".Views.", ".ViewModels.");
            Type viewModelType = d.GetType().Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
            if (viewModelType != null)
                ((FrameworkElement)d).DataContext = ContainerLocator.Container.Resolve(viewModelType);
        }
    }
}

namespace Prism.Interactivity
{
    /// <summary>Passes the event args to the command when no CommandParameter is set.</summary>
    public class InvokeCommandAction : Microsoft.Xaml.Behaviors.InvokeCommandAction
    {
        public InvokeCommandAction()
        {
            PassEventArgsToCommand = true;
        }
    }
}

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        /// <summary>
        /// Builds the container with the event aggregator, region manager and dialog service, then
        /// RegisterTypes, the module catalog, the shell, the modules, and shows the shell.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new ContainerExtension();
            Container = ContainerLocator.Container = container;
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IDialogService, DialogService>();
            RegisterTypes(container);
            var moduleCatalog = new ModuleCatalog();
            container.RegisterInstance<IModuleCatalog>(moduleCatalog);
            ConfigureModuleCatalog(moduleCatalog);
            Window shell = CreateShell();
            MainWindow = shell;
            moduleCatalog.Initialize(container);
            shell?.Show();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();
    }
}
