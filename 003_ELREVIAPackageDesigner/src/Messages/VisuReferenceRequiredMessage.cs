using System;

namespace ELREVIA.PackageDesigner.Messages
{
	/// <summary>
	/// asks for the visu
	/// </summary>
	public sealed class VisuReferenceRequiredMessage
	{
		/// <summary>
		/// A null version is stored unchanged.
		/// </summary>
		public VisuReferenceRequiredMessage(Version version)
		{
			RequiredVisuVersion = version;
		}

		/// <summary>
		/// required version to be referenced
		/// </summary>
		public Version RequiredVisuVersion { get; }

		/// <summary>
		/// the handler may execute this function
		/// </summary>
		public Func<Version, bool> PromptForVisuReferenceFunc { get; set; }
	}
}
