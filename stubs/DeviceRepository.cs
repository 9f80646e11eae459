// Host stand-in: the host IDE's device repository, device-object factory, device description converters, managed-library
// manager, target settings and library placeholder resolution, as far as the Package Designer uses them. Nothing is
// fixed: devices come from the device description files given, libraries and target settings from what the example
// or a test registers.
//
// The stand-in reads this plain device description format (a devdesc.xml file; the names are the stand-in's choice):
//   <DeviceDescription>
//     <Device type="4096" id="0001 0002" version="1.0.0.0">                  the identification
//       <RequiredLib libname="Lib" version="1.0.0.0" vendor="Acme" placeholderlib="LibPh" />   placeholderlib optional
//       <Connector> <RequiredLib ... /> </Connector>                          connectors, each with its libraries
//     </Device>
//     <Files> <LocalFile>icon.ico</LocalFile> </Files>                        files that lie beside the description
//   </DeviceDescription>
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using _3S.ElreVia.Core.ComponentModel;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Device;
using _3S.ElreVia.Core.LanguageModel;
using _3S.ElreVia.Core.Objects;
using _3S.ElreVia.Core.TargetSettings;
using _3S.ElreVia.DeviceObject;
using _3S.ElreVia.LibManObject;

namespace _3S.ElreVia.HostStandIn
{
	public sealed class DeviceIdentification : IDeviceIdentification
	{
		public DeviceIdentification(int type, string id, string version)
		{
			Type = type;
			Id = id;
			Version = version;
		}

		public int Type { get; }

		public string Id { get; }

		public string Version { get; }

		public static DeviceIdentification Of(IDeviceIdentification device) => new DeviceIdentification(device.Type, device.Id, device.Version);

		public override bool Equals(object obj) => obj is DeviceIdentification other && other.Type == Type && other.Id == Id && other.Version == Version;

		public override int GetHashCode() => (Type, Id, Version).GetHashCode();
	}

	public sealed class RequiredLib : IRequiredLib3
	{
		private RequiredLib(XElement element)
		{
			LibName = (string)element.Attribute("libname");
			Version = (string)element.Attribute("version");
			Vendor = (string)element.Attribute("vendor");
			PlaceHolderLib = (string)element.Attribute("placeholderlib") ?? string.Empty;
		}

		public string LibName { get; }

		public string Version { get; }

		public string Vendor { get; }

		public string PlaceHolderLib { get; }

		internal static List<RequiredLib> Read(XElement owner) => owner.Elements("RequiredLib").Select(e => new RequiredLib(e)).ToList();
	}

	/// <summary>A device description file as read: the device's identification, libraries, connectors and local files.</summary>
	public sealed class DeviceDescription : IDeviceDescription
	{
		public DeviceDescription(string file)
		{
			var root = XDocument.Load(file).Root;
			var device = root.Element("Device");
			DeviceIdentification = new DeviceIdentification((int)device.Attribute("type"), (string)device.Attribute("id"), (string)device.Attribute("version"));
			RequiredLibs = RequiredLib.Read(device);
			Connectors = device.Elements("Connector").Select(RequiredLib.Read).ToList();
			LocalFiles = root.Elements("Files").Descendants("LocalFile").Select(f => f.Value).ToList();
		}

		public IDeviceIdentification DeviceIdentification { get; }

		public List<RequiredLib> RequiredLibs { get; }

		public List<List<RequiredLib>> Connectors { get; }

		public List<string> LocalFiles { get; }
	}

	/// <summary>
	/// The device repository: reads device description files, and imports one into a repository source's folder laid out
	/// as "type\id\version" (id and version escaped), the description as device.xml with its local files beside it.
	/// The devices it has read are the ones the device-object factory knows.
	/// </summary>
	public class DeviceRepository : IDeviceRepository4
	{
		private readonly Dictionary<DeviceIdentification, DeviceDescription> _devices = new Dictionary<DeviceIdentification, DeviceDescription>();

		public IDeviceDescription LoadDevice(string file)
		{
			var description = new DeviceDescription(file);
			_devices[DeviceIdentification.Of(description.DeviceIdentification)] = description;
			return description;
		}

		public DeviceDescription GetDevice(IDeviceIdentification device) =>
			_devices.TryGetValue(DeviceIdentification.Of(device), out var description) ? description : null;

