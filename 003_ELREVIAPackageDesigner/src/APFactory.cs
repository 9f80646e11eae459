/*
 * Gives the package designer static access to host services (engine, message service and storage,
 * frame form, package engine, library manager, target settings, device repository and several
 * factories) without passing them around. APEnvironment builds one DependencyBag lazily on first
 * use, and every member then reads the matching provider property of that bag. DependencyBag asks
 * the component model to fill its attributed properties when it is constructed. Reset drops the
 * bag so that the next access builds and injects a new one.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.TargetSettings;
using _3S.ElreVia.Core.Views;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.LibManObject;
using _3S.ElreVia.PackageManagement;

namespace ELREVIA.PackageDesigner
{
    [ExcludeFromCodeCoverage]
    internal static class APEnvironment
    {
        /// <summary>
        /// Reading any member first forces s_bag.Value, so the first use of any service constructs
        /// and injects the whole bag rather than just the one provider it needs.
        /// </summary>
        public static IEngine11 Engine => s_bag.Value.EngineProvider.Value;

        public static IMessageServiceWithKeys2 MessageService => s_bag.Value.MessageServiceProvider.Value;

        public static IMessageStorage MessageStorage => s_bag.Value.MessageStorageProvider.Value;

        /// <summary>
        /// Only FrameForm guards against a missing provider: it yields null when no frame form
        /// proxy was injected, while the other members dereference their provider directly.
        /// </summary>
        public static IWinFormWrapper FrameForm => s_bag.Value.FrameFormProxy?.FrameForm;

        public static IPackageEngine11 PackageEngine => s_bag.Value.PackageEngineProvider.Value;

        /// <summary>
        /// Callers that already hold a service reference keep it; only lookups made after Reset go
        /// through the newly built bag.
        /// </summary>
        public static void Reset()
        {
            s_bag = new System.Lazy<DependencyBag>(() => new DependencyBag());
        }

        /// <summary>
        /// The factory members call Create or TryCreate on every call instead of reading a shared
        /// Value, so each call asks the provider again.
        /// </summary>
        public static IEnumerable<IDeviceDescriptionConverterFactory> CreateDeviceDescriptionConverterFactories() => s_bag.Value.DeviceDescriptionConverterFactoriesProvider.Create();

        public static IManagedLibraryManager8 ManagedLibraryMgr => s_bag.Value.ManagedLibraryMgrProvider.Value;

        public static ITargetSettingsManager TargetSettingsMgr => s_bag.Value.TargetSettingsMgrProvider.Value;

        /// <summary>
        /// The type GUID is passed straight to the any-instance provider, which selects the
        /// implementation to create for it.
        /// </summary>
        public static ILibraryPlaceholderResolution TryCreateLibraryPlaceholderResolution(System.Guid typeGuid) => s_bag.Value.AnyLibraryPlaceholderResolutionProvider.TryCreate(typeGuid);

        public static IObjectFactory CreateDeviceObjectFactory() => s_bag.Value.DeviceObjectFactoryProvider.Create();

        public static ILibraryPlaceholderResolution CreatePlaceholderResolution() => s_bag.Value.PlaceholderResolutionProvider.Create();

        public static IDeviceRepository4 DeviceRepository => s_bag.Value.DeviceRepositoryProvider.Value;

        /// <summary>
        /// Lazy&lt;T&gt; with only a factory uses its thread-safe default mode, so concurrent first
        /// accesses still construct a single bag.
        /// </summary>
        private static System.Lazy<DependencyBag> s_bag = new System.Lazy<DependencyBag>(() => new DependencyBag());
    }

    [ExcludeFromCodeCoverage]
    internal sealed class DependencyBag : IDependencyInjectable
    {
        /// <summary>
        /// Injection runs inside the constructor, so all provider properties are filled before the
        /// Lazy hands the bag out; their private setters leave no other way to assign them.
        /// </summary>
        public DependencyBag()
        {
            ComponentModel.Singleton.InjectDependencies(this, GetType());
        }

        /// <summary>
        /// Nothing to do once injection finishes, because the properties are only read later
        /// through APEnvironment.
        /// </summary>
        public void InjectionComplete()
        {
        }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IEngine11> EngineProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IMessageServiceWithKeys2> MessageServiceProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IMessageStorage> MessageStorageProvider { get; private set; }

        [InjectFrameForm]
        public IWinFormWrapperProxy FrameFormProxy { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IPackageEngine11> PackageEngineProvider { get; private set; }

        [InjectMultipleInstances(Optional = true)]
        public IMultipleInstancesProvider<IDeviceDescriptionConverterFactory> DeviceDescriptionConverterFactoriesProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IManagedLibraryManager8> ManagedLibraryMgrProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<ITargetSettingsManager> TargetSettingsMgrProvider { get; private set; }

        [InjectAnyInstance]
        public IAnyInstanceProvider<ILibraryPlaceholderResolution> AnyLibraryPlaceholderResolutionProvider { get; private set; }

        /// <summary>
        /// Unlike the shared providers above, these two are not marked Shared and are used through
        /// Create() rather than Value.
        /// </summary>
        [InjectSingleInstance]
        public ISingleInstanceProvider<IObjectFactory> DeviceObjectFactoryProvider { get; private set; }

        [InjectSingleInstance]
        public ISingleInstanceProvider<ILibraryPlaceholderResolution> PlaceholderResolutionProvider { get; private set; }

        [InjectSingleInstance(Shared = true)]
        public ISharedSingleInstanceProvider<IDeviceRepository4> DeviceRepositoryProvider { get; private set; }
    }
}
