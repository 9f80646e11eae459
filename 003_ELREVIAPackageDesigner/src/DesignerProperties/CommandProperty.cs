/*
 * A Guid-valued property for popup commands that adds nothing to GuidProperty and passes every
 * constructor argument straight through.
 */
using ELREVIA.PackageDesigner.Properties;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
	/// <summary>
	/// Command property for popup 
	/// </summary>
	public sealed class CommandProperty : GuidProperty
	{
		#region Constructor

		public CommandProperty(string name, string description, bool required, bool serializable, string serializationName)
			: base(name, description, required, serializable, serializationName)
		{
		}

		#endregion
	}
}
