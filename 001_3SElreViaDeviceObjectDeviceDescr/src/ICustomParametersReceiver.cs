/*
 * Receives custom parameters as a string-to-string map and returns a bool.
 */
using System.Collections.Generic;
using _3S.ElreVia.Core.Components;

namespace _3S.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
	[ReleasedInterface]
	public interface ICustomParametersReceiver
	{
		bool ApplyCustomParameters(Dictionary<string, string> parameterMap);
	}
}
