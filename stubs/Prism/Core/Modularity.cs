// Stand-in for Prism's modularity (Prism.Modularity): a module registers its types, then is initialized.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleCatalog
    {
        IModuleCatalog AddModule(Type moduleType);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        public List<Type> Modules { get; } = new List<Type>();

        public IModuleCatalog AddModule(Type moduleType)
        {
            Modules.Add(moduleType);
            return this;
        }

        /// <summary>Builds each module through the container, in the order added; each registers its types, then is initialized.</summary>
        public void Initialize(IContainerExtension container)
        {
            foreach (Type type in Modules)
            {
                var module = (IModule)container.Resolve(type);
                module.RegisterTypes(container);
                module.OnInitialized(container);
            }
        }
    }
}
