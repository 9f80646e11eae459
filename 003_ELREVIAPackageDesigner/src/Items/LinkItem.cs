/*
 * Models a shortcut entry in the package designer with seven properties: an annotation, the target
 * executable, arguments, an icon, a display name and two nullable flags for start-menu and desktop
 * links. GetValues builds these properties once and hands them to the base class, which stores
 * them and reads or writes them by key. NodeInfo shows the current TargetExecutable value.
 * Serialize writes a single "Link" element holding the properties, and Deserialize ignores any
 * element with a different name.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class LinkItem : PackageDesignerItem
    {
        public override ItemType ItemType => ItemType.Link;

        public override string DisplayName => Resources.LinkName;

        public override Version RequiredInstallerVersion => VersionUtils.PackageManager35170;

        public override string SerializationName => "Link";

        /// <summary>
        /// Looks the value up by key string, so this key must match the "TargetExecutable" key
        /// given in GetValues and in the constructor.
        /// </summary>
        public override string NodeInfo => this.GetPropertyValue("TargetExecutable");

        public LinkItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger)
            : this(parent, itemProvider, context, messenger, null, null, null, null, null, null, null)
        {
        }
        public LinkItem(IPackageDesignerItem parent, IItemProvider packageDesignerItemProvider, IPackageContext packageContext, IMessenger messenger, string annotation, string targetExecutable, string args, string icon, string displayname, bool? startMenuLink, bool? desktopLink)
            : base(parent, packageDesignerItemProvider, packageContext, GetValues(annotation, targetExecutable, args, icon, displayname, startMenuLink, desktopLink), messenger)
        {
            this.AddPropertyChanged("TargetExecutable", null);
        }

        public override void Deserialize(XElement element)
        {
            // A null element or one not named "Link" leaves every property unchanged instead of
            // throwing.
            if (element == null || element.Name != SerializationName)
            {
                return;
            }

            DeserializeProperties(element);
        }

        public override void Serialize(XContainer parent)
        {
            var serializeElement = parent.AddElement(SerializationName);
            SerializeProperties(serializeElement);
        }


        /// <summary>
        /// Yields the properties lazily in a fixed order. The fifth argument of each is the key
        /// that other members of this class look it up by, for example "TargetExecutable" in
        /// NodeInfo.
        /// </summary>
        private static IEnumerable<IPropertyValue> GetValues(string annotation, string targetExecutable, string args, string icon, string displayname, bool? startMenuLink, bool? desktopLink)
        {
            yield return new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation", annotation);
            yield return new TextPropertyValue(Resources.TargetExecutable, Resources.Desc_Link_TargetExecutable, true, true, "TargetExecutable", targetExecutable);
            yield return new TextPropertyValue(Resources.Arguments, Resources.Desc_Link_Arguments, false, true, "Arguments", args);
            yield return new TextPropertyValue(Resources.Icon, Resources.Desc_Link_Icon, false, true, "Icon", icon);
            yield return new TextPropertyValue(Resources.DisplayName, Resources.Desc_Link_DisplayName, false, true, "DisplayName", displayname);
            yield return new BooleanPropertyValue(Resources.CreateStartMenuLinkName, Resources.Desc_Link_CreateStartMenuLink, false, true, "CreateStartMenuLink", startMenuLink);
            yield return new BooleanPropertyValue(Resources.CreateDesktopLinkName, Resources.Desc_Link_CreateDesktopLink, false, true, "CreateDesktopLink", desktopLink);
        }
    }
}
