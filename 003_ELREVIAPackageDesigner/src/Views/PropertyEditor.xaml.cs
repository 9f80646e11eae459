/*
 * Property editor code-behind that filters out unnamed localizable strings and selects the list
 * row holding a focused control.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ELREVIA.PackageDesigner.Views
{
	[ExcludeFromCodeCoverage]
	public partial class PropertyEditor
	{
		public PropertyEditor()
		{
			InitializeComponent();
		}

		private void FilterLocalizedString(object sender, FilterEventArgs e)
		{
			// Items that aren't LocalizableString, or whose Id is null, empty or whitespace, are
			// hidden.
			e.Accepted = (e.Item is LocalizableString loc) && !string.IsNullOrWhiteSpace(loc.Id);
		}

		private void HandleGotFocus(object sender, RoutedEventArgs e)
		{
			// Controls outside any ListBoxItem leave the selection unchanged.
			if (sender is Control control && WpfUtils.FindAncestor<ListBoxItem>(control) is ListBoxItem listItem)
				listItem.IsSelected = true;
		}
	}
}
