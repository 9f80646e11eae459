// Host stand-in: the host IDE's target settings of a device, as far as the plug-ins use them. The stand-in's classes
// are in DeviceRepository.cs.
using System.Collections.Generic;
using _3S.ElreVia.Core.Device;

namespace _3S.ElreVia.Core.TargetSettings
{
	/// <summary>The target settings of one device.</summary>
	public interface ITargetSettings
	{
		/// <summary>The value at a backslash-separated key, e.g. "library-management\placeholder-libraries\X"; the default if none.</summary>
		string GetStringValue(string key, string defaultValue);

		IEnumerable<ITargetSettingsSection> Sections { get; }
	}

	public interface ITargetSettingsSection
	{
		string Name { get; }

		IEnumerable<ITargetSettingsSection> SubSections { get; }

		IEnumerable<ITargetSetting> Settings { get; }
	}

	public interface ITargetSetting
	{
		object DefaultValue { get; }
	}

	/// <summary>The target settings of all device types the host knows.</summary>
	public interface ITargetSettingsRepository
	{
		/// <summary>The device type's target settings, or null.</summary>
		ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceIdentification);
	}

	public interface ITargetSettingsManager
	{
		ITargetSettingsRepository Settings { get; }
	}
}
