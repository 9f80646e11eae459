/*
 * Chooses the template for an IPropertyValue: expandable values get their own template and all
 * others get the single-property one. Non-property items and non-element containers get null.
 */
using System.Windows;
using System.Windows.Controls;

namespace ELREVIA.PackageDesigner
{
	/// <summary>
	/// Selects the correct DataTemplate for item properties.
	/// </summary>
	public sealed class PropertyDataTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			if (element != null && item is IPropertyValue)
			{
				// Tested first, because expandable values also pass the IPropertyValue check.
				if (item is DesignerProperties.ExpandablePropertyValue)
				{
					return element.FindResource("DataTemplate.ExpandableProperty") as DataTemplate;
				}
				else
				{
					return element.FindResource("DataTemplate.SingleProperty") as DataTemplate;
				}
			}
			return null;
		}
	}
}
