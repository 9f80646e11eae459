/*
 * Builder adapter extended by one member that sets an integer maximum.
 */
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    [ReleasedInterface]
    public interface IBuilderVarAdapter : IBuilderAdapter
    {
        void SetMax(int nMax);
    }
}
