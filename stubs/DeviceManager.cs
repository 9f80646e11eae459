// Host stand-in: the host IDE's device manager, as far as the plug-ins use it.
using System;
using _3S.ElreVia.Core.Objects;

namespace _3S.ElreVia.DeviceObject
{
	public interface IDeviceManager10
	{
		/// <summary>The PLC device above the object, or null.</summary>
		IMetaObject GetPlcDevice(int projectHandle, Guid objectGuid);
	}
}
