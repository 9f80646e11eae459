/*
 * Models the dependency entries of a package design. MinimumProfileDependency is a path-based item
 * that holds an annotation text and a profile file path. VirtualDependenciesItem groups such
 * entries under a "Dependencies" XML element and holds no data of its own. It accepts any number
 * of minimum plug-in version, maximum plug-in version and minimum-profile children, and no other
 * kind. On load it checks child element names against its allowed set and then reads the three
 * kinds in a fixed order. On save it writes its children as they are.
 */
namespace ELREVIA.PackageDesigner.Items
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;
    using _3S.ElreVia.Core;
    using _3S.ElreVia.Core.Messages;
    using _3S.ElreVia.Core.Objects;
    using CommunityToolkit.Mvvm.Messaging;
    using DesignerProperties;
    using Messages;
    using Properties;
    
    public sealed class MinimumProfileDependency : AbstractPathBasedItem
    {
        public override string SerializationName => "MinimumProfile";

        public override ItemType ItemType => ItemType.MinimumProfileDependency;

        public override string DisplayName => Properties.Resources.MinimumProfileDependencyName;

        public MinimumProfileDependency(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, 
            IDialogService dialogService, IMessenger messenger) : this(parent, packageDesignerItemProvider, packageContext, dialogService, messenger, null)
        {
        }

        public MinimumProfileDependency(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, 
            IDialogService dialogService, IMessenger messenger, string profile)
            : base(parent, packageDesignerItemProvider, packageContext, GetValues(profile, dialogService), messenger)
        {
        }

        /// <summary>
        /// Yields the annotation first and the profile path second, and the base class receives
        /// them in that order. The profile argument, which may be null, becomes the path property's
        /// preset value and is filtered through FileFilters.Profiles.
        /// </summary>
        private static IEnumerable<IPropertyValue> GetValues(string profile, IDialogService dialogService) 
        {
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
            yield return new DesignerProperties.FilePropertyValue(Resources.PathName, Resources.Desc_Path_MinimalProfile, true, true, 
                    "Path", FileFilters.Profiles, profile, dialogService, true, 1);
        }
    }

    public sealed class VirtualDependenciesItem : PackageDesignerItem
    {
        public override ItemType ItemType => ItemType.Dependencies;
        public override string SerializationName => "Dependencies";

        /// <summary>
        /// The group is built with a null context and a null property list, so all of its
        /// serialized content comes from its children.
        /// </summary>
        public VirtualDependenciesItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, 
            IDialogService dialogService, IMessenger messenger) : base(parent, packageDesignerItemProvider, null, null, messenger) 
        {
        }

        /// <summary>
        /// Only the three dependency kinds may appear, each any number of times. For example, a
        /// LibraryProfile child gets Cardinality.Zero and is therefore not allowed here.
        /// </summary>
        public override Cardinality AllowedChildCount(ItemType itemType)
        {
            return itemType == ItemType.MinimumPluginVersionDependency || itemType == ItemType.MaximumPluginVersionDependency
                    || itemType == ItemType.MinimumProfileDependency ? Cardinality.ZeroOrMore : Cardinality.Zero;
        }

        /// <summary>
        /// Writes an empty Dependencies element and then appends each child's own element inside
        /// it.
        /// </summary>
        public override void Serialize(XContainer parent)
        {
            XElement element = parent.AddElement(SerializationName);
            SerializeItems(element, Children);
        }

        /// <summary>
        /// These are XML element names, so they are spelled "PlugIn" rather than matching the
        /// ItemType names. "MinimumProfile" equals MinimumProfileDependency.SerializationName.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string> { "MinimumPlugInVersion", "MaximumPlugInVersion", "MinimumProfile" };
        public override void Deserialize(XElement element)
        {
            CheckAllowedChildElements(element, s_allowedChildNodes);
            // Each kind is read in its own pass, so the kinds are processed in this order whatever
            // their order in the file.
            DeserializeItems(element, null, "MinimumPlugInVersion");
            DeserializeItems(element, null, "MaximumPlugInVersion");
            DeserializeItems(element, null, "MinimumProfile");
        }
    }
}
