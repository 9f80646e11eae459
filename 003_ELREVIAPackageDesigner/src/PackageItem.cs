/*
 * Models the root of a package definition as a tree item whose fixed children (general data,
 * string and file tables, package references, release notes, third-party licenses, target
 * directories) exist from construction and cannot all be removed. Components are the only children
 * that can occur any number of times, and they are kept right after the general item. Serialize
 * and Deserialize map the tree to and from a "Package" XML element, and loading from a working
 * directory reads its package.manifest through Deserialize. After loading, the largest component
 * ID in the tree is passed to the shared context so that new items get fresh IDs. It also checks
 * for duplicate component IDs, removes temporary working directories when deactivated, and answers
 * requests to add or raise a visualization package reference.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Utilities;
using ELREVIA.PackageDesigner.Items;
using ELREVIA.PackageDesigner.Messages;
using ELREVIA.PackageDesigner.Utils;

namespace ELREVIA.PackageDesigner
{
    /// <summary>
    /// Receives VisuReferenceRequiredMessage through the messenger passed to the base class.
    /// </summary>
    public sealed class PackageItem : PackageDesignerItem, IRecipient<VisuReferenceRequiredMessage>
    {
        public override string DisplayName
        {
            get { return Properties.Resources.PackageItemName; }
        }

        public override ItemType ItemType
        {
            get { return ItemType.Package; }
        }

        public override string SerializationName
        {
            get { return "Package"; }
        }

        /// <summary>
        /// Element names accepted directly under the package element; Deserialize hands this set to
        /// CheckAllowedChildElements before reading anything.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
        {
            "General"
            , "Components"
            , "Strings"
            , "PackageReferences"
            , "TargetDirectoryDefinitions"
        };

        private readonly IPackageLocalization _localization;

        internal IItemProvider ItemProvider => _itemProvider;

        /// <summary>
        /// No parent is passed to the base, which makes this the root item; the child creation
        /// below runs once per package instance.
        /// </summary>
        public PackageItem(IItemProvider itemProvider, IPackageLocalization localization, IPackageContext context, IMessenger messenger)
            : base(null, itemProvider, context, null, messenger)
        {
            _localization = localization;

            // The order of these additions is the initial child order, which InsertChild relies
            // on: General first, then the default Component, then the remaining fixed items.
            _children.Add(_itemProvider.CreatePackageDesignerItem(ItemType.General, this, context));
            _children.Add(_itemProvider.CreatePackageDesignerItem(ItemType.Component, this));
            _children.Add(_itemProvider.CreatePackageDesignerItem(ItemType.StringTable, this));
            _children.Add(_itemProvider.CreatePackageDesignerItem(ItemType.FileTable, this));
            _children.Add(_itemProvider.CreatePackageDesignerItem(ItemType.PackageReferences, this));
            _children.Add(_itemProvider.CreatePackageDesignerItem(ItemType.ReleaseNotes, this, context));
            _children.Add(_itemProvider.CreatePackageDesignerItem(ItemType.ThirdPartyLicenses, this, context));
            _children.Add(_itemProvider.CreatePackageDesignerItem(ItemType.TargetDirectoryDefinitions, this));
        }

        /// <summary>
        /// Does nothing when the working directory or its package.manifest is missing; exceptions
        /// from XDocument.Load propagate to the caller.
        /// </summary>
        public void DeserializeFromWorkingDirectory()
        {
            if (Directory.Exists(_context.WorkingDirectory))
            {
                var manifestPath = Path.Combine(_context.WorkingDirectory, "package.manifest");
                if (AuthFile.Exists(manifestPath))
                {
                    var document = XDocument.Load(manifestPath);
                    Deserialize(document.Root);
                }
            }
        }

        /// <summary>
        /// Every fixed child type is limited to exactly one; components are unlimited, and any
        /// other item type is not allowed under the package.
        /// </summary>
        public override Cardinality AllowedChildCount(ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.General:
                case ItemType.FileTable:
                case ItemType.StringTable:
                case ItemType.PackageReferences:
                    return Cardinality.One;
                case ItemType.ThirdPartyLicenses:
                case ItemType.ReleaseNotes:
                case ItemType.TargetDirectoryDefinitions:
                    return Cardinality.One;
                case ItemType.Component:
                    return Cardinality.ZeroOrMore;
            }
            return Cardinality.Zero;
        }

        public override void InsertChild(int index, IPackageDesignerItem item)
        {
            // For a component that may be added, the requested index is replaced by the length of
            // the leading run of General and Component children, not counting the item itself.
            // With children General, Component, StringTable, the run has two items, so the new
            // component goes to index 2, after the last component and before StringTable.
            if (item.ItemType == ItemType.Component && this.CanAddChild(item))
            {
                //Always insert new children behind the default ones.
                index = _children.TakeWhile(c => c.ItemType == ItemType.Component || c.ItemType == ItemType.General).Count(c => c != item);
            }
            base.InsertChild(index, item);
        }

        public override void RemoveChild(IPackageDesignerItem item)
        {
            // Null and the four mandatory item types are silently ignored; components, release
            // notes, third-party licenses and target directory definitions are passed to the base.
            if (item == null
                || item.ItemType == ItemType.General
                || item.ItemType == ItemType.StringTable
                || item.ItemType == ItemType.FileTable
                || item.ItemType == ItemType.PackageReferences)
            {
                return;
            }

            base.RemoveChild(item);
        }

        public override void Serialize(XContainer parent)
        {
            // Verify runs before any XML is written, ahead of every child's output.
            Verify();

            var packageElement = parent.AddElement(SerializationName);

            // Localization goes first, followed by General and then a Components element that
            // holds every component in child order.
            _localization.Serialize(packageElement);

            this.GetChild(ItemType.General).Serialize(packageElement);

            var componentsElement = packageElement.AddElement("Components");
            foreach (var component in this.GetChildren(ItemType.Component))
            {
                component.Serialize(componentsElement);
            }
            // The third-party license item is written inside Components, after the regular
            // components, so it is stored as one more component entry.
            this.GetChild(ItemType.ThirdPartyLicenses).Serialize(componentsElement);

            var packageReferences = this.GetChild(ItemType.PackageReferences);
            // Package references and target directory definitions are written only when they have
            // children, so an empty list leaves no element behind.
            if (packageReferences.Children.Count > 0)
            {
                packageReferences.Serialize(packageElement);
            }

            var targetDirectoryDefinition = this.GetChild(ItemType.TargetDirectoryDefinitions);
            if (targetDirectoryDefinition.Children.Count > 0)
            {
                targetDirectoryDefinition.Serialize(packageElement);
            }
        }

        public override void Deserialize(XElement element)
        {
            // A null element or one with another name leaves the current state unchanged without
            // raising an error.
            if (element == null || element.Name != SerializationName)
            {
                return;
            }

            CheckAllowedChildElements(element, s_allowedChildNodes);

            _localization.Deserialize(element.Element(_localization.SerializationName));

            this.GetChild(ItemType.General)
                .Deserialize(element.Element("General"));

            // A missing or childless PackageReferences element leaves the existing references as
            // they are.
            var packageReferencesElement = element.Element("PackageReferences");
            if (packageReferencesElement != null && packageReferencesElement.HasElements)
            {
                this.GetChild(ItemType.PackageReferences).Deserialize(packageReferencesElement);
            }

            // remove first to keep 3rd party licences item in the list!
            foreach (var component in this.GetChildren(ItemType.Component).ToArray())
            {
                RemoveChild(component);
            }

            // Each Component element becomes a new item, which is deserialized before it is added
            // so that its Name can be checked.
            foreach (var componentElement in element.Elements("Components").Elements("Component"))
            {
                var component = _itemProvider.CreatePackageDesignerItem(ItemType.Component, this);

                component.Deserialize(componentElement);

                // The entry whose Name equals the generated license component name is loaded into
                // the existing license item; the temporary component created for it is not added.
                if ((component as ComponentItem)?.GetPropertyValue("Name") == ThirdPartyLicenseItem.GeneratedComponentName)
                {
                    // reuse the built-in license item created by default
                    var thirdPartyLicense = Children.OfType<ThirdPartyLicenseItem>().First();
                    thirdPartyLicense.Deserialize(componentElement);
                    AddChild(thirdPartyLicense);
                }

                else
                {
                    AddChild(component);
                }
            }

            var targetDirectoryDefinitionsElement = element.Element("TargetDirectoryDefinitions");
            if (targetDirectoryDefinitionsElement != null && targetDirectoryDefinitionsElement.HasElements)
            {
                this.GetChild(ItemType.TargetDirectoryDefinitions).Deserialize(targetDirectoryDefinitionsElement);
            }

            // Release notes receive the whole package element instead of a child element, so they
            // locate their own data within it.
            this.GetChild(ItemType.ReleaseNotes).Deserialize(element);

            var items = Children.OfType<IItemWithIdProperty>()
                .Traverse(c => c.Children.OfType<IItemWithIdProperty>());

            // The next ID is one past the largest ID in the whole tree and of the third-party
            // license's component, and a missing ID counts as 0. An empty tree gives 1, and IDs 3
            // and 7 give 8.
            var licenseId = Children.OfType<ThirdPartyLicenseItem>().FirstOrDefault()?._id ?? 0;
            var maxId = items.Select(item => item.Id ?? 0).Append(licenseId).Max();
            _context.SetNextId(maxId);
        }

        public override void PackContentToPackage(string baseDir)
        {
            base.PackContentToPackage(baseDir);
            _localization.PackContentToPackage(baseDir);
        }

        public override ICollection<IMessage> Check()
        {
            // Errors are appended to the collection returned by the base check, so that collection
            // must accept additions.
            var messages = base.Check();

            foreach (var message in _localization.Check())
            {
                messages.Add(message);
            }

            // Components are collected across all nesting levels and grouped by ID, and components
            // without an ID are skipped. Each ID used more than once gives one error: IDs 5, 5, 5
            // give a single message.
            foreach (var group in Children.OfType<ComponentItem>()
                .Traverse(c => c.Children.OfType<ComponentItem>())
                .GroupBy(c => c.Id)
                .Where(g => g.Key.HasValue)
                .Where(g => g.Count() > 1))
            {
                var message = new PackageDesignerMessage(string.Format(Properties.Resources.Error_DuplicateComponentId_0, group.Key), Severity.Error);
                // The message points to the second component with that ID, so the first occurrence
                // is treated as the valid one.
                message.SetSource(group.Skip(1).FirstOrDefault());
                messages.Add(message);
            }

            return messages;
        }

        protected override void OnDeactivated()
        {
            try
            {
                // The directory is deleted recursively only when it exists and its path begins
                // with the system temp path; other working directories are never touched.
                if (Directory.Exists(_context.WorkingDirectory)
                    && _context.WorkingDirectory.StartsWith(Path.GetTempPath()))
                {
                    Directory.Delete(_context.WorkingDirectory, true);
                }
            }
            catch (Exception ex)
            {
                // Deletion failures become a warning message, so deactivation continues and
                // base.OnDeactivated still runs.
                APUtils.AddWarningMessage(string.Format(Properties.Resources.Warning_FailedToDeleteTempDirectory_0, ex.Message), false);
            }

            base.OnDeactivated();
        }

        /// <summary>
        /// First throws if there is no PackageReferencesItem child; since PackageReferences cannot
        /// be removed, the constructor's item is normally present.
        /// </summary>
        public void Receive(VisuReferenceRequiredMessage message)
        {
            var packageReferences = Children.OfType<PackageReferencesItem>().First();
            var item = VisuUtils.GetVisuReference(packageReferences);

            // With no reference yet, one is added only if the references item accepts another
            // referenced package and the prompt returns true; a missing prompt callback counts as
            // a refusal.
            if (item == null)
            {
                if (packageReferences.AcceptsChild(ItemType.ReferencedPackage)
                    && (message.PromptForVisuReferenceFunc?.Invoke(VersionUtils.Visu4200) ?? false))
                {
                    var newReference = new ReferencedPackageItem(packageReferences, ItemProvider, _context, Messenger,
                        VisuUtils.ID2_VISU_PACKAGE, VersionUtils.Visu4200.ToString(), "4.255.255.255",
                        false);

                    packageReferences.InsertChild(packageReferences.Children.Count, newReference);
                }
            }
            else
            {
                // An existing reference is only raised, never lowered: if its lower bound is below
                // Visu4200 and the prompt agrees, that bound is set to Visu4200.
                var version = VisuUtils.GetReferenceFromVersion(item, out var internalItem);
                if (version < VersionUtils.Visu4200)
                {
                    if (message.PromptForVisuReferenceFunc?.Invoke(VersionUtils.Visu4200) ?? false)
                    {
                        internalItem.Value = VersionUtils.Visu4200.ToString();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Immutable description of an item type: its display name, serialization name, icon and the
    /// implementing Type.
    /// </summary>
    public sealed class PackageDesignerItemInfo
    {
        public PackageDesignerItemInfo(
            ItemType itemType
            , string displayName
            , Type type
            , string serializationName = null
            , System.Drawing.Icon icon = null)
        {
            ItemType = itemType;
            // Display name and type are required and throw ArgumentNullException when null;
            // serialization name and icon may stay null.
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            Type = type ?? throw new ArgumentNullException(nameof(type));

            SerializationName = serializationName;

            Icon = icon;
        }

        public ItemType ItemType { get; }

        public string DisplayName { get; }

        public string SerializationName { get; }

        public System.Drawing.Icon Icon { get; }

        internal Type Type { get; }
    }
}
