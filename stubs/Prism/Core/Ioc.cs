// Stand-in for Prism's container abstraction (Prism.Ioc) with the DryIoc container behind it: types,
// singletons and instances, constructor injection, and unregistered concrete types built on request.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry RegisterInstance(Type type, object instance);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    /// <summary>The container of the running application, for the parts that are not built by it.</summary>
    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; set; }
    }

    public class ContainerExtension : IContainerExtension
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public ContainerExtension()
        {
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
            RegisterInstance(typeof(IContainerExtension), this);
        }

        /// <summary>The instance is built on the first resolve and shared afterwards.</summary>
        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            var instance = new Lazy<object>(() => Create(to));
            lock (_factories) _factories[from] = () => instance.Value;
            return this;
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            lock (_factories) _factories[type] = () => instance;
            return this;
        }

        public object Resolve(Type type)
        {
            Func<object> factory;
            lock (_factories) _factories.TryGetValue(type, out factory);
            if (factory != null) return factory();
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException($"Unable to resolve {type.FullName}: it is not registered.");
            return Create(type);
        }

        /// <summary>Uses the public constructor with the most parameters, each resolved from the container.</summary>
        private object Create(Type type)
        {
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"Unable to resolve {type.FullName}: it has no public constructor.");
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) =>
            registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) =>
            registry.RegisterInstance(typeof(T), instance);
    }
}
