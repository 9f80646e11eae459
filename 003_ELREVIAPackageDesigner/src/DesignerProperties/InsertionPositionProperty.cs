using System.Collections.Generic;
using System.Linq;
using ELREVIA.PackageDesigner.Properties;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
	/// <summary>
	/// Container property for menu command. Serialization is handled by the <see cref="ContainerProperty.Serialize(System.Xml.Linq.XContainer)"/> which serializes all child properties. 
	/// </summary>
	public sealed class InsertionPositionProperty : ExpandablePropertyValue
	{
		#region Constructor

		/// <param name="desc">Description text</param>
		/// <param name="localization">Localization object for popup name entries, used only if isPopup is true.</param>
		/// <param name="isPopup">True if command is in popup, false if command is positional</param>
		/// <param name="isRequired">Is property required</param>
		public InsertionPositionProperty(string desc, IPackageLocalization localization, bool isPopup = false, bool isRequired = false)
			: base(Resources.InsertionPosition, desc, isRequired, true, "InsertionPosition")
		{
			// Where is required and starts at Last.
			WhereProperty = new EnumProperty<InsertionPosition>(Resources.Where, Resources.Desc_Where, true, true, "Where", InsertionPosition.Last);
			CommandProperty = new GuidProperty(Resources.Command, isPopup ? Resources.Desc_Command_Popup : Resources.Desc_Command_InsertionPosition, false, true, "Command");
			Add(WhereProperty);
			Add(CommandProperty);
			// Only popups get a PopupName. Otherwise PopupNameProperty stays null, hence the null
			// check in Check.
			if (isPopup)
			{
				PopupNameProperty = new LocalizableStringProperty(Resources.PopupName, Resources.Desc_PopupName, false, true, "PopupName", localization);
				Add(PopupNameProperty);
			}
		}

		#endregion

		#region Properties

		public EnumProperty<InsertionPosition> WhereProperty { get; }
		public GuidProperty CommandProperty { get; }
		public LocalizableStringProperty PopupNameProperty { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Before and After need a reference point: a command GUID or a popup name. Last needs
		/// none.
		/// </summary>
		public override ICollection<IMessage> Check()
		{
			var collection = base.Check();
			var value = WhereProperty.Data;
			if (value is InsertionPosition.Before or InsertionPosition.After)
				if (!CommandProperty.Data.HasValue && PopupNameProperty?.Value is null)
					collection.Add(new PackageDesignerMessage(Resources.Error_SpecifyCommandOrPopupIfWhereIsBeforeOrAfter, Severity.Error));

			return collection;
		}

		#endregion
	}
}
