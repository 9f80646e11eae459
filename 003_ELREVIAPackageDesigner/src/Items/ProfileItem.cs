/*
 * Describes a profile entry as a path-based item with four properties: a path picked through the
 * dialog service with the Profiles filter, two nullable flags for start-menu and desktop links,
 * and an annotation. There is a single constructor, so every property starts unset. The base class
 * receives s_allowedChildNodes as the child element names this item accepts.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class ProfileItem : AbstractPathBasedItem
    {
        /// <summary>
        /// These names match the property keys from GetValues one for one, so a property added
        /// there needs its key added here as well.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>()
        {
            "Path",
            "Annotation",
            "CreateStartMenuLink",
            "CreateDesktopLink"
        };

        public override string DisplayName => Resources.ProfileItemName;
        public override ItemType ItemType => ItemType.Profile;
        public override string SerializationName => "Profile";
        public ProfileItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IDialogService dialogService, IMessenger messenger)
            : base(parent, packageDesignerItemProvider, packageContext, GetValues(dialogService), messenger)
        {
        }

        private static IEnumerable<IPropertyValue> GetValues(IDialogService dialogService)
        {
            yield return new FilePropertyValue(Resources.PathName, Resources.Desc_Path_Profile, true, true, "Path", FileFilters.Profiles, null, dialogService);
            // The flags start as null rather than false, which gives each an unset state alongside
            // true and false.
            yield return new BooleanPropertyValue(Resources.CreateStartMenuLinkName, Resources.Desc_CreateStartMenuLink, false, true, "CreateStartMenuLink", null);
            yield return new BooleanPropertyValue(Resources.CreateDesktopLinkName, Resources.Desc_CreateDesktopLink, false, true, "CreateDesktopLink", null);
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation");
        }

        protected override HashSet<string> AllowedChildNodes => s_allowedChildNodes;
    }
}
