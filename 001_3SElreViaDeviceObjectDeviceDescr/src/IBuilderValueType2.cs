/*
 * Extends a builder value type with adding named element values, given as plain text or as nested
 * value types.
 */
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
	[ReleasedInterface]
	public interface IBuilderValueType2 : IBuilderValueType
	{
		IBuilderElementValue AddElementValue(string stName, string stValue);

		IBuilderElementValue AddElementValue(string stName, IBuilderValueType valueType);
	}
}
