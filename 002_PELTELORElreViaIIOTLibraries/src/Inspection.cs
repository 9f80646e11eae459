/*
 * Resolves a fixed set of library placeholder names to concrete libraries and tracks, for each
 * application of a device, whether any of those libraries is linked. APEnvironment lazily builds
 * one DependencyBag whose injected providers supply the shared services. LibraryPlaceholders
 * answers resolution requests from its static table and registers a property factory with the
 * library collector. MetricsProvider fills the MetricsStore singleton per device and application:
 * Initialize stores the project and device, CodeChanged later recomputes or resets entries, and
 * Metrics reads them back. IsLibrarySignatureUsed decides usage by matching compile-context
 * signature library paths against the same table.
 */
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.TargetSettings;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.LibManObject;
using PELTELOR.ElreVia.IIOTLibraries.Properties;
using _3S.ElreVia.LibraryDependencyInspection;
using _3S.ElreVia.LicenseManagement;
using _3S.ElreVia.ObjectManagerUtilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using _3S.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.IIOTLibraries
{
	/// <summary>
	/// Each property reads the provider's Value on every access, so nothing here caches the service
	/// itself; the first access to any property constructs the DependencyBag.
	/// </summary>
	internal static class APEnvironment
	{
		public static ILibManCollectorPropertiesProvider LibCollector => s_bag.Value.LibCollectorProvider.Value;
		public static IObjectManager ObjectMgr => s_bag.Value.ObjectMgrProvider.Value;
		public static IEngine Engine => s_bag.Value.EngineProvider.Value;
		public static ILanguageModelManager LanguageModelMgr => s_bag.Value.LanguageModelMgrProvider.Value;
		public static ILibraryLoader3 LibraryLoader => s_bag.Value.LibraryLoaderProvider.Value;

		public static IObjectManagerUtilities ObjectMgrUtilities => s_bag.Value.ObjectMgrUtilitiesProvider.Value;

		public static IDeviceManager10 DeviceMgrOrNull => s_bag.Value.DeviceMgrProvider.Value;

		/// <summary>
		/// Lazy defers the injection until a service is first needed.
		/// </summary>
		private static Lazy<DependencyBag> s_bag = new Lazy<DependencyBag>(() => new DependencyBag());

	}

	internal class DependencyBag : IDependencyInjectable
	{
		/// <summary>
		/// Injection fills every attributed provider property below before the constructor returns,
		/// so the bag is usable as soon as the Lazy hands it out.
		/// </summary>
		public DependencyBag()
		{
			ComponentModel.Singleton.InjectDependencies(this, GetType());
		}

		public void InjectionComplete() { }

		#region Injection

		[InjectSingleInstanceAttribute(Shared = true)]
		public ISharedSingleInstanceProvider<ILibManCollectorPropertiesProvider> LibCollectorProvider { get; private set; }

		[InjectSingleInstanceAttribute(Shared = true)]
		public ISharedSingleInstanceProvider<IObjectManager> ObjectMgrProvider { get; private set; }

		[InjectSingleInstanceAttribute(Shared = true)]
		public ISharedSingleInstanceProvider<IEngine> EngineProvider { get; private set; }

		[InjectSingleInstanceAttribute(Shared = true)]
		public ISharedSingleInstanceProvider<ILanguageModelManager> LanguageModelMgrProvider { get; private set; }

		[InjectSingleInstanceAttribute(Shared = true)]
		public ISharedSingleInstanceProvider<ILibraryLoader3> LibraryLoaderProvider { get; private set; }

		[InjectSingleInstanceAttribute(Shared = true)]
		public ISharedSingleInstanceProvider<IObjectManagerUtilities> ObjectMgrUtilitiesProvider { get; private set; }

		/// <summary>
		/// Marked Optional, unlike the other providers, so the device manager may be absent;
		/// callers go through DeviceMgrOrNull and treat a null result as no device.
		/// </summary>
		[InjectSingleInstanceAttribute(Shared = true, Optional = true)]
		public ISharedSingleInstanceProvider<IDeviceManager10> DeviceMgrProvider {
			get;
			private set;
		}
		#endregion
	}




	[TypeGuid("{fe506f0a-c299-4836-861d-93f5ace11e4a}")]
	[StorageVersionAttribute("1.13.0.0")]
	public class IIOTLibrariesProperty : GenericObject2, ILibraryDependencyInspectionProperty
	{
		/// <summary>
		/// Maps a placeholder name to the resolution text that was returned for it; shallow
		/// duplication means copies share the entries.
		/// </summary>
		[DefaultSerialization("PlaceholderResolution")]
		[StorageVersion("1.13.0.0")]
		[DefaultDuplication(DuplicationMethod.Shallow)]
		private Dictionary<string, string> _dictPlaceholderResolution;

		/// <summary>
		/// Leaves the dictionary unset; the attributed field is filled by the framework's
		/// serialization.
		/// </summary>
		public IIOTLibrariesProperty()
		{ }

		/// <summary>
		/// Used by the factory that ResolvePlaceholder registers, so each created property starts
		/// with exactly the one placeholder it resolved.
		/// </summary>
		internal IIOTLibrariesProperty(string stPlaceholderName, string stInfo)
		{
			_dictPlaceholderResolution = new Dictionary<string, string> { { stPlaceholderName, stInfo } };
		}

		public IDictionary<string, string> PlaceholderResolution
		{
			get { return _dictPlaceholderResolution; }
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if the name is already present; use
		/// RemoveResolution first to replace an entry.
		/// </summary>
		public void SetNewResolution(string stPlaceholderName, string stInfo)
		{
			_dictPlaceholderResolution.Add(stPlaceholderName, stInfo);
		}

		public void RemoveResolution(string stPlaceholderName)
		{
			if (_dictPlaceholderResolution.ContainsKey(stPlaceholderName))
			{
				_dictPlaceholderResolution.Remove(stPlaceholderName);
			}
		}
	}

	/// <summary>
	/// Resolves only the names in s_dictResolutions; any other name yields null so other resolvers
	/// can handle it.
	/// </summary>
	[TypeGuid("{36DEFB3E-C9E2-4D9F-A2F8-2501FD3C5A9F}")]
	internal class LibraryPlaceholders : ISecondLevelPlaceholderResolution2
	{
		/// <summary>
		/// Each key is a placeholder name mapped to the LibraryResolution it resolves to; the same
		/// keys are the library set the metrics provider searches for.
		/// </summary>
		internal static readonly Dictionary<string, IResolutionInfo> s_dictResolutions =
			new Dictionary<string, IResolutionInfo>
			{
				{ "AWS_IoT_Core_Client_SL", new LibraryResolution("AWS IoT Core Client SL", "1.12.0.0", "ELREVIA", "AWS_IOT")},
				{ "Azure_IoT_Hub_Client_SL", new LibraryResolution("Azure IoT Hub Client SL", "1.13.0.0", "ELREVIA", "AZURE")},
				{ "CSV_Utility_SL", new LibraryResolution("CSV Utility SL", "1.11.0.0", "ELREVIA", "CSV")},
				{ "INI_File_Utility_SL", new LibraryResolution("INI File Utility SL", "1.9.0.0", "ELREVIA", "INI_UTIL")},
				{ "JSON_Utilities_SL", new LibraryResolution("JSON Utilities SL", "1.13.0.0", "ELREVIA", "JSON")},
				{ "JSON_Web_Token_SL", new LibraryResolution("JSON Web Token SL", "1.9.0.0", "ELREVIA", "JWT")},
				{ "Mail_Service_SL", new LibraryResolution("Mail Service SL", "1.13.0.0", "ELREVIA", "MAIL")},
				{ "MQTT_Client_SL", new LibraryResolution("MQTT Client SL", "1.13.0.0", "ELREVIA", "MQTT")},
				{ "SMS_Service_SL", new LibraryResolution("SMS Service SL", "1.11.0.0", "ELREVIA", "SMS")},
				{ "SNMP_Service_SL", new LibraryResolution("SNMP Service SL", "1.12.0.0", "ELREVIA", "SNMP")},
				{ "SNTP_Service_SL", new LibraryResolution("SNTP Service SL", "1.9.0.0", "ELREVIA", "SNTP")},
				{ "String_Util_Intern", new LibraryResolution("String Util Intern", "1.13.0.0", "ELREVIA", "MSU")},
				{ "Web_Client_SL", new LibraryResolution("Web Client SL", "1.13.0.0", "ELREVIA", "WEB_CLIENT")},
				{ "Web_Socket_Client_SL", new LibraryResolution("Web Socket Client SL", "1.12.0.0", "ELREVIA", "WEB_SOCKET")},
				{ "XML_Utility_SL", new LibraryResolution("XML Utility SL", "1.13.0.0", "ELREVIA", "XML")},
				{ "OpenWeatherClient", new LibraryResolution("OpenWeather Client SL", "1.12.0.0", "ELREVIA", "OPW")}
			};

		/// <summary>
		/// Built once from s_dictResolutions and reused for every registration with the library
		/// collector.
		/// </summary>
		private List<IPlaceholderResolutionInfo> _placeholderResolutionInfos;

		private void FillPlaceholderResolutionInfos()
		{
			// && binds tighter than ||, so the list is rebuilt when it is null, or when it is
			// empty while the table has entries; once filled it is never rebuilt.
			if (_placeholderResolutionInfos == null || !_placeholderResolutionInfos.Any() && s_dictResolutions.Any())
			{
				_placeholderResolutionInfos = new List<IPlaceholderResolutionInfo>();
				foreach (var kvp in s_dictResolutions)
				{
					_placeholderResolutionInfos.Add(new PlaceholderResolutionInfo(kvp.Key, kvp.Value));
				}
			}
		}

		/// <summary>
		/// Returns null, with both out values null, for an empty or unknown name. On a hit the out
		/// namespace falls back to an empty string if the entry is not a LibraryResolution. A
		/// placeholder provider is registered on every successful call.
		/// </summary>
		public string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace, out string stResolutionInfo)
		{
			stDefaultNamespace = null;
			stResolutionInfo = null;
			if (!string.IsNullOrEmpty(stPlaceholderName) && s_dictResolutions.TryGetValue(stPlaceholderName, out var info))
			{
				stDefaultNamespace = (info as LibraryResolution)?.DefaultNamespace ?? string.Empty;
				// The resolution text carries this assembly's version.
				stResolutionInfo = string.Format(Resources.LibResolutionByAddOn, GetType().Assembly.GetName().Version);
				FillPlaceholderResolutionInfos();
				// The factory lambda captures this call's placeholder name and entry, so each
				// registered provider creates a property for that one placeholder.
				APEnvironment.LibCollector.RegisterPlaceholderProvider(
					new LibCollectorPlaceholderResolutionInfo(
					typeof(IIOTLibrariesProperty),
					() => new IIOTLibrariesProperty(stPlaceholderName, info.ToString()),
					_placeholderResolutionInfos));

				return info.ToString();
			}
			return null;
		}

		/// <summary>
		/// Same resolution and registration as the full overload; the resolution text is discarded.
		/// </summary>
		public string ResolvePlaceholder(ITargetSettings tarset, Guid typeGuidFirstLevelResolver, string stPlaceholderName, string stDefaultLibrary, out string stDefaultNamespace)
		{
			return ResolvePlaceholder(tarset, typeGuidFirstLevelResolver, stPlaceholderName, stDefaultLibrary, out stDefaultNamespace, out _);
		}

		/// <summary>
		/// Returns null for unknown names; a null name makes TryGetValue throw
		/// ArgumentNullException.
		/// </summary>
		internal IResolutionInfo GetResolutionInfo(string stPlaceholder)
		{
			if (s_dictResolutions.TryGetValue(stPlaceholder, out var resolutionInfo))
			{
				return resolutionInfo;
			}
			return null;
		}
	}

	[TypeGuid("{F3CF5559-2514-4978-9BA7-8BB1BA579F98}")]
	internal class IIoTMetricsProvider : MetricsProvider
	{

		public override uint ProductCode => 8803;

		public override string Description => Resources.IIoT_Desc;

		/// <summary>
		/// Feeds every key of the placeholder table to the usage search, so adding a table entry
		/// also adds it to the metric.
		/// </summary>
		protected override IEnumerable<string> LibraryPlaceholders => PELTELOR.ElreVia.IIOTLibraries.LibraryPlaceholders.s_dictResolutions.Keys;

		public override ILicensedSoftwareMetricProvider Duplicate()
		{
			return new IIoTMetricsProvider();
		}
	}

	/// <summary>
	/// State is per device: Initialize must run first, because _gdDevice and _nProj select the
	/// store entries and the applications that count.
	/// </summary>
	internal abstract class MetricsProvider : ILicensedSoftwareMetricProvider2
	{
		private int _nProj;
		private Guid _gdDevice;

		public abstract uint ProductCode { get; }
		public abstract string Description { get; }
		public abstract ILicensedSoftwareMetricProvider Duplicate();
		protected abstract IEnumerable<string> LibraryPlaceholders { get; }
		/// <summary>
		/// Only metrics whose FeatureInUse has a value take part: true if any of them is true,
		/// otherwise false, including when none has a value.
		/// </summary>
		public bool? FeatureInUse
		{
			get
			{
				var metricsThatSupportFeatureInUse = Metrics.OfType<ILicensedFeature>().Where(lsm => lsm.FeatureInUse.HasValue);

				if (metricsThatSupportFeatureInUse.Any())
				{
					return metricsThatSupportFeatureInUse.Any(metric => metric.FeatureInUse.Value);
				}

				return false;
			}
		}

		public string UnitLicenseLimit => Unit;

		public double ConversionFactor => 1;
		public bool SupportsObjectModified => true;

		private readonly ILicensedSoftwareMetricsCategory _cat = new LicensedLibrariesCategory();
		public ILicensedSoftwareMetricsCategory Category => _cat;

		public bool Available
		{
			get
			{
				return FeatureInUse != null;
			}
		}

		/// <summary>
		/// Counts the feature as one unit when it is in use and zero otherwise.
		/// </summary>
		public ulong Size
		{
			get
			{
				if (!(FeatureInUse != null && FeatureInUse == true))
				{
					return 0;
				}

				return 1;
			}
		}

		/// <summary>
		/// Iterated lazily, so each enumeration rechecks the store. Entries are kept only when the
		/// application still exists in the primary project and belongs to this device. Yielding
		/// also overwrites the metric's Description with the application's current name.
		/// </summary>
		public IEnumerable<ILicensedSoftwareMetric> Metrics
		{
			get
			{
				int projHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
				foreach (var kvp in MetricsStore.Instance.AllApplicationMetrics(_gdDevice))
				{
					var gdApplication = kvp.Key;
					if (APEnvironment.ObjectMgr.ExistsObject(projHandle, gdApplication) && IsApplicationOfOurDevice(gdApplication))
					{
						var appMetaObjInProj = APEnvironment.ObjectMgr.GetMetaObjectStub(projHandle, gdApplication);
						kvp.Value.Description = appMetaObjInProj.Name;
						yield return kvp.Value;
					}
				}
			}
		}

		public string Unit
		{
			get
			{
				return string.Empty;
			}
		}

		public IEnumerable<Type> RelevantObjectTypes
		{
			get
			{
				return new List<Type> { typeof(ILibManObject) };
			}
		}

		public Icon Icon => null;

		public int SortOrder => 25;

		/// <summary>
		/// A clean build clears the application's usage to unknown; any other change recomputes it
		/// from the compile context.
		/// </summary>
		public void CodeChanged(Guid gdApplication, bool bClean)
		{
			if (bClean)
			{
				ResetMetric(gdApplication);
				return;
			}

			ComputeMetric(gdApplication);
		}

		private void ResetMetric(Guid gdApplication)
		{
			// AllApplicationMetrics creates the device entry when missing, and an unknown
			// application is skipped.
			if (MetricsStore.Instance.AllApplicationMetrics(_gdDevice).TryGetValue(gdApplication, out var metric))
			{
				metric.FeatureInUse = null;
			}
		}

		private void ComputeMetric(Guid gdApp)
		{
			MetricsStore.Instance.UpdateLibraryUsageOfApp(_gdDevice, gdApp, LibraryPlaceholders);
		}

		public string GetMetricSizeToolTipText(bool bChildNode)
		{
			return string.Empty;
		}

		/// <summary>
		/// Seeds the store with the usage of every application object in the project whose PLC
		/// device is this one.
		/// </summary>
		public void Initialize(int iProjectHandle, Guid gdDevice)
		{
			this._nProj = iProjectHandle;
			this._gdDevice = gdDevice;
			foreach (var gdApp in APEnvironment.ObjectMgrUtilities.GetAllObjects(iProjectHandle, typeof(IApplicationObject)).Select(obj => obj.MetaObject.ObjectGuid).Where(objGuid => IsApplicationOfOurDevice(objGuid)))
			{
				MetricsStore.Instance.UpdateLibraryUsageOfApp(gdDevice, gdApp, LibraryPlaceholders);
			}
		}

		/// <summary>
		/// Without a device manager, or when no PLC device is found, the application counts as not
		/// ours.
		/// </summary>
		private bool IsApplicationOfOurDevice(Guid gdApplication)
		{
			var metaObjOfDeviceOfApp = APEnvironment.DeviceMgrOrNull?.GetPlcDevice(_nProj, gdApplication);
			return metaObjOfDeviceOfApp != null && metaObjOfDeviceOfApp.ObjectGuid == _gdDevice;
		}

		/// <summary>
		/// Every object is treated as relevant, and adds, modifications and removals report true
		/// while renames report false.
		/// </summary>
		public bool IsRelevantObject(int nProjectHandle, Guid gdObject, Guid gdDevice)
		{
			return true;
		}

		public bool ObjectAdded(Guid gdObject, Guid gdParentObject)
		{
			return true;
		}

		public bool ObjectModified(Guid gdObject)
		{
			return true;
		}

		public bool ObjectRemoved(Guid gdObject)
		{
			return true;
		}

		public bool ObjectRenamed(Guid gdObject)
		{
			return false;
		}
	}
	/// <summary>
	/// Only FeatureInUse and Description vary; size, unit, object and sub-metrics are fixed empty
	/// values.
	/// </summary>
	internal class IIoTMetric : ILicensedSoftwareMetric, ILicensedFeature
	{
		public bool? FeatureInUse
		{
			get; set;
		}
		public Icon Icon => null;
		public string Description { get; set; } = string.Empty;
		public ulong? Size => null;
		public string Unit => string.Empty;
		public Guid ObjectGuid => Guid.Empty;
		public IEnumerable<ILicensedSoftwareMetric> SubMetrics => Array.Empty<ILicensedSoftwareMetric>();
	}

	/// <summary>
	/// Process-wide store keyed by device guid, then application guid; all providers share it
	/// through Instance.
	/// </summary>
	internal class MetricsStore
	{
		internal static MetricsStore Instance { get; } = new MetricsStore();

		private readonly Dictionary<Guid, Dictionary<Guid, IIoTMetric>> _dictMetrics = new Dictionary<Guid, Dictionary<Guid, IIoTMetric>>();

		internal Dictionary<Guid, IIoTMetric> AllApplicationMetrics(Guid gdDevice)
		{
			// Guid.Empty only ensures the device's dictionary exists, without adding an
			// application entry.
			MakeSureAppIsInDict(gdDevice, Guid.Empty);
			return _dictMetrics[gdDevice];
		}

		/// <summary>
		/// Creates the application entry if needed, then stores true, false, or null when no
		/// compile context exists.
		/// </summary>
		internal void UpdateLibraryUsageOfApp(Guid gdDevice, Guid gdApp, IEnumerable<string> libraryPlaceholdersToSearch)
		{
			MakeSureAppIsInDict(gdDevice, gdApp);
			_dictMetrics[gdDevice][gdApp].FeatureInUse = IsLibrarySignatureUsed(gdApp, libraryPlaceholdersToSearch);
		}

		#region Helper
		private bool? IsLibrarySignatureUsed(Guid gdApp, IEnumerable<string> libraryPlaceholdersToSearch)
		{
			var cc = APEnvironment.LanguageModelMgr.GetCompileContext(gdApp);
			if (cc == null)
			{
				return null;
			}

			// Each distinct non-empty library path is parsed once per placeholder and compared by
			// name and vendor ignoring case. For example, a path whose parsed name is "mqtt client
			// sl" matches the "MQTT Client SL" entry. The first match returns true.
			foreach (var stLibraryPath in cc.AllSignatures.Where(s => !string.IsNullOrEmpty(s.LibraryPath)).Select(sign => sign.LibraryPath).Distinct())
			{
				foreach (var stLibraryPlaceholder in libraryPlaceholdersToSearch)
				{
					// The indexer throws KeyNotFoundException for a placeholder that is not a key
					// of s_dictResolutions, so callers must pass table keys.
					if (APEnvironment.LibraryLoader.ParseDisplayName(stLibraryPath, out var stLibraryName, out _, out var stVendor)
						&& string.Equals(LibraryPlaceholders.s_dictResolutions[stLibraryPlaceholder].LibraryName, stLibraryName, StringComparison.OrdinalIgnoreCase)
						&& string.Equals(LibraryPlaceholders.s_dictResolutions[stLibraryPlaceholder].Vendor, stVendor, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}

			return false;
		}

		private void MakeSureAppIsInDict(Guid gdDevice, Guid gdApp)
		{
			if (!_dictMetrics.ContainsKey(gdDevice))
			{
				_dictMetrics.Add(gdDevice, new Dictionary<Guid, IIoTMetric>());
			}
			// An application entry is created only for a real application guid.
			if (gdApp != Guid.Empty)
			{
				var dictApps = _dictMetrics[gdDevice];
				if (!dictApps.ContainsKey(gdApp))
				{
					dictApps.Add(gdApp, new IIoTMetric());
				}
			}
		}
		#endregion Helper
	}

	/// <summary>
	/// Groups the metrics under one localized category name; providers hold their own instance of
	/// it.
	/// </summary>
	public class LicensedLibrariesCategory : ILicensedSoftwareMetricsCategory
	{
		public string Description => Resources.Cat_Name;

		public Icon Icon => null;
		public int SortOrder => 35;
	}

	/// <summary>
	/// Immutable pairing of a placeholder name with its table entry, handed to the library
	/// collector.
	/// </summary>
	internal class PlaceholderResolutionInfo : IPlaceholderResolutionInfo
	{

		internal PlaceholderResolutionInfo(string stPlaceholder, IResolutionInfo resolutionInfo)
		{
			Placeholder = stPlaceholder;
			ResolutionInfo = resolutionInfo;
		}

		public string Placeholder { get; }

		public IResolutionInfo ResolutionInfo { get; }
	}

	/// <summary>
	/// Immutable registration record: the property type, a factory for new properties and the full
	/// placeholder list.
	/// </summary>
	internal class LibCollectorPlaceholderResolutionInfo : ILibraryDependencyInspectionPlaceholderResolutionInfo
	{
		internal LibCollectorPlaceholderResolutionInfo(Type attributeType, Func<ILibraryDependencyInspectionProperty> propertyCreator, IEnumerable<IPlaceholderResolutionInfo> placeholderResolutionInfos)
		{
			AttributeType = attributeType;
			PropertyCreator = propertyCreator;
			PlaceholderResolutionInfos = placeholderResolutionInfos;
		}

		public Type AttributeType { get; }

		public Func<ILibraryDependencyInspectionProperty> PropertyCreator { get; }

		public IEnumerable<IPlaceholderResolutionInfo> PlaceholderResolutionInfos { get; }
	}

}
