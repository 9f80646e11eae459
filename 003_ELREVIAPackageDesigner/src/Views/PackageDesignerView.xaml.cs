using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace ELREVIA.PackageDesigner.Views
{
	[ExcludeFromCodeCoverage]
	public partial class PackageDesignerView
	{
		/// <summary>
		/// The toolbar, item tree and item editor are declared in XAML; they all bind to this new
		/// view model.
		/// </summary>
		public PackageDesignerView()
		{
			InitializeComponent();
			DataContext = new PackageDesignerViewModel();
		}
	}
}
