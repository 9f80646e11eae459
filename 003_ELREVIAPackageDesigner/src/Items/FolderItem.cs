/*
 * Defines a path-based package item for a folder with four editable properties: target folder,
 * source folder path, an archive-folder flag and an annotation. The static property factory feeds
 * the base constructor. The allowed-node set handed back to the base class names exactly the same
 * four serialization names.
 */
using System.Collections.Generic;
using _3S.ElreVia.Core.Messages;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Messages;
using ELREVIA.PackageDesigner.Properties;
using _3S.ElreVia.Utilities;
using _3S.ElreVia.Core;

namespace ELREVIA.PackageDesigner.Items
{
	public sealed class FolderItem : AbstractPathBasedItem
	{
		public override string DisplayName
		{
			get
			{
				return Resources.FolderItemName;
			}
		}

		public override ItemType ItemType
		{
			get
			{
				return ItemType.Folder;
			}
		}

		public override string SerializationName
		{
			get
			{
				return "Folder";
			}
		}

		public FolderItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
			: base(parent, itemProvider, packageContext, GetValues(dialogService), messenger)
		{}

		/// <summary>
		/// Builds a new list on every call, so items never share property objects; of these
		/// properties, only the folder picker receives the dialog service.
		/// </summary>
		private static IList<IPropertyValue> GetValues(IDialogService dialogService)
		{
			return new List<IPropertyValue>
			{
				new TextPropertyValue(Resources.TargetFolder, Resources.TargetFolderDescription_Folder, true, true, "TargetFolder"),
				new FolderPropertyValue(Resources.PathName, Resources.Desc_Path_Folder, true, true, "Path", dialogService, true),
				new BooleanPropertyValue(Resources.IgnoreArchiveFolder, Resources.IgnoreArchiveFolderDescription_Folder, false, true, "IgnoreArchiveFolder", true),
				new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation"),
			};
		}

		/// <summary>
		/// Must stay in step with the serialization names used in GetValues; a property added there
		/// but not here would not be listed as an allowed child node.
		/// </summary>
		private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
		{
			"TargetFolder",
			"Path",
			"IgnoreArchiveFolder",
			"Annotation",
		};

		protected override HashSet<string> AllowedChildNodes
		{
			get
			{
				return s_allowedChildNodes;
			}
		}
	}
}
