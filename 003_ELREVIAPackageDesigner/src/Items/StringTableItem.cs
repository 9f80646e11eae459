/*
 * A string table node whose entries are whatever the localization object's Strings collection
 * returns; the constructor arguments and all other behavior come from StringTableItemBase.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;

namespace ELREVIA.PackageDesigner.Items
{
	public sealed class StringTableItem : StringTableItemBase
	{
		#region Constructor

		public StringTableItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IPackageLocalization localization, IDialogService dialogService, IMessenger messenger)
			: base(parent, itemProvider, context, localization, dialogService, messenger)
		{
		}

		#endregion

		#region IPackageDesignerItem

		/// <summary>
		/// Without a localization object, Entries is null.
		/// </summary>
		public override ObservableCollection<LocalizableString> Entries => _localization?.Strings;
		public override string DisplayName => Properties.Resources.StringTableItemName;
		public override ItemType ItemType => ItemType.StringTable;
		#endregion
	}
}
