/*
 * Models one package component that holds child components and other items, with a property set
 * built by GetValues under a fresh id from the context. Serialize splits the properties into leaf
 * ones, written inside a General element, and ones with children, written directly under the
 * component element. Child components go into ChildComponents, the remaining items into Items, and
 * dependencies last under the component itself. Deserialize reads the same layout back and first
 * checks the element names at each level. Check reports duplicate file ids, and setting a compiler
 * version sends a message that asks to raise the required installer version.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Messages;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace ELREVIA.PackageDesigner.Items
{
    /// <summary>
    /// A component of the package, holding child components and items.
    /// </summary>
    public sealed class ComponentItem : PackageDesignerItem, IItemWithIdProperty
    {
        /// <summary>
        /// Creates a component item.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="itemProvider"></param>
        /// <param name="context"></param>
        /// <param name="localization"></param>
        /// <param name="dialogService"></param>
        /// <param name="messenger"></param>
        public ComponentItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IPackageLocalization localization, IDialogService dialogService, IMessenger messenger)
            : base(parent, itemProvider, context, GetValues(context.NewId(), localization, dialogService), messenger)
        {
            // Registers the handler so that any later change on the RequiredCompilerVersion
            // property, such as setting its Data, runs RequiredCompilerVersionPropertyChanged and
            // sends the installer version message.
            AddPropertyChanged("RequiredCompilerVersion", RequiredCompilerVersionPropertyChanged);
            AddPropertyChanged("Name", null);
        }

        /// <summary>
        /// The display name of the item
        /// </summary>
        public override string DisplayName => Resources.ComponentItemName;

        /// <summary>
        /// Gets the required installer version of the concrete item. Based on the ELREVIA version the installer must have at least this version.
        /// </summary>
        public override Version RequiredInstallerVersion
        {
            get
            {
                // As soon as any compiler version is set, the fixed minimum constant is returned
                // instead of the base value. If the version is cleared to null, the getter falls
                // back to the base result again.
                if (this.GetProperty("RequiredCompilerVersion", out VersionProperty prop) && prop.Data != null)
                {
                    return new Version(Constants.MinVersionForRequiredCompilerVersion);
                }
                return base.RequiredInstallerVersion;
            }
        }

        /// <summary>
        /// The unique item type of the item
        /// </summary>
        public override ItemType ItemType => ItemType.Component;

        /// <summary>
        /// A unique serialization name, this node will be child of an Component element in the XML file.
        /// </summary>
        public override string SerializationName => "Component";

        // info string for tree view
        public override string NodeInfo => this.GetPropertyValue("Name");

        /// <summary>
        /// Gets or sets the id of the item.
        /// </summary>
        public int? Id
        {
            get
            {
                // Returns null when the item has no Id property, and the setter then does nothing,
                // so callers must handle a missing id.
                return this.GetProperty("Id", out IdProperty prop) ? prop.Data : null;
            }
            set
            {
                if (this.GetProperty("Id", out IdProperty prop))
                {
                    prop.Data = value;
                }
            }
        }

        /// <summary>
        /// Override the return value to specify the allowed child items of a component.
        /// </summary>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public override Cardinality AllowedChildCount(ItemType itemType)
        {
            // Children of these types may repeat any number of times, a Dependencies child may
            // appear at most once, and every other type is rejected with Zero.
            switch (itemType)
            {
                case ItemType.Component:
                case ItemType.PlugIn:
                case ItemType.ProfileChange:
                case ItemType.Library:
                case ItemType.File:
                case ItemType.Folder:
                case ItemType.DeviceDescription:
                case ItemType.Profile:
                case ItemType.LibraryProfile:
                case ItemType.OnlineHelpFile:
                case ItemType.OnlineHelpMerge:
                case ItemType.OnlineHelpStructure:
                case ItemType.AddMenuCommand:
                case ItemType.AddToolbarCommand:
                case ItemType.AssignShortcut:
                case ItemType.VisualizationStyle:
                case ItemType.VisualizationExtension:
                case ItemType.Link:
                case ItemType.ExternalCall:
                    return Cardinality.ZeroOrMore;
                case ItemType.Dependencies:
                    return Cardinality.ZeroOrOne;
                default:
                    return Cardinality.Zero;
            }
        }

        /// <summary>
        /// Insert a child node. A child component is placed behind the existing child components.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public override void InsertChild(int index, IPackageDesignerItem item)
        {
            // Keeps child components grouped in front of all other children, whatever index the
            // caller passed. The item itself is left out of the count. For example, with children
            // [C1, C2, F1], a new component requested at index 3 gets index 2 and lands before F1.
            // If CanAddChild fails, the caller's index goes to the base unchanged.
            if (item.ItemType == ItemType.Component && this.CanAddChild(item))
            {
                index = Children.TakeWhile(c => c.ItemType == ItemType.Component).Count(
                    c => c != item);
            }
            base.InsertChild(index, item);
        }

        /// <summary>
        /// Gets the combined path of the item below the root node.
        /// </summary>
        /// <returns></returns>
        public override string GetTreePath()
        {
            return this.GetNumberedTreePath();
        }

        /// <summary>
        /// Serialize to XML
        /// </summary>
        /// <param name="parent"></param>
        public override void Serialize(XContainer parent)
        {
            var xml = parent.AddElement(this.SerializationName);
            // The General element is always written, even when the item has no leaf properties.
            var general = xml.AddElement("General");
            // Only properties without children go into General; properties with children, such as
            // ProfileSelectionList, are written further down.
            foreach (var pv in this.PropertyValues.Where(p => p.Children.Count == 0))
            {
                pv.Serialize(general);
            }
            // ChildComponents is emitted only when at least one child component exists, so
            // Deserialize may receive a null element here.
            if (this.Children.Any(c => c.ItemType == ItemType.Component))
            {
                var childComponents = xml.AddElement("ChildComponents");
                SerializeItems(childComponents, this.Children.Where(c => c.ItemType == ItemType.Component));
            }
            // Properties with children are written directly under the component element, after
            // ChildComponents and before Items, and Deserialize reads them from the same level.
            foreach (var pv in this.PropertyValues.Where(p => p.Children.Count > 0))
            {
                pv.Serialize(xml);
            }
            // Items is always written. Dependencies are placed under the component element rather
            // than inside Items, which matches the last DeserializeItems call in Deserialize.
            var items = xml.AddElement("Items");
            // first all items except dependencies
            SerializeItems(items, this.Children.Where(c => c.ItemType != ItemType.Component 
                && c.ItemType != ItemType.Dependencies));
            // then all dependencies
            SerializeItems(xml, this.Children.Where(c => c.ItemType == ItemType.Dependencies));
        }

        /// <summary>
        /// Deserialize from XML
        /// </summary>
        /// <param name="element"></param>
        public override void Deserialize(XElement element)
        {
            // these are direct children of the component node: <General><ChildComponents><Dependencies><Items><ProfileSelectionList>

            if (element == null || element.Name != this.SerializationName)
                return;
            // The top-level check uses s_allowedChildNodes, so any element other than the five
            // names listed there is rejected before any property is read.
            PackageDesignerItem.CheckAllowedChildElements(element, s_allowedChildNodes);
            var generalNode = element.Element("General");
            var generalProps = PropertyValues.Where(p => p.Children.Count == 0);
            // The allowed names inside General come from the leaf properties themselves, so adding
            // a property to GetValues also makes its element valid here.
            PackageDesignerItem.CheckAllowedChildElements(generalNode, PackageDesignerItem.ExtractNodeNames(generalProps));
            foreach (var pv in generalProps)
            {
                pv.Deserialize(generalNode);
            }
            var childComponents = element.Element("ChildComponents");
            // Child components are read from ChildComponents, where only Component elements are
            // allowed.
            DeserializeItems(childComponents, s_allowedChildNodesForChildComps, "Component");
            foreach (var pv in this.PropertyValues.Where(p => p.Children.Count > 0))
            {
                pv.Deserialize(element);
            }
            var items = element.Element("Items");
            // Regular items are read from Items, and then dependencies are read from the component
            // element itself, mirroring the order in Serialize.
            DeserializeItems(items, s_allowedChildNodesForItems, null);
            DeserializeItems(element, null, "Dependencies");
        }

        /// <summary>
        /// Check the component item for errors.
        /// </summary>
        /// <returns></returns>
        public override ICollection<IMessage> Check()
        {
            // Only direct FileItem children are compared, and files with a null id are never
            // reported. For example, three files with id 7 give one error for 7, and its source is
            // the second of those files.
            var messages = base.Check();
            // check file ids
            foreach (var duplicateIdGroup in this.Children.OfType<FileItem>()
                .GroupBy(fi => fi.Id)
                .Where(g => g.Key.HasValue)
                .Where(g => g.Count() > 1))
            {
                var message = new PackageDesignerMessage(String.Format(ELREVIA.PackageDesigner.Properties.Resources.Error_DuplicateFileId_0, duplicateIdGroup.Key), Severity.Error);
                message.SetSource(duplicateIdGroup.Skip(1).FirstOrDefault());
                messages.Add(message);
            }
            return messages;
        }

        /// <summary>
        /// These are the elements Serialize can write under a component. ProfileSelectionList is
        /// the only property here that has children.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
        {
            "General", "ChildComponents", "Dependencies",
            "Items", "ProfileSelectionList"
        };
        private static readonly HashSet<string> s_allowedChildNodesForChildComps = new HashSet<string>
        {
            "Component"
        };
        private static readonly HashSet<string> s_allowedChildNodesForItems = new HashSet<string>
        {
            "PlugIn", "ProfileChange", "Library", "LibraryProfile",
            "File", "Folder", "DeviceDescription", "Profile",
            "OnlineHelpFile", "OnlineHelpStructure", "OnlineHelpMerge",
            "AddMenuCommand", "AddToolbarCommand", "AssignShortcut", "Link", 
            "VisualizationExtension", "VisualizationStyle", "Dependencies", "ExternalCall"
        };

        /// <summary>
        /// The id comes from context.NewId() in the constructor. ProfileSelectionList is the only
        /// expandable property, and its three children are attributes, which places it outside
        /// General during serialization.
        /// </summary>
        private static IList<IPropertyValue> GetValues(int id, IPackageLocalization localization, IDialogService dialogService)
        {
            var items = new List<IPropertyValue>
            {
                new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation"),
                new BooleanPropertyValue(Resources.Selectable, Resources.SelectableDescription, true, true, "Selectable", true),
                new LocalizableStringProperty(Resources.Description, Resources.DescriptionDescription, false, true, "Description", localization),
                new FilePropertyValue(Resources.Icon, Resources.IconDescription, false, true, "Icon", dialogService, true),
                new IdProperty(Resources.Desc_Id_Component) { Data = id },
                new LocalizableStringProperty(Resources.Name, Resources.Desc_Name_Component, true, true, "Name", localization),
                new VersionProperty(Resources.RequiredCompilerVersion, Resources.RequiredCompilerVersionDescription, false, true, "RequiredCompilerVersion"),
                new BooleanPropertyValue(Resources.SelectedByDefault, Resources.SelectedByDefaultDescription, true, true, "SelectedByDefault", true),
                new ExpandablePropertyValue(Resources.ProfileSelectionList, Resources.ProfileSelectionListDescription, false, true, "ProfileSelectionList")
                {
                    new BooleanPropertyValue(Resources.ActiveProfileOnly, Resources.ActiveProfileOnlyDescription, false, true, "ActiveProfileOnly", false) { IsAttribute = true },
                    new BooleanPropertyValue(Resources.Hide, Resources.HideDescription, false, true, "Hide", false) { IsAttribute = true },
                    new LocalizableStringProperty(Resources.ProfileChange, Resources.ProfileChangeDescription, false, true, "Profile", localization) { IsAttribute = true }
                }
            };
            return items;
        }

        /// <summary>
        /// RequiredCompiler version property changed, raise required installer version if necessary.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RequiredCompilerVersionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The message is sent only when the Data of a VersionProperty changes to a non-null
            // value, so clearing the version sends nothing.
            var prop = sender as VersionProperty;
            if (prop != null && prop.Data != null
                && e.PropertyName == nameof(prop.Data))
            {
                // The receiver gets the fixed minimum version, and the VersionTooLow delegate
                // prompts the user. It returns true when the result is Cancel, which is also the
                // default result passed to the prompt. The two key strings identify the prompt for
                // its "do not show this message again" option.
                Messenger.Send(new RequiredInstallerVersionMessage(new Version(Constants.MinVersionForRequiredCompilerVersion))
                {
                    VersionTooLow = v => ((IMessageServiceWithKeys)APEnvironment.MessageService).Prompt(String.Format(
                            Resources.RaiseRequiredInstallerVersionForCompilerVersion, Constants.MinVersionForRequiredCompilerVersion, Constants.MinVersionForRequiredCompilerVersion),
                            PromptChoice.OKCancel, PromptResult.Cancel, Resources.DoNotShowThisMessageAgain,
                            "RIV_RequiredCompilerVersion", "RIV_RequiredCompilerVersion_Key") ==  PromptResult.Cancel
                });
            }
        }
    }
}
