/*
 * Picks the detail-view template for an item by its runtime type, looking it up by resource key
 * from the container. Null is returned for items it cannot match.
 */
using System.Windows;
using System.Windows.Controls;
using ELREVIA.PackageDesigner.Items;

namespace ELREVIA.PackageDesigner
{
	/// <summary>
	/// Selects the correct DataTemplate for the PackageDesignerItem detail view.
	/// </summary>
	public sealed class ItemDataTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			if (element != null && item != null)
			{
				// Tested first, so these types keep the string-table template even if they also
				// implement the general interface.
				if (item is StringTableItem || item is FileTableItem)
				{
					return element.FindResource("DataTemplate.StringTableItem") as DataTemplate;
				}
				else if (item is IPackageDesignerItem)
				{
					return element.FindResource("DataTemplate.IPackageDesignerItem") as DataTemplate;
				}
			}
			return null;
		}
	}
}
