/*
 * Creates designer items, either by item type with extra arguments or by serialization name when
 * reading. It also maps item types to names and icons.
 */
using System.Drawing;

namespace ELREVIA.PackageDesigner
{
    public interface IItemProvider
    {
        IPackageDesignerItem CreatePackageDesignerItem(ItemType itemType, IPackageDesignerItem parent,
            params object[] additionalArgs);

        IPackageDesignerItem CreatePackageDesignerItem(string serializationName, IPackageDesignerItem parent);
        string GetSerializationName(ItemType itemType);
        string GetStandardName(ItemType itemType);
        Icon GetIcon(ItemType itemType);
    }
}
