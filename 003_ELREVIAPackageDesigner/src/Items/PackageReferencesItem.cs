/*
 * Groups the package's references to other packages. It holds only an annotation property and
 * accepts any number of ReferencedPackage children and no other child type. Serialize writes a
 * "PackageReferences" element only when there is at least one child, putting the children first
 * and the properties after. Deserialize checks the child names against the allowed set, then reads
 * the ReferencedPackage children, then the properties.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class PackageReferencesItem : PackageDesignerItem
    {
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>()
        {
            "Annotation",
            "ReferencedPackage",
        };


        public override string DisplayName => Resources.PackageReferencesItemName;

        public override string SerializationName => "PackageReferences";

        public override ItemType ItemType => ItemType.PackageReferences;
        public PackageReferencesItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger)
            : base(parent, itemProvider, context, GetValues(), messenger)
        {
        }

        /// <summary>
        /// Every item type other than ReferencedPackage gets Cardinality.Zero, so no other kind of
        /// child can be added.
        /// </summary>
        public override Cardinality AllowedChildCount(ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.ReferencedPackage:
                    return Cardinality.ZeroOrMore;
            }
            return Cardinality.Zero;
        }

        public override void Serialize(XContainer parent)
        {
            // With no children nothing is written at all, so an annotation set on an empty group
            // is not saved either.
            if (Children.Count < 1)
            {
                return;
            }

            var serializeElement = parent.AddElement(SerializationName);

            // Children are written before the properties, so the ReferencedPackage elements come
            // before the Annotation element in the output.
            SerializeItems(serializeElement, Children);
            SerializeProperties(serializeElement);
        }

        public override void Deserialize(XElement element)
        {
            if (element == null || element.Name != SerializationName)
            {
                return;
            }

            CheckAllowedChildElements(element, s_allowedChildNodes);

            // Only child elements named ReferencedPackage become child items here.
            DeserializeItems(element, null, "ReferencedPackage");

            DeserializeProperties(element);
        }

        private static IEnumerable<IPropertyValue> GetValues()
        {
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
        }
    }
}