		public IDeviceIdentification ImportDevice(string file, IRepositorySource source)
		{
			var description = (DeviceDescription)LoadDevice(file);
			var folder = GetFolder(source, description.DeviceIdentification);
			Directory.CreateDirectory(folder);
			File.Copy(file, Path.Combine(folder, "device.xml"), true);
			foreach (var name in description.LocalFiles.Select(Path.GetFileName))
			{
				File.Copy(Path.Combine(Path.GetDirectoryName(file), name), Path.Combine(folder, name), true);
			}
			return description.DeviceIdentification;
		}

		public bool RemoveDevice(IDeviceIdentification device, IRepositorySource source)
		{
			var folder = GetFolder(source, device);
			if (!Directory.Exists(folder))
			{
				return false;
			}
			Directory.Delete(folder, true);
			return true;
		}

		private static string GetFolder(IRepositorySource source, IDeviceIdentification device) =>
			Path.Combine(source.LocationUrl, $@"{device.Type}\{Escape(device.Id)}\{Escape(device.Version)}");

		/// <summary>ASCII letters, digits and "_-. " stay; any other character becomes %XX per UTF-8 byte.</summary>
		private static string Escape(string name) => string.Concat(name.Select(c =>
			c < 128 && (char.IsLetterOrDigit(c) || "_-. ".IndexOf(c) >= 0) ? c.ToString() : string.Concat(Encoding.UTF8.GetBytes(new[] { c }).Select(b => $"%{b:X2}"))));
	}

	/// <summary>The device-object factory: creates, from type, id and version, a device that the device repository has read; null for another.</summary>
	public class DeviceObjectFactory : IObjectFactory
	{
		public DeviceObjectFactory() => ComponentModel.Singleton.InjectDependencies(this, GetType());

		[InjectSingleInstance(Shared = true, Optional = true)]
		private ISharedSingleInstanceProvider<IDeviceRepository4> Repository { get; set; }

		public object Create(string[] arguments)
		{
			var description = (Repository.Value as DeviceRepository)?.GetDevice(new DeviceIdentification(int.Parse(arguments[0]), arguments[1], arguments[2]));
			return description == null ? null : new Device(description);
		}

		private sealed class Device : IDeviceObject5
		{
			public Device(DeviceDescription description)
			{
				DeviceIdentification = description.DeviceIdentification;
				DriverInfo = new Driver(description.RequiredLibs);
				Connectors = description.Connectors.Select(libs => new Connector(this, libs)).ToList();
			}

			public IDeviceIdentification DeviceIdentification { get; }

			public IDeviceIdentification DeviceIdentificationNoSimulation => DeviceIdentification;

			public IDriverInfo DriverInfo { get; }

			public IList Connectors { get; }
		}

		/// <summary>A connector: its meta object is its device's, and it has no parent (the device stands alone).</summary>
		private sealed class Connector : IConnector2, IIoProvider, IMetaObject
		{
			public Connector(Device device, IEnumerable libs)
			{
				Object = device;
				DriverInfo = new Driver(libs);
			}

			public IDriverInfo DriverInfo { get; }

			public IIoProvider Parent => null;

			public IMetaObject GetMetaObject() => this;

			public Guid ObjectGuid { get; } = Guid.NewGuid();

			public object Object { get; }
		}

		private sealed class Driver : IDriverInfo
		{
			public Driver(IEnumerable requiredLibs) => RequiredLibs = requiredLibs;

			public IEnumerable RequiredLibs { get; }
		}
	}

	/// <summary>
	/// A device description converter, registered once per file filter it serves: the device descriptions of a file are
	/// its root, or its root's children of that name; other children are skipped with a notification.
	/// </summary>
	public class DeviceDescriptionConverterFactory : IDeviceDescriptionConverterFactory
	{
		public DeviceDescriptionConverterFactory(string fileFilter) => FileFilter = fileFilter;

		public string FileFilter { get; }

		public IDeviceDescriptionConverter Create() => new Converter();

		private sealed class Converter : IDeviceDescriptionConverter2
		{
			private readonly List<XElement> _descriptions = new List<XElement>();

			public int DeviceDescriptionCount => _descriptions.Count;

			public void Import(Stream stream, string fileName) => Import(stream, fileName, null);

			public void Import(Stream stream, string fileName, EventHandler<DeviceConverterNotificationEventArgs> notification)
			{
				var root = XDocument.Load(stream).Root;
				foreach (var element in root.Name == "DeviceDescription" ? new[] { root } : root.Elements())
				{
					if (element.Name == "DeviceDescription")
					{
						_descriptions.Add(element);
					}
					else
					{
						notification?.Invoke(this, new DeviceConverterNotificationEventArgs(fileName, $"<{element.Name}> is no device description; skipped."));
					}
				}
			}

