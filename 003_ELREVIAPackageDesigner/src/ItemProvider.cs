/*
 * Maps each designer item kind to its display name, icon, class and optional element name, and
 * builds items through a private container that resolves their constructor dependencies. The
 * constructor fills the kind table, derives the element-name index from it and registers each item
 * class, so every request yields a new object. Creation by element name resolves the kind and then
 * takes the kind-based path, which checks the parent and puts it first in the constructor
 * arguments. A shared counter, exposed through IPackageContext, hands out numeric ids.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ELREVIA.PackageDesigner.Items;
using System.Collections.Immutable;

namespace ELREVIA.PackageDesigner
{
	public sealed class ItemProvider : IItemProvider, IPackageContext
	{
		/// <summary>
		/// A private container rather than a shared default, so each provider resolves itself and
		/// its own services.
		/// </summary>
		private readonly Ioc _ioc = new Ioc();
		private readonly Dictionary<string, ItemType> _serializationTypes;
		private readonly Dictionary<ItemType, PackageDesignerItemInfo> _itemInfo;

		/// <summary>
		/// Last id handed out; NewId increments it first, so a fresh provider starts its ids at 1.
		/// </summary>
		private int _componentId;
		public String WorkingDirectory { get; set; }

		public ItemProvider(IMessenger messenger)
		{
			// Checked before the container is built, so a null messenger is never registered as a
			// singleton.
			if (messenger == null)
				throw new ArgumentNullException(nameof(messenger));

			// The provider registers itself under both interfaces it implements, so items asking
			// for either receive this instance and share its id counter.
			ServiceProvider serviceProvider = new ServiceProvider()
				.AddSingleton<IPackageContext>(this)
				.AddSingleton<IItemProvider>(this)
				.AddSingleton<IDialogService, DialogService>()
				.AddSingleton<IPackageLocalization, PackageLocalization>()
				.AddSingleton(messenger);

			// ToDictionary throws if two entries share an ItemType, so each kind may appear only
			// once. A kind missing here makes CreatePackageDesignerItem throw for every kind
			// except Package.
			_itemInfo = new PackageDesignerItemInfo[]
			{
				new PackageDesignerItemInfo(ItemType.Package, Properties.Resources.PackageItemName, typeof(PackageItem), "Package"),
				new PackageDesignerItemInfo(ItemType.General, Properties.Resources.GeneralItemName, typeof(GeneralItem), "General"),
				new PackageDesignerItemInfo(ItemType.Component, Properties.Resources.ComponentItemName, typeof(ComponentItem), "Component"),
				new PackageDesignerItemInfo(ItemType.StringTable, Properties.Resources.StringTableItemName, typeof(StringTableItem)),
				new PackageDesignerItemInfo(ItemType.FileTable, Properties.Resources.FileTableItemName, typeof(FileTableItem)),
				new PackageDesignerItemInfo(ItemType.PlugIn, Properties.Resources.PlugInItemName, typeof(PlugInItem), "PlugIn"),
				new PackageDesignerItemInfo(ItemType.ProfileChange, Properties.Resources.ProfileChangeItemName, typeof(ProfileChangeItem), "ProfileChange"),
				new PackageDesignerItemInfo(ItemType.Library, Properties.Resources.LibraryItemName, typeof(LibraryItem), "Library"),
				new PackageDesignerItemInfo(ItemType.File, Properties.Resources.FileItemName, typeof(FileItem), "File"),
				new PackageDesignerItemInfo(ItemType.Folder, Properties.Resources.FolderItemName, typeof(FolderItem), "Folder"),
				new PackageDesignerItemInfo(ItemType.DeviceDescription, Properties.Resources.DeviceDescriptionItemName, typeof(DeviceDescriptionItem), "DeviceDescription"),
				new PackageDesignerItemInfo(ItemType.Profile, Properties.Resources.ProfileItemName, typeof(ProfileItem), "Profile"),
				new PackageDesignerItemInfo(ItemType.LibraryProfile, Properties.Resources.LibraryProfileItemName, typeof(LibraryProfileItem), "LibraryProfile"),
				new PackageDesignerItemInfo(ItemType.OnlineHelpFile, Properties.Resources.OnlineHelpFileItemName, typeof(OnlineHelpFileItem), "OnlineHelpFile"),
				new PackageDesignerItemInfo(ItemType.OnlineHelpMerge, Properties.Resources.OnlineHelpMergeName, typeof(OnlineHelpMergeItem), "OnlineHelpMerge"),
				new PackageDesignerItemInfo(ItemType.OnlineHelpStructure, Properties.Resources.OnlineHelpStructureName, typeof(OnlineHelpStructureItem), "OnlineHelpStructure"),
				new PackageDesignerItemInfo(ItemType.PackageReferences, Properties.Resources.PackageReferencesItemName, typeof(PackageReferencesItem), "PackageReferences"),
				new PackageDesignerItemInfo(ItemType.ReferencedPackage, Properties.Resources.ReferencedPackageItemName, typeof(ReferencedPackageItem), "ReferencedPackage"),
				new PackageDesignerItemInfo(ItemType.MinimumPluginVersionDependency, Properties.Resources.MinimumPlugInVersionDependencyName, typeof(MinimumPluginVersionDependency), "MinimumPlugInVersion"),
				new PackageDesignerItemInfo(ItemType.MaximumPluginVersionDependency, Properties.Resources.MaximumPlugInVersionDependencyName, typeof(MaximumPluginVersionDependency), "MaximumPlugInVersion"),
				new PackageDesignerItemInfo(ItemType.MinimumProfileDependency, Properties.Resources.MinimumProfileDependencyName, typeof(MinimumProfileDependency), "MinimumProfile"),
				new PackageDesignerItemInfo(ItemType.Dependencies, Properties.Resources.DependenciesName, typeof(VirtualDependenciesItem), "Dependencies"),
				new PackageDesignerItemInfo(ItemType.AddMenuCommand, Properties.Resources.AddMenuCommandItemName, typeof(AddMenuCommandItem), "AddMenuCommand"),
				new PackageDesignerItemInfo(ItemType.AddToolbarCommand, Properties.Resources.AddToolbarCommandItemName, typeof(AddToolbarCommandItem), "AddToolbarCommand"),
				new PackageDesignerItemInfo(ItemType.AssignShortcut, Properties.Resources.AssignShortcutItemName, typeof(AssignShortcutItem), "AssignShortcut"),
				new PackageDesignerItemInfo(ItemType.VisualizationStyle, Properties.Resources.VisualizationStyleName, typeof(VisualizationStyleItem), "VisualizationStyle"),
				new PackageDesignerItemInfo(ItemType.VisualizationExtension, Properties.Resources.VisualizationExtensionName, typeof(VisualizationExtensionItem), "VisualizationExtension"),
				new PackageDesignerItemInfo(ItemType.Link, Properties.Resources.LinkName, typeof(LinkItem), "Link"),
				new PackageDesignerItemInfo(ItemType.ThirdPartyLicenses, Properties.Resources.PartyLicensesName, typeof(ThirdPartyLicenseItem)),
				new PackageDesignerItemInfo(ItemType.ReleaseNotes, Properties.Resources.ReleaseNotesName, typeof(ReleaseNotesItem)),
				new PackageDesignerItemInfo(ItemType.ReleaseNotesLocalization, Properties.Resources.ReleaseNote, typeof(ReleaseNoteItem)),
				new PackageDesignerItemInfo(ItemType.TargetDirectoryDefinitions, Properties.Resources.TargetDirDefs, typeof(TargetDirectoryDefinitionsItem), "TargetDirectoryDefinitions"),
				new PackageDesignerItemInfo(ItemType.TargetDirectoryDefinition, Properties.Resources.TargetDirDef, typeof(TargetDirectoryDefinitionItem), "TargetDirectoryDefinition"),
				new PackageDesignerItemInfo(ItemType.ExternalCall, Properties.Resources.ExternalCall, typeof(ExternalCallItem),  "ExternalCall"),
				new PackageDesignerItemInfo(ItemType.Installation, Properties.Resources.Installation, typeof(InstallationItem),  "Installation"),
				new PackageDesignerItemInfo(ItemType.Uninstallation, Properties.Resources.Uninstallation, typeof(UninstallationItem),  "Uninstallation"),
				new PackageDesignerItemInfo(ItemType.EnvironmentVariable, Properties.Resources.EnvironmentVariable, typeof(EnvironmentVariableItem),  "EnvironmentVariable"),
				new PackageDesignerItemInfo(ItemType.Exit, Properties.Resources.Exit, typeof(ExitItem), "Exit"),
			}.ToDictionary(info => info.ItemType);

			// Only entries with a SerializationName are indexed, so kinds given none cannot be
			// created from an element. Element names may differ from kind names: "MinimumProfile"
			// maps to ItemType.MinimumProfileDependency. A duplicate name would throw here.
			_serializationTypes = _itemInfo.Values
				.Where(v => v.SerializationName != null)
				.ToDictionary(info => info.SerializationName, info => info.ItemType);

			foreach (PackageDesignerItemInfo info in _itemInfo.Values)
			{
				// Each item class is registered as transient, so every creation yields a new
				// object. All registrations must be in place before ConfigureServices hands the
				// provider to the container.
				serviceProvider.AddTransient(info.Type);
			}
			_ioc.ConfigureServices(serviceProvider);
		}

		public IPackageDesignerItem CreatePackageDesignerItem(ItemType itemType, IPackageDesignerItem parent = null, params object[] additionalArgs)
		{
			// The root package needs no parent and is resolved directly, skipping the AcceptsChild
			// and table checks.
			if (itemType == ItemType.Package)
				return _ioc.GetRequiredService<PackageItem>();

			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// The parent decides which child kinds it accepts. A refused kind is reported as a
			// SerializationException, the same type the string overload throws for unknown
			// elements.
			if (parent.AcceptsChild(itemType) == false)
				throw new SerializationException($"Item Type {itemType} is not supported by parent {parent.ItemType}.");

			if (!_itemInfo.TryGetValue(itemType, out PackageDesignerItemInfo info))
				throw new SerializationException($"Item Type {itemType} does not provide any item info.");

			// The parent always goes first in the constructor arguments. For extra args {ctx} the
			// list becomes {parent, ctx}. With none, or with a null array passed explicitly, it is
			// just {parent}.
			if (additionalArgs?.Any() == true)
			{
				additionalArgs = new object[] { parent }.Concat(additionalArgs).ToArray();
			}
			else
			{
				additionalArgs = new object[] { parent };
			}
			return (IPackageDesignerItem)_ioc.CreateInstance(info.Type, additionalArgs);
		}

		public IPackageDesignerItem CreatePackageDesignerItem(string serializationName, IPackageDesignerItem parent)
		{
			// An unknown name throws a SerializationException; a null name throws from the
			// dictionary lookup itself.
			if (!_serializationTypes.TryGetValue(serializationName, out ItemType itemType))
				throw new SerializationException($"Element '{serializationName}' is not supported.");

			// The extra argument is an EmptyContext carrying the current WorkingDirectory. Its
			// NewId always returns 0 and its SetNextId does nothing, so it never touches this
			// provider's counter.
			return CreatePackageDesignerItem(
				itemType,
				parent,
				new EmptyContext { WorkingDirectory = this.WorkingDirectory });
		}

		public string GetSerializationName(ItemType itemType)
		{
			// Returns null both for unknown kinds and for kinds registered without an element
			// name.
			return _itemInfo.TryGetValue(itemType, out PackageDesignerItemInfo info) == true ? info.SerializationName : null;
		}

		public string GetStandardName(ItemType itemType)
		{
			return _itemInfo.TryGetValue(itemType, out PackageDesignerItemInfo info) ? info.DisplayName : null;
		}

		public Icon GetIcon(ItemType itemType)
		{
			return _itemInfo.TryGetValue(itemType, out PackageDesignerItemInfo info) ? info.Icon : null;
		}

		public int NewId()
		{
			// An atomic increment that returns the new value, so concurrent callers never receive
			// the same id.
			return Interlocked.Increment(ref _componentId);
		}

		public void SetNextId(int id)
		{
			// Stores id as the last value issued, so after SetNextId(5) the next NewId returns 6.
			Interlocked.Exchange(ref _componentId, id);
		}

		/// <summary>
		/// An IPackageContext that only carries a working directory. Its id methods do nothing,
		/// which leaves the provider's counter untouched.
		/// </summary>
		private sealed class EmptyContext : IPackageContext
		{
			public string WorkingDirectory { get; set; }

			public int NewId() => 0;

			public void SetNextId(int id) { }
		}
	}
}
