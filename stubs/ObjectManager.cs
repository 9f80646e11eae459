// Host stand-in: the host IDE's object manager, its utilities and the object base class, as far as the plug-ins use them.
using System;
using _3S.ElreVia.Core.Objects;

namespace _3S.ElreVia.Core.Objects
{
	/// <summary>The base class of the host's persistent objects; the stand-in neither stores nor duplicates them.</summary>
	public class GenericObject2
	{
	}

	public enum DuplicationMethod
	{
		Shallow,
	}

	/// <summary>The name under which a field is stored.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class DefaultSerializationAttribute : Attribute
	{
		public DefaultSerializationAttribute(string name) => Name = name;

		public string Name { get; }
	}

	/// <summary>The storage version of a class or field.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
	public sealed class StorageVersionAttribute : Attribute
	{
		public StorageVersionAttribute(string version) => Version = version;

		public string Version { get; }
	}

	/// <summary>How a field is copied when its object is duplicated.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class DefaultDuplicationAttribute : Attribute
	{
		public DefaultDuplicationAttribute(DuplicationMethod method) => Method = method;

		public DuplicationMethod Method { get; }
	}

	/// <summary>A project object's name and identity, without loading the object.</summary>
	public interface IMetaObjectStub
	{
		string Name { get; }

		Guid ObjectGuid { get; }
	}

	/// <summary>A project object.</summary>
	public interface IObject
	{
		IMetaObject MetaObject { get; }
	}

	public interface IObjectManager
	{
		bool ExistsObject(int projectHandle, Guid objectGuid);

		IMetaObjectStub GetMetaObjectStub(int projectHandle, Guid objectGuid);
	}
}

namespace _3S.ElreVia.ObjectManagerUtilities
{
	public interface IObjectManagerUtilities
	{
		/// <summary>Every object of the project that implements the given type.</summary>
		IObject[] GetAllObjects(int projectHandle, Type objectType);
	}
}

namespace _3S.ElreVia.ApplicationObject
{
	/// <summary>An application: the code that one PLC device runs.</summary>
	public interface IApplicationObject
	{
	}
}
