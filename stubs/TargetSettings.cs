// Host stand-in: the host IDE's target settings of a device, as far as the plug-ins use them.
namespace _3S.ElreVia.Core.TargetSettings
{
	/// <summary>The target settings of one device.</summary>
	public interface ITargetSettings
	{
	}
}
