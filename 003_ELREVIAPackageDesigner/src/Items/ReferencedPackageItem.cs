/*
 * Describes a dependency on another package through three parts: the package id, an optional flag,
 * and a version range held in two nullable VersionProperty values. The FromVersion/ToVersion pair
 * maps to four XML constraint forms: both null means Newest, only ToVersion set means
 * NewestBefore, equal values mean Exact, and From below To means NewestBetween. Deserialize turns
 * the constraint element into that pair and Serialize turns it back. Check and GetNodeInfo treat
 * the remaining case, From set with To missing or lower, as invalid. Both constructors subscribe
 * to the id and the version properties, so NodeInfo is raised again whenever one of them changes.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace ELREVIA.PackageDesigner.Items
{
    public sealed class ReferencedPackageItem : PackageDesignerItem
    {
        /// <summary>
        /// The accepted direct child names include FromVersion and ToVersion as well as the
        /// ReferencedPackageVersionConstraint element.
        /// </summary>
        private static readonly HashSet<string> s_allowedChildNodes = new HashSet<string>()
        {
            "ReferencedPackageId",
            "FromVersion",
            "ToVersion",
            "ReferenceOptional",
            "ReferencedPackageVersionConstraint",
        };

        public override string DisplayName => Resources.ReferencedPackageItemName;

        public override string SerializationName => "ReferencedPackage";

        public override ItemType ItemType => ItemType.ReferencedPackage;

        /// <summary>
        /// Recomputed on every read; change notifications come from the handlers that the
        /// constructors attach.
        /// </summary>
        public override string NodeInfo => this.GetNodeInfo();
        public override Version RequiredInstallerVersion { get; } = VersionUtils.PackageManager35170;

        public ReferencedPackageItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger)
            : base(parent, itemProvider, context, GetValues(), messenger)
        {
            // Looks each property up by type and key, so these keys must match the ones in
            // GetValues.
            var refPackageId = this.Property<TextPropertyValue>("ReferencedPackageId");
            var fromVersion = this.Property<VersionProperty>("FromVersion");
            var toVersion = this.Property<VersionProperty>("ToVersion");

            // A change to the id or to either version raises NodeInfo so a bound label recomputes.
            // ReferenceOptional is not watched because GetNodeInfo does not use it.
            refPackageId.PropertyChanged += (s, e) => OnPropertyChanged("NodeInfo");
            fromVersion.PropertyChanged += (s, e) => OnPropertyChanged("NodeInfo");
            toVersion.PropertyChanged += (s, e) => OnPropertyChanged("NodeInfo");
        }

        /// <summary>
        /// Works like the first constructor but presets all four values.
        /// </summary>
        public ReferencedPackageItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IMessenger messenger, string referencedPackageId, string fromVersion, string toVersion, bool? optional)
            : base(parent, itemProvider, context, GetValues(referencedPackageId, fromVersion, toVersion, optional), messenger)
        {
            var refPackageId = this.Property<TextPropertyValue>("ReferencedPackageId");
            var fromVersionProperty = this.Property<VersionProperty>("FromVersion");
            var toVersionProperty = this.Property<VersionProperty>("ToVersion");

            // This wiring repeats the first constructor's, so a change to one must be copied to
            // the other.
            refPackageId.PropertyChanged += (s, e) => OnPropertyChanged("NodeInfo");
            fromVersionProperty.PropertyChanged += (s, e) => OnPropertyChanged("NodeInfo");
            toVersionProperty.PropertyChanged += (s, e) => OnPropertyChanged("NodeInfo");
        }
        public override void Deserialize(XElement element)
        {
            if (element == null || element.Name != SerializationName)
            {
                return;
            }

            // Unknown child element names are rejected before any property is read.
            CheckAllowedChildElements(element, s_allowedChildNodes);

            // The plain properties are read first. The version pair is then cleared and rebuilt
            // from the constraint element, so any FromVersion or ToVersion value read here is
            // overwritten.
            DeserializeProperties(element);

            var fromVersionProperty = this.Property<VersionProperty>("FromVersion");
            var toVersionProperty = this.Property<VersionProperty>("ToVersion");
            fromVersionProperty.Data = toVersionProperty.Data = null;

            // A missing constraint element throws SerializationException, and both versions are
            // already null at that point.
            var constraintElement = element.Element("ReferencedPackageVersionConstraint");
            if (constraintElement == null)
            {
                throw new SerializationException(string.Format(Resources.Error_MissingXmlElement_0, "ReferencedPackageVersionConstraint"));
            }

            // Children are handled in document order, so later ones overwrite earlier ones. For
            // example, Exact 1.0 followed by NewestBefore 2.0 ends with From 1.0 and To 2.0.
            foreach (var child in constraintElement.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Exact":
                        // A missing or unparsable Version makes TryParse fail and leaves both
                        // bounds null, which reads back as Newest instead of raising an error.
                        if (Version.TryParse((string?)child.Element("Version"), out var exactVersion))
                        {
                            fromVersionProperty.Data = toVersionProperty.Data = exactVersion;
                        }
                        break;
                    case "Newest":
                        // both remain null
                        break;
                    case "NewestBefore":
                        // Only the upper bound is set; for example, Version 2.1 gives From null
                        // and To 2.1.
                        if (Version.TryParse((string)child.Element("Version"), out var toVersion))
                        {
                            toVersionProperty.Data = toVersion;
                        }
                        break;
                    case "NewestBetween":
                        // Each bound is parsed separately, so a bad FromVersion with a good
                        // ToVersion ends up as NewestBefore.
                        if (Version.TryParse((string)child.Element("FromVersion"), out var fromVersion))
                        {
                            fromVersionProperty.Data = fromVersion;
                        }
                        if (Version.TryParse((string)child.Element("ToVersion"), out toVersion))
                        {
                            toVersionProperty.Data = toVersion;
                        }
                        break;
                    default:
                        // Names are matched by LocalName, so any XML namespace is ignored, and any
                        // other name throws.
                        throw new SerializationException(string.Format(Resources.Error_UnsupportedXmlElement_0, child.Name.LocalName));
                }
            }
        }

        public override void Serialize(XContainer parent)
        {
            var serializeElement = parent.AddElement(SerializationName);

            // Attributes and Elements (in specific order)
            this.Property<TextPropertyValue>("ReferencedPackageId").Serialize(serializeElement);

            // The constraint element is added right after the id and before ReferenceOptional,
            // then filled in below, so its position in the output is the same for every range.
            var constraint = serializeElement.AddElement("ReferencedPackageVersionConstraint");

            this.Property<BooleanPropertyValue>("ReferenceOptional").Serialize(serializeElement);

            var fromVersionProperty = this.Property<VersionProperty>("FromVersion");
            var toVersionProperty = this.Property<VersionProperty>("ToVersion");

            // This reverses the four cases that Deserialize reads; for example, From null with To
            // 3.0 writes NewestBefore with Version 3.0.
            if (fromVersionProperty.Data == null)
            {
                if (toVersionProperty.Data == null)
                {
                    constraint.AddElement("Newest");
                }
                else
                {
                    constraint.AddElement("NewestBefore", new XElement("Version", toVersionProperty.Data));
                }
            }
            else
            {
                // A lower bound with no upper bound, or To below From, fits none of the constraint
                // forms and throws.
                if (toVersionProperty.Data == null || toVersionProperty.Data < fromVersionProperty.Data)
                {
                    throw new SerializationException(string.Format(Resources.Error_InvalidVersionRange_0_1, fromVersionProperty.Data, toVersionProperty.Data));
                }
                else if (toVersionProperty.Data == fromVersionProperty.Data)
                {
                    // Version equality compares component values: 1.0 equals 1.0 but not 1.0.0,
                    // which compares greater, so From 1.0 with To 1.0.0 falls through to
                    // NewestBetween.
                    constraint.AddElement("Exact", new XElement("Version", toVersionProperty.Data));
                }
                else if (toVersionProperty.Data > fromVersionProperty.Data)
                {
                    constraint.AddElement("NewestBetween", new XElement("FromVersion", fromVersionProperty.Data), new XElement("ToVersion", toVersionProperty.Data));
                }
            }
        }

        /// <summary>
        /// Adds one error to the base messages under the same condition that makes Serialize throw
        /// and GetNodeInfo show Invalid: From is set and To is missing or lower.
        /// </summary>
        public override ICollection<_3S.ElreVia.Core.Messages.IMessage> Check()
        {
            ICollection<_3S.ElreVia.Core.Messages.IMessage> messages = base.Check();

            var fromVersion = this.Property<VersionProperty>("FromVersion");
            var toVersion = this.Property<VersionProperty>("ToVersion");

            if (fromVersion.Data != null)
            {
                if (toVersion.Data == null || toVersion.Data < fromVersion.Data)
                {
                    messages.Add(new PackageDesignerMessage(string.Format(Resources.Error_InvalidVersionRange_0_1, fromVersion.Data, toVersion.Data), _3S.ElreVia.Core.Messages.Severity.Error));
                }
            }

            return messages;
        }

        /// <summary>
        /// The null defaults let the first constructor call this with no arguments, which gives an
        /// item with no id, no range (read as Newest) and no optional flag.
        /// </summary>
        private static IEnumerable<IPropertyValue> GetValues(string referencedPackageId = null, string fromVersion = null, string toVersion = null, bool? optional = null)
        {
            yield return new TextPropertyValue(Resources.ReferencedPackageId, Resources.Desc_ReferencedPackageId, true, true, "ReferencedPackageId", referencedPackageId);
            yield return new VersionProperty(Resources.FromVersion, Resources.Desc_FromVersion, false, false, "FromVersion", fromVersion);
            yield return new VersionProperty(Resources.ToVersion, Resources.Desc_ToVersion, false, false, "ToVersion", toVersion);
            yield return new BooleanPropertyValue(Resources.ReferenceOptional, Resources.Desc_ReferenceOptional, false, true, "ReferenceOptional", optional);
        }

        private string GetNodeInfo()
        {
            var referencedPackageId = this.Property<TextPropertyValue>("ReferencedPackageId");
            // A blank or whitespace id gives no prefix, so the label starts directly with the
            // range text; the id "Lib" gives the prefix "Lib - ".
            var idPrefix = string.IsNullOrWhiteSpace(referencedPackageId.Value) ? "" : (referencedPackageId.Value! + " - ");

            var fromVersion = this.Property<VersionProperty>("FromVersion");
            var toVersion = this.Property<VersionProperty>("ToVersion");

            // Uses the same four-way split as Serialize, with Invalid in place of the exception.
            // For example, From 1.0 with To 2.0 gives the prefix, Resources.NewestBetween, then
            // "1.0 - 2.0".
            if (fromVersion.Data == null)
            {
                if (toVersion.Data != null)
                {
                    return string.Format("{0}{1} {2}", idPrefix, Resources.NewestBefore, toVersion.Data);
                }
                else
                {
                    return idPrefix + Resources.Newest;
                }
            }
            else
            {
                if (toVersion.Data == null || toVersion.Data < fromVersion.Data)
                {
                    return idPrefix + Resources.Invalid;
                }
                else if (toVersion.Data == fromVersion.Data)
                {
                    return string.Format("{0}{1} {2}", idPrefix, Resources.Exactly, toVersion.Data);
                }
                else
                {
                    return string.Format("{0}{1} {2} - {3}", idPrefix, Resources.NewestBetween, fromVersion.Data, toVersion.Data);
                }
            }
        }
    }
}
