/*
 * Lets the host list and open the package designer view. Create builds a new PackageDesigner on
 * every call, and TypeGuid reads the GUID back from the class's own TypeGuid attribute.
 */
using _3S.ElreVia.Core.Components;
using System;
using System.Diagnostics.CodeAnalysis;

namespace ELREVIA.PackageDesigner
{
	[TypeGuid("{D4E401BC-4160-4385-9EB1-B5F2768B6904}")]
	public sealed class PackageDesignerViewFactory : _3S.ElreVia.Core.Views.IViewFactory
	{
		public static Guid TypeGuid => ((TypeGuidAttribute)typeof(PackageDesignerViewFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;

		/// <summary>
		/// Both icon sizes share one resource.
		/// </summary>
		public System.Drawing.Icon LargeIcon => SmallIcon;

		public string Description => Properties.Resources.PackageDesignerFactoryDescription;

		[ExcludeFromCodeCoverage]
		public _3S.ElreVia.Core.Views.IView Create() => new PackageDesigner();

		public string Name => "PackageDesignerViewFactory";

		public System.Drawing.Icon SmallIcon => Properties.Resources.PackageDesigner;
	}
}
