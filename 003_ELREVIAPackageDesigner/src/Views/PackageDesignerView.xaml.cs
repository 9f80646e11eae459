using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace ELREVIA.PackageDesigner.Views
{
	[ExcludeFromCodeCoverage]
	public partial class PackageDesignerView
	{
		/// <summary>
		/// The item tree is declared entirely in XAML.
		/// </summary>
		public PackageDesignerView()
		{
			InitializeComponent();
		}
	}
}
