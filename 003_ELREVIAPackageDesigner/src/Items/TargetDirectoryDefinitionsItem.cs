/*
 * Container for TargetDirectoryDefinition children; it accepts any number of them and no other
 * child type. It reads them from a TargetDirectoryDefinitions element and writes that element only
 * when at least one child exists.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.Messaging;

namespace ELREVIA.PackageDesigner.Items;

public sealed class TargetDirectoryDefinitionsItem : PackageDesignerItem
{
    private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string> { "TargetDirectoryDefinition" };

    public override string SerializationName => "TargetDirectoryDefinitions";

    public override ItemType ItemType => ItemType.TargetDirectoryDefinitions;

    public TargetDirectoryDefinitionsItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IPackageLocalization localization, IDialogService dialogService, IMessenger messenger)
        : base(parent, itemProvider, context, null, messenger)
    {
    }

    public override Cardinality AllowedChildCount(ItemType itemType)
    {
        if (itemType == ItemType.TargetDirectoryDefinition)
        {
            return Cardinality.ZeroOrMore;
        }
        return Cardinality.Zero;
    }

    public override void Deserialize(XElement element)
    {
        // A null or differently named element leaves the container empty.
        if (element == null || element.Name != SerializationName)
        {
            return;
        }
        CheckAllowedChildElements(element, s_allowedChildNodes);
        // Each TargetDirectoryDefinition child element becomes one child item.
        DeserializeItems(element, null, "TargetDirectoryDefinition");
    }

    public override void Serialize(XContainer parent)
    {
        // With no children the element is left out, so an empty list leaves no trace in the XML.
        if (Children.Count >= 1)
        {
            XElement element = parent.AddElement(SerializationName);
            SerializeItems(element, base.Children);
        }
    }
}
