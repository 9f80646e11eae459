/*
 * Runs a file as an installation step. Each instance holds Annotation, FileName, Arguments and
 * CreateNoWindow properties, and any number of EnvironmentVariable and Exit child items.
 * Deserialize accepts only an element named for the item and checks its child names against a
 * fixed set. It then reads the properties, followed by the two child kinds, while Serialize writes
 * the properties and then every child.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;

using CommunityToolkit.Mvvm.Messaging;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner.Items
{
    public abstract class AbstractInstallation : PackageDesignerItem
    {
        #region Creation

        /// <summary>
        /// GetValues builds a new list of new property objects on each call, so no two
        /// installations share property instances.
        /// </summary>
        protected AbstractInstallation(IPackageDesignerItem parent, IItemProvider itemProvider,
            IPackageContext context, IMessenger messenger)
            : base(parent, itemProvider, context, GetValues(), messenger)
        {
        }

        #endregion

        #region IPackageDesignerItem implementations

        /// <summary>
        /// NodeInfo is the FileName property's current text, read each time it is requested.
        /// </summary>
        public override string NodeInfo => this.GetPropertyValue("FileName");

        #endregion

        #region PackageDesignerItem implementations

        public override void Deserialize(XElement element)
        {
            // A null element, or one named for another item type, is ignored and leaves the
            // current values untouched.
            if (element == null || element.Name != SerializationName)
                return;

            // Child element names are checked against s_allowedChildNodes before any property
            // value is read.
            CheckAllowedChildElements(element, s_allowedChildNodes);

            DeserializeProperties(element);

            // Environment variables are read before exits; both names are already admitted by
            // s_allowedChildNodes.
            DeserializeItems(element, null, "EnvironmentVariable");
            DeserializeItems(element, null, "Exit");
        }

        public override Cardinality AllowedChildCount(ItemType itemType)
        {
            // Exit and EnvironmentVariable children may occur any number of times, including none;
            // every other item type gets Cardinality.Zero. This must agree with the child kinds
            // read in Deserialize.
            return itemType == ItemType.Exit
                || itemType == ItemType.EnvironmentVariable
                ? Cardinality.ZeroOrMore
                : Cardinality.Zero;
        }

        public override void Serialize(XContainer parent)
        {
            var element = parent.AddElement(SerializationName);

            SerializeProperties(element);
            SerializeItems(element, Children);
        }

        /// <summary>
        /// The serialization names given here must also appear in s_allowedChildNodes, or
        /// Deserialize's check will not admit them.
        /// </summary>
        private static IList<IPropertyValue> GetValues()
        {
            return new List<IPropertyValue>
            {
                new TextPropertyValue(Resources.Annotation,
                    Resources.AnnotationDescription,
                    false, true, "Annotation"),
                new TextPropertyValue(Resources.Filename,
                    Resources.Filename_Description,
                    true, true, "FileName"),
                new TextPropertyValue(Resources.Arguments,
                    Resources.Argument_Description,
                    false, true, "Arguments"),
                new BooleanPropertyValue(Resources.Create_no_window,
                    Resources.Create_no_windwo_Description,
                    false, true, "CreateNoWindow", true)
            };
        }

        #endregion

        #region Private

        /// <summary>
        /// Holds the four property names plus the two child item kinds. A new property or child
        /// kind must be added here as well as in GetValues or AllowedChildCount.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>
        {
            "Annotation",
            "FileName",
            "Arguments",
            "CreateNoWindow",
            "EnvironmentVariable",
            "Exit"
        };

        #endregion
    }

}
