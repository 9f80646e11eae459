// Host stand-in: the host IDE's object model, as far as the plug-ins use it.
using System;

namespace _3S.ElreVia.Core.Objects
{
	/// <summary>The meta data of a project object and the object itself.</summary>
	public interface IMetaObject
	{
		Guid ObjectGuid { get; }

		object Object { get; }
	}
}
