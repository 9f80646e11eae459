/*
 * Models a dependency on a plug-in that must be present in at least a given version, kept as
 * Annotation, PlugIn and Version properties. Serialization and format checks mirror the maximum
 * dependency. However, this class does not override RequiredInstallerVersion and attaches no
 * change handlers, so editing its values sends no messages. Deserialize ignores elements with
 * another name. Check reports a PlugIn value that is not a GUID and a Version value that is not a
 * version string.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class MinimumPluginVersionDependency : PackageDesignerItem
    {
        #region Creation

        /// <summary>
        /// Used when no plug-in or version is known yet; the full constructor receives null for
        /// both.
        /// </summary>
        public MinimumPluginVersionDependency(
            IPackageDesignerItem parent,
           IItemProvider packageDesignerItemProvider,
           IPackageContext packageContext,
           IMessenger messenger)
            : this(parent, packageDesignerItemProvider, packageContext, messenger, null, null)
        {
        }

        /// <summary>
        /// Initial values reach the properties only through GetValues; nothing else is set up here.
        /// </summary>
        public MinimumPluginVersionDependency(
            IPackageDesignerItem parent, 
            IItemProvider packageDesignerItemProvider, 
            IPackageContext packageContext,
            IMessenger messenger,
            string pluginGuid, 
            string version)
            : base(parent, packageDesignerItemProvider, packageContext, GetValues(pluginGuid, version), messenger)
        {
        }

        #endregion
        #region Overriden Properties

        public override ItemType ItemType => ItemType.MinimumPluginVersionDependency;
        public override string DisplayName => Resources.MinimumPlugInVersionDependencyName;
        public override string SerializationName => "MinimumPlugInVersion";

        #endregion
        #region Overriden Methods

        public override void Serialize(XContainer parent)
        {
            var element = parent.AddElement(SerializationName);

            SerializeProperties(element);
        }

        public override void Deserialize(XElement element)
        {
            // A null or differently named element leaves the item unchanged.
            if (element == null || element.Name != SerializationName)
                return;

            CheckAllowedChildElements(element, s_allowedChildNodes);

            DeserializeProperties(element);
        }

        /// <summary>
        /// Format checks run only on required, non-empty values, so an unset field produces no
        /// format message here. Example: Version '2.0' passes Version.TryParse, while '2' fails
        /// because a single component does not parse, and adds one wrong-format message.
        /// </summary>
        public override ICollection<IMessage> Check()
        {
            var result = base.Check();
            foreach (var propertyValue in PropertyValues)
            {
                if (!propertyValue.IsRequired || string.IsNullOrEmpty(propertyValue.Value))
                    continue;
                // Properties other than PlugIn and Version hit default and continue; break is
                // reached only after a failed parse.
                switch (propertyValue.SerializationName)
                {
                    case "PlugIn":
                        if (System.Guid.TryParse(propertyValue.Value, out _))
                            continue;
                        break;
                    case "Version":
                        if (System.Version.TryParse(propertyValue.Value, out _))
                            continue;
                        break;
                    default:
                        continue;
                }
                result.Add(PackageDesignerMessage.WrongFormatMessage(propertyValue.Name, propertyValue.Value));
            }
            return result;
        }

        /// <summary>
        /// A deferred iterator yielding three new properties; the Version description is formatted
        /// with the minimum wording resource.
        /// </summary>
        private static IEnumerable<IPropertyValue> GetValues(string guid, string version)
        {
            yield return new TextPropertyValue(Resources.Annotation,
                Resources.AnnotationDescription,
                false, true, "Annotation");
            yield return new TextPropertyValue(Resources.PlugInName,
                Resources.Desc_MinimumPluginVersionDependency_Plugin,
                true, true, "PlugIn", guid);
            yield return new TextPropertyValue(Resources.Version,
                string.Format(Resources.Desc_PlugInVersionDependency, Resources.PluginVersionDependencyMinimum),
                true, true, "Version", version);
        }

        #endregion
        #region Private

        /// <summary>
        /// Must list the same serialization names that GetValues uses.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
        {
            "Annotation",
            "PlugIn",
            "Version"
        };

        #endregion
    }
}