			public void GetDeviceDescription(int index, Stream stream) => new XDocument(_descriptions[index]).Save(stream);

			public void CleanUp() => _descriptions.Clear();

			public void Dispose() => CleanUp();
		}
	}

	/// <summary>The managed-library manager: the libraries the example or a test installs, found by display name.</summary>
	public class LibraryManager : IManagedLibraryManager8, IManagedLibraryRepository
	{
		private readonly Dictionary<string, Library> _libraries = new Dictionary<string, Library>();

		/// <summary>Installs a library: "Name, Version (Vendor)", its file, and what it references (display names or "#Placeholder[#ResolverGuid]").</summary>
		public void Add(string displayName, string file, params string[] dependencies) => _libraries[displayName] = new Library(displayName, file, dependencies);

		public IManagedLibrary FindLibrary(string displayName, out IManagedLibraryRepository repository)
		{
			var library = displayName != null && _libraries.TryGetValue(displayName, out var found) ? found : null;
			repository = library == null ? null : this;
			return library;
		}

		public string GetFilePath(IManagedLibrary library) => ((Library)library).File;

		private sealed class Library : IManagedLibrary
		{
			public Library(string displayName, string file, string[] dependencies)
			{
				DisplayName = displayName;
				File = file;
				Dependencies = dependencies;
			}

			public string DisplayName { get; }

			public string File { get; }

			public IEnumerable<string> Dependencies { get; }
		}
	}

	/// <summary>The target settings of each device, as the example or a test registers them.</summary>
	public class TargetSettingsManager : ITargetSettingsManager, ITargetSettingsRepository
	{
		private readonly Dictionary<DeviceIdentification, ITargetSettings> _settings = new Dictionary<DeviceIdentification, ITargetSettings>();

		public ITargetSettingsRepository Settings => this;

		public void Add(IDeviceIdentification device, ITargetSettings settings) => _settings[DeviceIdentification.Of(device)] = settings;

		public ITargetSettings GetTargetSettingsById(IDeviceIdentification device) =>
			_settings.TryGetValue(DeviceIdentification.Of(device), out var settings) ? settings : null;
	}

	/// <summary>One device's target settings: values at backslash-separated keys ("section\...\setting"), which also form the sections.</summary>
	public class TargetSettings : ITargetSettings, IEnumerable
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

		public void Add(string key, string value) => _values[key] = value;

		public string GetStringValue(string key, string defaultValue) => _values.TryGetValue(key, out var value) ? value : defaultValue;

		public IEnumerable<ITargetSettingsSection> Sections => Section.Of(_values.Select(v => (v.Key.Split('\\'), v.Value)), 0);

		IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();

		/// <summary>The section at a depth of the keys: its settings end one level below, its sub-sections go deeper.</summary>
		private sealed class Section : ITargetSettingsSection
		{
			private readonly (string[] Path, string Value)[] _entries;
			private readonly int _depth;

			private Section(string name, IEnumerable<(string[] Path, string Value)> entries, int depth)
			{
				Name = name;
				_entries = entries.ToArray();
				_depth = depth;
			}

			public string Name { get; }

			public IEnumerable<ITargetSettingsSection> SubSections => Of(_entries, _depth + 1);

			public IEnumerable<ITargetSetting> Settings => _entries.Where(e => e.Path.Length == _depth + 2).Select(e => new Setting(e.Value));

			internal static IEnumerable<ITargetSettingsSection> Of(IEnumerable<(string[] Path, string Value)> entries, int depth) =>
				entries.Where(e => e.Path.Length > depth + 1).GroupBy(e => e.Path[depth]).Select(g => new Section(g.Key, g, depth)).ToList();
		}

		private sealed class Setting : ITargetSetting
		{
			public Setting(object defaultValue) => DefaultValue = defaultValue;

			public object DefaultValue { get; }
		}
	}

	/// <summary>The library placeholder resolution: the library that the target settings give for the placeholder, else the default given.</summary>
	[TypeGuid(ResolverGuid)]
	public class PlaceholderResolution : ILibraryPlaceholderResolution
	{
		public const string ResolverGuid = "6f1d2c8e-4b7a-4e55-9c3d-0a2b7e9f1c64";

		public string ResolvePlaceholder(ITargetSettings targetSettings, string placeholder, string displayName, out string resolution)
		{
			resolution = targetSettings?.GetStringValue(@"library-management\placeholder-libraries\" + placeholder, null) ?? displayName;
			return resolution;
		}
	}
}
