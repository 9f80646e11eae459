/*
 * Extends the var adapter with attaching a builder module list.
 */
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
	[ReleasedInterface]
	public interface IBuilderVarAdapter2 : IBuilderVarAdapter
	{
		void SetModuleList(IBuilderModuleList moduleList);
	}
}
