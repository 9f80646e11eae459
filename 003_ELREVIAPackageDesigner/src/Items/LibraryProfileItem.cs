/*
 * Represents a library profile entry as a path-based item that is saved as a "LibraryProfile"
 * element. It holds a file path, picked through the dialog service with the library-profile
 * filter, and a free annotation. The longer constructor seeds the path with a given profile, and
 * the shorter one passes null.
 */
namespace ELREVIA.PackageDesigner.Items
{
    using System.Collections.Generic;
    using System.IO;
    using _3S.ElreVia.Core.Objects;
    using CommunityToolkit.Mvvm.Messaging;
    using DesignerProperties;
    using Properties;

    public sealed class LibraryProfileItem : AbstractPathBasedItem
    {
        public override string SerializationName => "LibraryProfile";

        public override ItemType ItemType => ItemType.LibraryProfile;
        
        public LibraryProfileItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, 
            IDialogService dialogService, IMessenger messenger) : this(parent, packageDesignerItemProvider, packageContext, dialogService, messenger, null)
        {
        }

        public LibraryProfileItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, 
            IDialogService dialogService, IMessenger messenger, string libraryProfile)
            : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService, libraryProfile), messenger)
        {
        }

        /// <summary>
        /// Yields the path before the annotation, which is the reverse of MinimumProfileDependency.
        /// The base class therefore receives this item's properties in a different order.
        /// </summary>
        private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService, string libraryProfile) 
        {
            yield return new DesignerProperties.FilePropertyValue(Resources.PathName, Resources.Desc_Path_LibraryProfile, true, true, "Path", FileFilters.LibraryProfile,
                                                            libraryProfile, dialogService, true, 1);
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
        }
    }
}
