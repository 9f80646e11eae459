/*
 * Builds the popup node from a required localizable name and an insertion position set up for
 * popups, which adds the popup-name entry and is marked required; the base container handles
 * serialization and checks for both.
 */
using ELREVIA.PackageDesigner.Properties;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
	/// <summary>
	/// Container property for popup, serialization is done by the base class. 
	/// </summary>
	public sealed class PopupProperty : ContainerProperty
	{
		#region Constructor

		public PopupProperty(IPackageLocalization localization)
			: base(Resources.Popup, Resources.Desc_Popup, false, true, "Popup")
		{
			NameProperty = new LocalizableStringProperty(Resources.Name, Resources.Desc_Name_Popup, true, true, "Name", localization);
			InsertionPositionProperty = new InsertionPositionProperty(Resources.Desc_InsertionPosition_Menu, localization, true, true);
			// The order added here is the order in which the children are deserialized and
			// checked.
			Add(NameProperty);
			Add(InsertionPositionProperty);
		}

		#endregion

		#region Properties

		public LocalizableStringProperty NameProperty { get; }
		public InsertionPositionProperty InsertionPositionProperty { get; }

		#endregion
	}
}
