/*
 * Defines one target directory entry, with an annotation, an id, a localizable name and
 * description, a prompt flag and a default value. It is read from and written to a
 * TargetDirectoryDefinition element. Deserialize ignores a null or differently named element.
 * Otherwise it checks the child elements against the allowed set before reading the properties.
 * Serialize adds the element and writes the properties into it. The localization is passed only to
 * the two localizable properties.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;

namespace ELREVIA.PackageDesigner.Items;

public sealed class TargetDirectoryDefinitionItem : PackageDesignerItem
{
    /// <summary>
    /// The child element names accepted inside TargetDirectoryDefinition; each one matches a
    /// property key from GetValues.
    /// </summary>
    private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
    {
        "Annotation",
        "Id",
        "Name",
        "Description",
        "PromptUser",
        "DefaultValue"
    };

    public override string SerializationName => "TargetDirectoryDefinition";

    public override ItemType ItemType => ItemType.TargetDirectoryDefinition;

    public TargetDirectoryDefinitionItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IPackageLocalization localization, IDialogService dialogService, IMessenger messenger)
        : base(parent, itemProvider, context, GetValues(localization), messenger)
    {
        AddPropertyChanged("Name", null);
    }

    public override void Deserialize(XElement element)
    {
        // The XName is compared with the string through its implicit conversion. On a mismatch the
        // properties keep their defaults.
        if (element == null || element.Name != SerializationName)
        {
            return;
        }
        // The child elements are checked before any property is read from them.
        CheckAllowedChildElements(element, s_allowedChildNodes);
        DeserializeProperties(element);
    }

    public override void Serialize(XContainer parent)
    {
        // The element is always written, even when properties are empty.
        XElement element = parent.AddElement(SerializationName);
        SerializeProperties(element);
    }

    private static IList<IPropertyValue> GetValues(IPackageLocalization localization)
    {
        return new List<IPropertyValue>
        {
            new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation"),
            new IntegerProperty(Resources.ID, Resources.TargetDirDef_Id_Desc, true, true, "Id"),
            new LocalizableStringProperty(Resources.Name, Resources.TargetDirDef_Name_Desc, true, true, "Name", localization),
            new LocalizableStringProperty(Resources.Description, Resources.TargetDirDef_Desc_Desc, false, true, "Description", localization),
            new BooleanPropertyValue(Resources.TargetDirDef_PromptUser, Resources.TargetDirDef_PromptUser_Desc, false, true, "PromptUser", true),
            new TextPropertyValue(Resources.TargetDirDef_DefaultValue, Resources.TargetDirDef_DefaultValue_Desc, true, true, "DefaultValue")
        };
    }
}
