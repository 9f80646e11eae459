/*
 * Models a dependency on a plug-in that must not exceed a given version, kept as Annotation,
 * PlugIn and Version properties. The constructors create the properties through GetValues and then
 * subscribe to PlugIn and Version changes. Whenever either gets a non-empty value, a
 * RequiredInstallerVersionMessage is sent through the messenger so a receiver can compare
 * installer versions and, if needed, prompt the user. Check adds wrong-format messages for a
 * PlugIn that is not a GUID or a Version that is not a version string. Serialize and Deserialize
 * handle properties only, with no child items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Messages;
using ELREVIA.PackageDesigner.Properties;

using CommunityToolkit.Mvvm.Messaging;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class MaximumPluginVersionDependency : PackageDesignerItem
    {
        #region Creation

        /// <summary>
        /// Used when no plug-in or version is known yet; the full constructor receives null for
        /// both.
        /// </summary>
        public MaximumPluginVersionDependency(
            IPackageDesignerItem parent,
            IItemProvider packageDesignerItemProvider,
            IPackageContext packageContext,
            IMessenger messenger)
            : this(parent, packageDesignerItemProvider, packageContext, messenger, null, null)
        {
        }

        public MaximumPluginVersionDependency(
            IPackageDesignerItem parent, 
            IItemProvider packageDesignerItemProvider, 
            IPackageContext packageContext,
            IMessenger messenger,
            string pluginGuid,
            string version)
            :base(parent, packageDesignerItemProvider, packageContext, GetValues(pluginGuid, version), messenger)
        {
            // The handlers are attached after the base constructor has stored the initial values,
            // so only later changes to PlugIn or Version send the installer version message.
            if (this.GetProperty("PlugIn", out TextPropertyValue guidTextValue))
                guidTextValue.PropertyChanged += TextValueOnPropertyChanged;
            if (this.GetProperty("Version", out TextPropertyValue versionTextValue))
                versionTextValue.PropertyChanged += TextValueOnPropertyChanged;
        }
        #endregion
        #region Overriden Properties

        public override ItemType ItemType => ItemType.MaximumPluginVersionDependency;
        public override string DisplayName => Resources.MaximumPlugInVersionDependencyName;
        /// <summary>
        /// This is the minimum installer version the item needs; the change handler sends it in its
        /// message.
        /// </summary>
        public override System.Version RequiredInstallerVersion => VersionUtils.PackageManager35150;
        public override string SerializationName => "MaximumPlugInVersion";

        #endregion
        #region Overriden Methods

        public override void Serialize(XContainer parent)
        {
            var element = parent.AddElement(SerializationName);
            
            SerializeProperties(element);
        }

        public override void Deserialize(XElement element)
        {
            if (element == null || element.Name != SerializationName)
                return;

            CheckAllowedChildElements(element, s_allowedChildNodes);

            DeserializeProperties(element);
        }

        public override ICollection<IMessage> Check()
        {
            var result = base.Check();
            foreach (var propertyValue in PropertyValues)
            {
                if (!propertyValue.IsRequired || string.IsNullOrEmpty(propertyValue.Value))
                    continue;
                // Each continue moves on to the next property, either when the value parses or
                // when the name is not PlugIn or Version; only break reaches the Add below.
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

        #endregion
        #region Private Methods

        /// <summary>
        /// Runs on any property change of PlugIn or Version, and an emptied value sends nothing.
        /// The VersionTooLow callback shows a Yes/No prompt with a do-not-show-again option tied to
        /// the two fixed key strings. It returns true only when the answer is Yes.
        /// RequiredInstallerVersion is passed for both format arguments of the prompt text.
        /// </summary>
        private void TextValueOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var textProperty = sender as TextPropertyValue;
            if (textProperty != null && !string.IsNullOrEmpty(textProperty.Value))
                Messenger.Send(new RequiredInstallerVersionMessage(RequiredInstallerVersion)
                {
                    VersionTooLow = v =>
                        ((IMessageServiceWithKeys)APEnvironment.MessageService).Prompt(
                            string.Format(Resources.RaiseRequiredInstallerVersionForMaxPluginDependency, RequiredInstallerVersion, RequiredInstallerVersion),
                            PromptChoice.YesNo,
                            PromptResult.Yes,
                            Resources.DoNotShowThisMessageAgain,
                            "RIV_MaxPluginDependency",
                            "RIV_MaxPluginDependency_Key")
                        == PromptResult.Yes
                });
        }

        /// <summary>
        /// A deferred iterator, so the three property objects are created only when the sequence is
        /// enumerated. Annotation gets no initial value, while PlugIn and Version start with the
        /// given guid and version.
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
                string.Format(Resources.Desc_PlugInVersionDependency, Resources.MaximumPluginVersionDependencyMaximum),
                true, true, "Version", version);
        }

        #endregion Private Methods
        #region Private

        /// <summary>
        /// Lists only the three property serialization names and no child item names, matching a
        /// Serialize that writes properties only.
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
