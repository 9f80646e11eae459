/*
 * Defines miscellaneous installer step items. EnvironmentVariableItem holds a Name and a Value
 * stored as attributes. ExitItem holds a code, an error flag, a message and an abort-on-error
 * option. ExternalCallItem holds at most one Installation child and at most one Uninstallation
 * child, and InstallationItem is the concrete Installation item. Each item writes one element
 * named by its SerializationName and ignores an element with a different name on load. ExitItem
 * also sends a message asking to raise the required installer version when AbortOnError gets a
 * value. ExternalCallItem starts with an Installation child, which loading discards.
 */
namespace ELREVIA.PackageDesigner.Items
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using _3S.ElreVia.Core.Messages;
    using CommunityToolkit.Mvvm.Messaging;

    public sealed class EnvironmentVariableItem : PackageDesignerItem
    {
        public EnvironmentVariableItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger) 
            : base(parent, itemProvider, context, GetValues(), messenger)
        {
        }

        public override string SerializationName
        {
            get { return "EnvironmentVariable"; }
        }

        public override void Serialize(XContainer parent)
        {
            XElement element = parent.AddElement(SerializationName);
            SerializeProperties(element);
        }

        public override void Deserialize(XElement element)
        {
            if (element == null || element.Name != SerializationName)
            {
                return;
            }
            // Attribute names are checked against Name and Value before the properties are read.
            // Both properties set IsAttribute, matching this allowed set.
            CheckAllowedAttributes(element, s_allowedAttributes);
            DeserializeProperties(element);
        }

        public override string NodeInfo
        {
            get { return this.GetPropertyValue("Name"); }
        }

        public override ItemType ItemType
        {
            get { return ItemType.EnvironmentVariable; }
        }

        private static IList<IPropertyValue> GetValues()
        {
            return new List<IPropertyValue> { new DesignerProperties.TextPropertyValue(Properties.Resources.EnvironmentVariableItem_Name, Properties.Resources.EnvironmentVariableItem_Name_Description, true, true, "Name") { IsAttribute = true },
                                              new DesignerProperties.TextPropertyValue(Properties.Resources.EnvironmentVariableItem_Value, Properties.Resources.EnvironmentVariableItem_Value_Description, true, true, "Value") { IsAttribute = true } };
        }

        public override Version RequiredInstallerVersion => VersionUtils.PackageManager3550;

        private static readonly HashSet<string> s_allowedAttributes = new HashSet<string> { "Name", "Value" };
    }


    public sealed class ExitItem : PackageDesignerItem
    {
        public ExitItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger) 
            : base(parent, itemProvider, context, GetValues(), messenger)
        {
            if(this.GetProperty("AbortOnError", out DesignerProperties.BooleanPropertyValue boolProp))
            {
                boolProp.PropertyChanged += AbortOnErrorPropertyOnPropertyChanged;
            }
        }

        /// <summary>
        /// Reacts only to Data changes. When the boolean's Value string is non-empty, it sends a
        /// RequiredInstallerVersionMessage for PackageManager35170. The test is a non-empty Value,
        /// not a true flag.
        /// </summary>
        private void AbortOnErrorPropertyOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var prop = sender as DesignerProperties.BooleanPropertyValue;
            if (e.PropertyName == nameof(DesignerProperties.BooleanPropertyValue.Data))
            {
                if (!string.IsNullOrEmpty(prop?.Value))
                {
                    // The VersionTooLow callback shows a Yes/No prompt that defaults to Yes and
                    // offers "do not show again" under the given keys. It returns true only when
                    // the answer is Yes.
                    Messenger.Send(new Messages.RequiredInstallerVersionMessage(VersionUtils.PackageManager35170)
                            {
                                VersionTooLow = v => ((_3S.ElreVia.Core.IMessageServiceWithKeys)APEnvironment.MessageService).Prompt(
                                    string.Format(Properties.Resources.RaiseRequiredInstallerVersionFor, Properties.Resources.ExitItem_AbortOnError, VersionUtils.PackageManager35170, VersionUtils.PackageManager35170),
                                    _3S.ElreVia.Core.PromptChoice.YesNo, _3S.ElreVia.Core.PromptResult.Yes,
                                    Properties.Resources.DoNotShowThisMessageAgain, "RIV_AbortOnErr", "RIV_AbortOnErr_Key", null) == _3S.ElreVia.Core.PromptResult.Yes
                            });
                }
            }
        }

        public override string SerializationName
        {
            get { return "Exit"; }
        }

        public override void Serialize(XContainer parent)
        {
            XElement element = parent.AddElement(SerializationName);
            SerializeProperties(element);
        }

        public override void Deserialize(XElement element)
        {
            if (element == null || element.Name != SerializationName)
            {
                return;
            }
            // Child element names are checked against s_allowedElements, which lists the four
            // property keys from GetValues.
            CheckAllowedChildElements(element, s_allowedElements);
            DeserializeProperties(element);
        }

        public override string NodeInfo
        {
            // Prefixes the code for the tree label; for example, a code of 3 is shown as "Code:
            // 3".
            get { return "Code: " + this.GetPropertyValue("Code"); }
        }

        public override ItemType ItemType
        {
            get { return ItemType.Exit; }
        }

        private static IList<IPropertyValue> GetValues()
        {
            return new List<IPropertyValue> { new DesignerProperties.IntegerProperty(Properties.Resources.ExitItem_Code, Properties.Resources.ExitItem_Code_Description, false, true, "Code"),
                                              new DesignerProperties.BooleanPropertyValue(Properties.Resources.ExitItem_IsError, Properties.Resources.ExitItem_IsError_Description, false, true, "IsError", true),
                                              new DesignerProperties.TextPropertyValue(Properties.Resources.ExitItem_Message, Properties.Resources.ExitItem_Message_Description, false, true, "Message"),
                                              new DesignerProperties.BooleanPropertyValue(Properties.Resources.ExitItem_AbortOnError, Properties.Resources.ExitItem_AbortOnError_Description, false, true, "AbortOnError", false) };
        }

        public override Version RequiredInstallerVersion => VersionUtils.PackageManager3550;

        internal static readonly HashSet<string> s_allowedElements = new HashSet<string> 
        { 
            "Code", "IsError", "Message", "AbortOnError" 
        };
    }

    public sealed class ExternalCallItem : PackageDesignerItem
    {
        public ExternalCallItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger) 
            : base(parent, itemProvider, context, GetValues(), messenger)
        {
            // A newly created ExternalCall starts with one Installation child obtained from the
            // item provider.
            var installationChild = _itemProvider.CreatePackageDesignerItem(ItemType.Installation, this);
            this.AddChild(installationChild);
        }

        public override Cardinality AllowedChildCount(ItemType itemType)
        {
            // Installation and Uninstallation may each appear at most once, and no other child
            // kind is accepted.
            return itemType == ItemType.Installation || itemType == ItemType.Uninstallation ? Cardinality.ZeroOrOne : Cardinality.Zero;
        }

        public override string SerializationName
        {
            get { return "ExternalCall"; }
        }

        public override void Serialize(XContainer parent)
        {
            // An ExternalCall with no children writes nothing, not even its annotation.
            if(!Children.Any())
            {
                return;
            }
            XElement element = parent.AddElement(SerializationName);
            SerializeProperties(element);
            SerializeItems(element, Children);
        }

        public override Version RequiredInstallerVersion => VersionUtils.PackageManager3550;

        /// <summary>
        /// "Annotation" is listed here because the annotation property is stored as a child element
        /// beside the two step elements.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string> {"Annotation", "Installation", "Uninstallation"};

        public override void Deserialize(XElement element)
        {
            // Drops the Installation child that the constructor added, so that a loaded
            // Installation does not sit beside it. This happens before the name check, so a null
            // or mismatched element still leaves the item with no children.
            if (Children.Count == 1)
            {
                RemoveChild(Children.First());
            }
            if (element == null || element.Name != SerializationName)
            {
                return;
            }
            CheckAllowedChildElements(element, s_allowedChildNodes);
            DeserializeProperties(element);
            DeserializeItems(element, null, "Installation");
            DeserializeItems(element, null, "Uninstallation");
        }

        public override ItemType ItemType
        {
            get { return ItemType.ExternalCall; }
        }

        private static IList<IPropertyValue> GetValues()
        {
            return new List<IPropertyValue> {new DesignerProperties.TextPropertyValue(Properties.Resources.Annotation, Properties.Resources.AnnotationDescription, false, true, "Annotation") };
        }
    }

    /// <summary>
    /// All installation behaviour comes from AbstractInstallation; this class only supplies the
    /// "Installation" element name and its ItemType.
    /// </summary>
    public sealed class InstallationItem : AbstractInstallation
    {
        public InstallationItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger) 
            : base(parent, itemProvider, context, messenger)
        {
        }

        public override string SerializationName
        {
            get { return "Installation"; }
        }

        public override ItemType ItemType
        {
            get { return ItemType.Installation; }
        }
    }
}
