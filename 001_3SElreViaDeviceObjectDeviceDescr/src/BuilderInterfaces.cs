using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
	/// <summary>
	/// A value type of the device description that the builder fills.
	/// </summary>
	[ReleasedInterface]
	public interface IBuilderValueType
	{
	}

	/// <summary>
	/// An element value that a value type holds.
	/// </summary>
	[ReleasedInterface]
	public interface IBuilderElementValue
	{
	}

	/// <summary>
	/// An adapter of the device description.
	/// </summary>
	[ReleasedInterface]
	public interface IBuilderAdapter
	{
	}

	/// <summary>
	/// A list of modules that a variable adapter refers to.
	/// </summary>
	[ReleasedInterface]
	public interface IBuilderModuleList
	{
	}
}
