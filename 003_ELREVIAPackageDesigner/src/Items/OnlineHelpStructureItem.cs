/*
 * Describes an online help structure file as a path-based item with an annotation and a file path
 * picked through the dialog service. The short constructor passes a null path, so a new item
 * starts empty. The base class handles storage and tree placement.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class OnlineHelpStructureItem : AbstractPathBasedItem
    {
        public override string SerializationName => "OnlineHelpStructure";

        public override ItemType ItemType => ItemType.OnlineHelpStructure;

        public OnlineHelpStructureItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
            : this(parent, packageDesignerItemProvider, packageContext, dialogService, messenger, null)
        {
        }

        /// <summary>
        /// The onlineHelpStructure value presets the Path property, and the short constructor
        /// passes null for it.
        /// </summary>
        public OnlineHelpStructureItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger, string onlineHelpStructure)
            : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService, onlineHelpStructure), messenger)
        {
        }

        private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService, string? onlineHelpStructure)
        {
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
            // No file filter is passed (null), unlike the merge and help-file items, so this item
            // gives the file picker no filter.
            yield return new FilePropertyValue(Resources.PathName, Resources.Desc_Path_OnlineHelpStructure, true, true, "Path", null, onlineHelpStructure, dialogService);
        }
    }
}
