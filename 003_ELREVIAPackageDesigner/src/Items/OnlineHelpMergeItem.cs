/*
 * Describes an online help merge file as a path-based item with two properties: a free-text
 * annotation and a file path picked through the dialog service with the OnlineHelpMerge file
 * filter. The short constructor passes a null path, so a new item starts with no file. The base
 * class handles storage and tree placement.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class OnlineHelpMergeItem : AbstractPathBasedItem
    {
        public override string SerializationName => "OnlineHelpMerge";

        public override ItemType ItemType => ItemType.OnlineHelpMerge;
        public OnlineHelpMergeItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
            : this(parent, packageDesignerItemProvider, packageContext, dialogService, messenger, null)
        {
        }
        public OnlineHelpMergeItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger, string onlineHelpMerge)
            : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService, onlineHelpMerge), messenger)
        {
        }

        private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService, string? onlineHelpMerge)
        {
            // The annotation is always created without an initial value, so a caller can preset
            // only the path.
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
            yield return new FilePropertyValue(Resources.PathName, Resources.Desc_Path_OnlineHelpMerge, true, true, "Path", FileFilters.OnlineHelpMerge, onlineHelpMerge, dialogService);
        }
    }
}
