using Unity;
using Unity.Lifetime;
using Utilities.Conversions;
using Utilities.Environmental;
using Utilities.Proxy;
using Utilities.System;

namespace Utilities
{
    /// <summary>
    /// Holds the add-in's one Unity container. The add-in's start (Connect.Initialize) calls
    /// Initialize before anything resolves from it; until then UnityContainer is null.
    /// </summary>
    public static class UnityUtils
    {
        public static IUnityContainer UnityContainer { get; private set; }

        /// <summary>
        /// Creates the container on the first call and registers the Utilities services that the
        /// other parts resolve (proxy choice, data folder, column letters). Later calls keep the
        /// container and everything registered in it.
        /// </summary>
        public static void Initialize()
        {
            if (UnityContainer != null)
            {
                return;
            }
            var container = new UnityContainer();
            container.RegisterType<ISysEnvironment, SysEnvironment>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISysDirectory, SysDirectory>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISysWebProxy, SysWebProxy>(new ContainerControlledLifetimeManager());
            container.RegisterType<IProxyHelper, ProxyHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IProxyPac, ProxyPac>(new ContainerControlledLifetimeManager());
            container.RegisterType<IProxySettings, ProxySettings>(new ContainerControlledLifetimeManager());
            container.RegisterType<IProxyUtils, ProxyUtils>(new ContainerControlledLifetimeManager());
            container.RegisterType<IEnvironmentUtils, EnvironmentUtils>(new ContainerControlledLifetimeManager());
            container.RegisterType<IConversionUtils, ConversionUtils>(new ContainerControlledLifetimeManager());
            UnityContainer = container;
        }
    }
}
