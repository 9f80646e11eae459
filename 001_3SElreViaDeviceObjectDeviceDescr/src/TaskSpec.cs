/*
 * Three task choices with explicit values 0 to 2, each marked as released.
 */
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    public enum TaskSpec
    {
        [ReleasedEnumMember]
        EachTask = 0,
        [ReleasedEnumMember]
        BusCycleTask = 1,
        [ReleasedEnumMember]
        UserDefTask = 2,
    }
}
