/*
 * Layered property interfaces: descriptive data, then children, then a text Value and attribute
 * flag, then a link to the owning item that path-based properties use to build paths.
 */
using System.Collections.Generic;

namespace ELREVIA.PackageDesigner
{
    public interface IProperty : ISerializableItem
    {
        string Name { get; }
        string Description { get; }
        bool IsRequired { get; }
    }

    public interface IPropertyContainer : IProperty
    {
        ICollection<IPropertyValue> Children { get; }
    }

    public interface IPropertyValue : IPropertyContainer
    {
        string Value { get; set; }
        bool IsAttribute { get; }
    }

    public interface IPropertyValueWithParentItem : IPropertyValue
    {
        IPackageDesignerItem ParentItem { get; set; }
    }
}
