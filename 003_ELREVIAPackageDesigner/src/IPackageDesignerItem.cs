/*
 * Defines package tree items: each has a type, a parent, read-only children changed through
 * AddChild, InsertChild and RemoveChild, property values and context menu commands. It is
 * serialized through ISerializableItem.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ELREVIA.PackageDesigner
{
    /// <summary>
    /// The number of children of a given type an item allows, as returned by AllowedChildCount.
    /// </summary>
    public enum Cardinality
    {
        Zero,
        ZeroOrOne,
        ZeroOrMore,
        One,
        OneOrMore
    }

    public interface IPackageDesignerItem : ISerializableItem, ITreeNodeItem
    {
        string DisplayName { get; }
        System.Version RequiredInstallerVersion { get; }
        ItemType ItemType { get; }
        IPackageDesignerItem Parent { get; set; }
        ReadOnlyObservableCollection<IPackageDesignerItem> Children { get; }
        IReadOnlyList<IPropertyValue> PropertyValues { get; }
        ICollection<IVisualCommand> ContextMenuItems { get; }
        Cardinality AllowedChildCount(ItemType itemType);
        void AddChild(IPackageDesignerItem item);
        void InsertChild(int index, IPackageDesignerItem item);
        void RemoveChild(IPackageDesignerItem item);
        /// <summary>
        /// The item's folder inside the package. ExtractionPath resolves stored paths back to files
        /// and is empty when there is none.
        /// </summary>
        string GetTreePath();
        IPackageDesignerItem Clone();

        string ExtractionPath { get; }
    }
}
