// Stand-in for Prism.Wpf's regions (Prism.Regions): a region is a ContentControl or ItemsControl
// named by the RegionManager.RegionName attached property; views are built by the container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prism.Ioc;

namespace Prism.Regions
{
    /// <summary>Key/value pairs handed over by a navigation; a key may be added more than once, and the first one is read.</summary>
    public class NavigationParameters : List<KeyValuePair<string, object>>
    {
        public void Add(string key, object value) => Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => this.Any(p => p.Key == key);

        public T GetValue<T>(string key)
        {
            foreach (var p in this)
                if (p.Key == key) return (T)p.Value;
            return default(T);
        }
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters;
        }

        public NavigationParameters Parameters { get; }
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject obj) => (string)obj.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject obj, string value) => obj.SetValue(RegionNameProperty, value);

        /// <summary>View names given to RegisterForNavigation (and dialog names), with their types.</summary>
        internal static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>();

        private static readonly Dictionary<string, Region> Regions = new Dictionary<string, Region>();
        private static readonly List<KeyValuePair<string, Type>> RegisteredViews = new List<KeyValuePair<string, Type>>();

        /// <summary>A new region receives the views registered for its name.</summary>
        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var region = new Region((FrameworkElement)d);
            Regions[(string)e.NewValue] = region;
            foreach (var view in RegisteredViews.Where(v => v.Key == (string)e.NewValue).ToList())
                region.Add(ContainerLocator.Container.Resolve(view.Value));
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            RegisteredViews.Add(new KeyValuePair<string, Type>(regionName, viewType));
            if (Regions.TryGetValue(regionName, out Region region))
                region.Add(ContainerLocator.Container.Resolve(viewType));
            return this;
        }

        public void RequestNavigate(string regionName, string source) => RequestNavigate(regionName, source, new NavigationParameters());

        /// <summary>
        /// Reuses a view of the target type that accepts the navigation (or is not navigation aware),
        /// else builds one; the active view gets OnNavigatedFrom and the target OnNavigatedTo, with
        /// one NavigationContext.
        /// </summary>
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            if (!Regions.TryGetValue(regionName, out Region region) || !ViewTypes.TryGetValue(source, out Type viewType)) return;
            var context = new NavigationContext(navigationParameters ?? new NavigationParameters());
            object view = region.Views.FirstOrDefault(v => v.GetType() == viewType &&
                Aware(v).All(a => a.IsNavigationTarget(context)));
            if (view == null)
            {
                view = ContainerLocator.Container.Resolve(viewType);
                region.Add(view);
            }
            if (region.ActiveView != null)
                foreach (INavigationAware aware in Aware(region.ActiveView)) aware.OnNavigatedFrom(context);
            region.Activate(view);
            foreach (INavigationAware aware in Aware(view)) aware.OnNavigatedTo(context);
        }

        /// <summary>The view and its DataContext, where they are navigation aware.</summary>
        private static IEnumerable<INavigationAware> Aware(object view) =>
            new[] { view, (view as FrameworkElement)?.DataContext }.OfType<INavigationAware>().Distinct();

        private class Region
        {
            private readonly FrameworkElement _host;

            public Region(FrameworkElement host)
            {
                _host = host;
            }

            public List<object> Views { get; } = new List<object>();

            public object ActiveView { get; private set; }

            /// <summary>An items control shows every view; a content control shows the first until another is activated.</summary>
            public void Add(object view)
            {
                Views.Add(view);
                if (_host is ItemsControl items) items.Items.Add(view);
                if (ActiveView == null) Activate(view);
            }

            public void Activate(object view)
            {
                ActiveView = view;
                if (_host is ContentControl content) content.Content = view;
                if (_host is Selector selector) selector.SelectedItem = view;
            }
        }
    }
}
