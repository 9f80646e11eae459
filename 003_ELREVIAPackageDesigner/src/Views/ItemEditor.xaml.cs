using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace ELREVIA.PackageDesigner.Views
{
	[ExcludeFromCodeCoverage]
	public partial class ItemEditor
	{
		/// <summary>
		/// The item list is declared entirely in XAML.
		/// </summary>
		public ItemEditor()
		{
			InitializeComponent();
		}
	}
}
