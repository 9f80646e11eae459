/*
 * Implements a small dependency container. Services are registered by type as singletons or
 * transients, and GetService resolves them. CreateInstance builds objects by choosing a public
 * constructor, placing caller-supplied arguments by type and asking the provider for every
 * remaining parameter. Resolution is recursive, because a created type's own parameters go back
 * through GetService. Registration is guarded by a lock, and each service type can be registered
 * only once.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace ELREVIA.PackageDesigner
{
    [ExcludeFromCodeCoverage]
    internal sealed class ServiceConfig
    {
        public Type ImplementationType { get; }
        public ServiceScope Scope { get; }
        public object Instance { get; set; }

        public ServiceConfig(Type implementationType, ServiceScope scope, object instance = null)
        {
            // Transient creation would ignore a prebuilt instance, so only singletons may carry
            // one.
            if (instance != null && (scope != ServiceScope.Singleton))
            {
                throw new ArgumentException(string.Format(
                    "Cannot register service with an instance if it is not of scope {0}", ServiceScope.Singleton));
            }

            ImplementationType = implementationType;
            Scope = scope;
            Instance = instance;
        }
    }

    [ExcludeFromCodeCoverage]
    public sealed class ServiceProvider : IServiceProvider
    {
        /// <summary>
        /// Makes the check-then-add in AddServiceConfig atomic, which the concurrent dictionary
        /// alone would not.
        /// </summary>
        private readonly object _lock = new object();
        private readonly ConcurrentDictionary<Type, ServiceConfig> _services = new ConcurrentDictionary<Type, ServiceConfig>();

        public object GetService(Type serviceType)
        {
            if (_services.TryGetValue(serviceType, out var config))
            {
                switch (config.Scope)
                {
                    case ServiceScope.Singleton:
                        // Locking on the config means concurrent first requests create the
                        // singleton only once.
                        lock (config)
                        {
                            if (config.Instance == null)
                            {
                                config.Instance = this.CreateInstance(config.ImplementationType);
                            }
                        }
                        return config.Instance;
                    case ServiceScope.Transient:
                        return this.CreateInstance(config.ImplementationType);
                }
            }
            // Unregistered types give null, which makes FillRemainingServices throw for a required
            // parameter.
            return null;
        }

        public ServiceProvider AddSingleton<TService>(TService instance)
            where TService : class
        {
            if (instance == null) throw new ArgumentNullException("instance");
            // The config is registered under TService but records the instance's runtime type.
            AddServiceConfig<TService>(new ServiceConfig(instance.GetType(), ServiceScope.Singleton, instance));
            return this;
        }

        public ServiceProvider AddSingleton<TService, TImplementation>()
            where TService : class
            where TImplementation : TService
        {
            AddServiceConfig<TService>(new ServiceConfig(typeof(TImplementation), ServiceScope.Singleton));
            return this;
        }

        public ServiceProvider AddTransient<TService>()
            where TService : class
        {
            // Registers the type as its own implementation.
            return this.AddTransient<TService, TService>();
        }

        public ServiceProvider AddTransient<TService, TImplementation>()
            where TService : class
            where TImplementation : TService
        {
            return AddServiceConfig<TService>(new ServiceConfig(typeof(TImplementation), ServiceScope.Transient));
        }

        public ServiceProvider AddTransient(Type serviceType)
        {
            return AddServiceConfig(new ServiceConfig(serviceType, ServiceScope.Transient), serviceType);
        }

        private ServiceProvider AddServiceConfig<TService>(ServiceConfig config)
        {
            return AddServiceConfig(config, typeof(TService));
        }

        private ServiceProvider AddServiceConfig(ServiceConfig config, Type serviceType)
        {
            lock (_lock)
            {
                if (_services.ContainsKey(serviceType))
                {
                    // A second registration for the same type is an error rather than a
                    // replacement.
                    throw new InvalidOperationException("Service type already registered");
                }
                _services[serviceType] = config;
            }

            return this;
        }
    }

    [ExcludeFromCodeCoverage]
    public static class ServiceProviderExtensions
    {
        public static TService CreateInstance<TService>(this IServiceProvider provider, params object[] additionalArgs)
            where TService : class
        {
            return CreateInstance(provider, typeof(TService), additionalArgs) as TService;
        }

        public static object CreateInstance(this IServiceProvider provider, Type instanceType, params object[] additionalArgs)
        {
            // Constructors are tried in the order reflection returns them. The first one whose
            // supplied arguments all find a slot is used, even if resolving its services then
            // fails.
            foreach (ConstructorInfo ctor in instanceType.GetConstructors().Where(c => !c.IsStatic))
            {
                ParameterInfo[] ctorParams = ctor.GetParameters();
                // A constructor with fewer parameters than supplied arguments cannot take them
                // all.
                if (ctorParams.Length >= additionalArgs.Length)
                {
                    var paramValues = new object[ctorParams.Length];

                    foreach (object additional in additionalArgs)
                    {
                        // A null argument has no type, and IsAssignableFrom(null) is false, so it
                        // is never placed and the count check below fails.
                        var additionalType = additional?.GetType();
                        for (int pi = 0; pi < ctorParams.Length; pi++)
                        {
                            // Each argument takes the first still-empty parameter it fits. For
                            // example, args ("x") against (IEngine e, string s) fill index 1 and
                            // leave index 0 to the provider.
                            if (paramValues[pi] == null && ctorParams[pi].ParameterType.IsAssignableFrom(additionalType))
                            {
                                paramValues[pi] = additional;
                                break;
                            }
                        }
                    }

                    // Counting non-null slots confirms that every supplied argument found its own
                    // parameter.
                    if (paramValues.Count(p => p != null) == additionalArgs.Length)
                    {
                        FillRemainingServices(provider, instanceType, ctorParams, paramValues);
                        return ctor.Invoke(paramValues);
                    }
                }
            }
            throw new InvalidOperationException(string.Format(
                "Could not find a matching constructor for {0}.", instanceType));
        }

        private static void FillRemainingServices(IServiceProvider provider, Type instanceType, ParameterInfo[] ctorParams, object[] paramValues)
        {
            for (int index = 0; index < ctorParams.Length; index++)
            {
                if (paramValues[index] == null)
                {
                    // Throws rather than passing null, naming the parameter type, the index and
                    // the type being built.
                    object svc = provider.GetService(ctorParams[index].ParameterType);
                    paramValues[index] = svc ?? throw new InvalidOperationException(
                        string.Format("Could not resolve parameter '{0}' at index {1} (Type: '{2}')",
                            ctorParams[index].ParameterType, index, instanceType));
                }
            }
        }
    }
}
