// Host stand-in: the host IDE's device repository, device description converters and device objects, as far as the
// plug-ins use them. The stand-in's classes are in DeviceRepository.cs.
using System;
using System.Collections;
using System.IO;
using _3S.ElreVia.Core.Device;
using _3S.ElreVia.Core.Objects;

namespace _3S.ElreVia.Core.Device
{
	/// <summary>A device type: type number, id and version.</summary>
	public interface IDeviceIdentification
	{
		int Type { get; }

		string Id { get; }

		string Version { get; }
	}

	/// <summary>The identification of a module (a device below a device).</summary>
	public interface IModuleIdentification : IDeviceIdentification
	{
	}

	/// <summary>A folder that the device repository stores devices in.</summary>
	public interface IRepositorySource
	{
		string RepositoryName { get; set; }

		string LocationUrl { get; set; }

		bool Internal { get; }
	}
}

namespace _3S.ElreVia.Core.Objects
{
	/// <summary>Creates a project object from its factory arguments (for a device: type, id and version).</summary>
	public interface IObjectFactory
	{
		object Create(string[] arguments);
	}
}

namespace _3S.ElreVia.DeviceObject
{
	/// <summary>A device description as the repository reads it from a file.</summary>
	public interface IDeviceDescription
	{
		IDeviceIdentification DeviceIdentification { get; }
	}

	public interface IDeviceRepository4
	{
		IDeviceIdentification ImportDevice(string file, IRepositorySource source);

		bool RemoveDevice(IDeviceIdentification device, IRepositorySource source);

		IDeviceDescription LoadDevice(string file);
	}

	/// <summary>Makes converters from a foreign device description format; FileFilter is an open-file dialog filter.</summary>
	public interface IDeviceDescriptionConverterFactory
	{
		string FileFilter { get; }

		IDeviceDescriptionConverter Create();
	}

	public interface IDeviceDescriptionConverter : IDisposable
	{
		void Import(Stream stream, string fileName);

		int DeviceDescriptionCount { get; }

		/// <summary>Writes the converted device description of the given index into the stream.</summary>
		void GetDeviceDescription(int index, Stream stream);
	}

	public class DeviceConverterNotificationEventArgs : EventArgs
	{
		public DeviceConverterNotificationEventArgs(string fileName, string message)
		{
			FileName = fileName;
			Message = message;
		}

		public string FileName { get; }

		public string Message { get; }
	}

	public interface IDeviceDescriptionConverter2 : IDeviceDescriptionConverter
	{
		void Import(Stream stream, string fileName, EventHandler<DeviceConverterNotificationEventArgs> notification);

		void CleanUp();
	}

	/// <summary>What a device or connector's driver needs; RequiredLibs holds IRequiredLib entries.</summary>
	public interface IDriverInfo
	{
		IEnumerable RequiredLibs { get; }
	}

	public interface IRequiredLib
	{
		string LibName { get; }

		string Version { get; }

		string Vendor { get; }
	}

	public interface IRequiredLib3 : IRequiredLib
	{
		/// <summary>The library placeholder that stands for the library; empty if none.</summary>
		string PlaceHolderLib { get; }
	}

	public interface IDeviceObject
	{
		IDeviceIdentification DeviceIdentification { get; }

		IList Connectors { get; }
	}

	public interface IDeviceObject2 : IDeviceObject
	{
		IDriverInfo DriverInfo { get; }
	}

	public interface IDeviceObject5 : IDeviceObject2
	{
		/// <summary>The identification of the real device, also while the device is simulated.</summary>
		IDeviceIdentification DeviceIdentificationNoSimulation { get; }
	}

	public interface IConnector2
	{
		IDriverInfo DriverInfo { get; }
	}

	/// <summary>A node of the I/O tree (a device or a connector).</summary>
	public interface IIoProvider
	{
		IIoProvider Parent { get; }

		IMetaObject GetMetaObject();
	}
}
