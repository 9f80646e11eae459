namespace ELREVIA.PackageDesigner.Items
{
    /// <summary>
    /// Represents an item with an optional id property
    /// </summary>
    public interface IItemWithIdProperty : IPackageDesignerItem, ISerializableItem, ITreeNodeItem
    {
        /// <summary>
        /// Gets or sets the id property
        /// </summary>
        int? Id
        {
            // Null means the item has no id; because the type is nullable, 0 is a real id distinct
            // from no id.
            get;
            set;
        }
    }
}
