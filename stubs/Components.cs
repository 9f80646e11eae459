// Host stand-in: the host IDE's component attributes, declared so that the plug-ins compile and run without the IDE.
using System;

namespace _3S.ElreVia.Core.Components
{
	/// <summary>Marks an interface as part of the host's released API.</summary>
	[AttributeUsage(AttributeTargets.Interface)]
	public sealed class ReleasedInterfaceAttribute : Attribute
	{
	}

	/// <summary>Marks an enum member as part of the host's released API.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ReleasedEnumMemberAttribute : Attribute
	{
	}

	/// <summary>The type GUID by which the host finds and creates a plug-in class.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
	public sealed class TypeGuidAttribute : Attribute
	{
		public TypeGuidAttribute(string guid)
		{
			Guid = new Guid(guid);
		}

		public Guid Guid { get; }
	}
}
