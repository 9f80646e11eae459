/*
 * Exposes the localization's file table as a string-table item and hands out file-selection
 * commands for each culture. The entries come from the shared localization object's Files
 * collection. The neutral-culture command is built once and reused, while a culture-specific
 * command is created on every request.
 */
using System.Collections.ObjectModel;
using _3S.ElreVia.Core.Messages;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner.Properties;

namespace ELREVIA.PackageDesigner.Items
{
	public sealed class FileTableItem : StringTableItemBase
	{
		private readonly SelectLocalizedFileCommand	_selectNeutralFileCommand;

		public override ObservableCollection<LocalizableString> Entries
		{
			get
			{
				// Yields null when no localization object was supplied, so callers must cope with
				// a missing table.
				return _localization?.Files;
			}
		}

		public override string DisplayName
		{
			get
			{
				return Resources.FileTableItemName;
			}
		}

		public override ItemType ItemType
		{
			get
			{
				return ItemType.FileTable;
			}
		}

		public override string SerializationName
		{
			get
			{
				return "FileTable";
			}
		}

		public FileTableItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IPackageLocalization localization, IDialogService dialogService, IMessenger messenger)
			: base(parent, itemProvider, context, localization, dialogService, messenger)
		{
			// Built once with an empty culture so that every neutral request returns this same
			// instance.
			_selectNeutralFileCommand = new SelectLocalizedFileCommand(_dialogService, string.Empty);
		}

		public SelectLocalizedFileCommand NewLocalizedFileSelectionCommand(string culture)
		{
			// Null and empty both map to the neutral command; any other culture, such as "de",
			// gets a new command on each call.
			if (string.IsNullOrEmpty(culture))
			{
				return _selectNeutralFileCommand;
			}

			return new SelectLocalizedFileCommand(_dialogService, culture);
		}
	}
}
