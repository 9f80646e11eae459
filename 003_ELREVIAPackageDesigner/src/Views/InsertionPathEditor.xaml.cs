/*
 * Dialog code-behind whose OK button closes the dialog with a true result only once the bound menu
 * item config yields a command position.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ELREVIA.PackageDesigner.ViewModels;
using ELREVIA.PackageDesigner.Properties;

namespace ELREVIA.PackageDesigner.Views
{
	[ExcludeFromCodeCoverage]
	public partial class InsertionPathEditor
	{
		public InsertionPathEditor()
		{
			InitializeComponent();
		}

		private void OkClick(object sender, RoutedEventArgs e)
		{
			var config = this.DataContext as MenuItemConfigViewModel;
			// Without a menu item config view model the click is ignored and the dialog stays
			// open.
			if (config is null)
				return;
			if (config.GetCommandPosition() is null)
			{
				APUtils.ShowErrorMessage(Properties.Resources.Error_NoCommandPositionSpecified, "InsertionPathEditor_NoCommand");
				return;
			}
			this.DialogResult = true;
		}
	}
}
