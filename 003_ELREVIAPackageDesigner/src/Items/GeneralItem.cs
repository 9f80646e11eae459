/*
 * Holds the package-wide general settings, such as name, id, version, localized texts and files,
 * the required installer version and a 64-bit flag, and reads and writes them as one XML element.
 * Reading validates the child elements, restores the properties, and then sets the 64-bit flag if
 * a marker file exists in the extraction path. Packing creates that empty marker file before the
 * base packing runs. The item also answers installer-version messages from the messenger and
 * raises its required version when the sender agrees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Utilities;
using CommunityToolkit.Mvvm.Messaging;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Messages;
using ELREVIA.PackageDesigner.Properties;

namespace ELREVIA.PackageDesigner.Items
{
	public sealed class GeneralItem : PackageDesignerItem, IRecipient<RequiredInstallerVersionMessage>
	{
		public GeneralItem(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context, IPackageLocalization localization, IDialogService dialogService, IMessenger messenger)
			: base(parent, itemProvider, context, GetValues(dialogService, localization), messenger)
		{
			AddPropertyChanged("Name", null);
		}

		public override string DisplayName
		{
			get
			{
				return Resources.GeneralItemName;
			}
		}

		public override ItemType ItemType
		{
			get
			{
				return ItemType.General;
			}
		}

		public override string SerializationName
		{
			get
			{
				return "General";
			}
		}

		public override string NodeInfo
		{
			get
			{
				return this.GetPropertyValue("Name");
			}
		}

		public override void Serialize(XContainer parent)
		{
			// Writes one child element named after SerializationName, and each property serializes
			// itself into it in list order.
			XElement node = parent.AddElement(SerializationName);
			foreach (IPropertyValue value in PropertyValues)
				value.Serialize(node);
		}

		public override void Deserialize(XElement element)
		{
			// An element with any other name is ignored silently rather than raising an error.
			if (element == null || element.Name != SerializationName)
				return;

			// The allowed child names are derived from the property list itself, so a property
			// added to GetValues also makes its node acceptable.
			CheckAllowedChildElements(element, ExtractNodeNames(PropertyValues));
			DeserializeProperties(element);

			// The flag is recovered from a file named 64BitCompatible in the extraction folder; if
			// the file is absent, the flag keeps its current value.
			if (LongPathFile.Exists(Path.Combine(ExtractionPath, Name_64BitCompatible)))
			{
				if (this.GetProperty<BooleanPropertyValue>(Name_64BitCompatible, out var is64BitCompatible))
					is64BitCompatible.Data = true;
			}
		}

		public override ICollection<IMessage> Check()
		{
			ICollection<IMessage> messages = base.Check();
			// An empty or malformed Id fails TryParse and produces an error that quotes the raw
			// value; new items pass because Id defaults to a fresh GUID.
			string idString = this.GetPropertyValue("Id");
			if (!System.Guid.TryParse(idString, out _))
				messages.Add(new PackageDesignerMessage(string.Format(Resources.Error_InvalidPackageId_0, idString), Severity.Error));
			return messages;
		}

		public override void PackContentToPackage(string baseDir)
		{
			// Writes the empty marker file that Deserialize later looks for; the using block only
			// creates and closes it.
			if (this.GetProperty<BooleanPropertyValue>(Name_64BitCompatible, out var prop) && prop.Data == true)
			{
				using (AuthFile.Create(Path.Combine(baseDir, Name_64BitCompatible))) { }
			}

			base.PackContentToPackage(baseDir);
		}

		public void Receive(RequiredInstallerVersionMessage message)
		{
			// Without the version property neither callback runs, so the sender gets no answer.
			if (!this.GetProperty<VersionProperty>("RequiredInstallerVersion", out VersionProperty requiredVersion))
				return;

			// A null required version counts as the package manager minimum. Example: if current
			// is 4.0 and the message asks for 4.2, VersionTooLow is asked, and if it returns true
			// the property becomes 4.2; a request for 3.9 calls VersionMatches with 4.0 instead.
			Version current = requiredVersion.Data ?? VersionUtils.PackageManagerMinimum;
			if (current >= message.RequiredVersion)
				message.VersionMatches?.Invoke(current);
			else if (message.VersionTooLow?.Invoke(current) == true)
				requiredVersion.Data = message.RequiredVersion;
		}

		/// <summary>
		/// Each new item gets its own random Id, and RequiredInstallerVersion starts at the package
		/// manager minimum.
		/// </summary>
		private static IList<IPropertyValue> GetValues(IDialogService dialogService, IPackageLocalization localization)
		{
			return new List<IPropertyValue>
			{
				new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation"),
				new LocalizableStringProperty(Resources.Description, Resources.DescriptionDescription, false, true, "Description", localization),
				new TextPropertyValue(Resources.Build, Resources.BuildDescription, false, true, "Build"),
				new LocalizableStringProperty(Resources.Copyright, Resources.CopyrightDescription, false, true, "Copyright", localization),
				new LocalizableStringProperty(Resources.Vendor, Resources.Desc_Vendor, false, true, "Vendor", localization),
				new LocalizableFileProperty(Resources.Html, Resources.HtmlDescription, false, true, "HTML", localization),
				new FilePropertyValue(Resources.Icon, Resources.IconDescription, false, true, "Icon", dialogService, true),
				new TextPropertyValue(Resources.ID, Resources.IDDescription, true, true, "Id", Guid.NewGuid().ToString()),
				new TextPropertyValue(Resources.Id2, Resources.Id2Description, false, true, "Id2"),
				new BooleanPropertyValue(Resources.Is64BitCompatible, Resources.Is64BitCompatibleDescription, true, false, Name_64BitCompatible, false),
				new LocalizableFileProperty(Resources.LicenseAgreement, Resources.LicenseAgreementDescription, false, true, "LicenseAgreement", localization),
				new LocalizableStringProperty(Resources.Name, Resources.NameDescription, true, true, "Name", localization),
				new LocalizableFileProperty(Resources.ReadMe, Resources.ReadMeDescription, false, true, "ReadMe", localization),
				new VersionProperty(Resources.RequiredInstallerVersion, Resources.RequiredInstallerVersionDescription, true, true, "RequiredInstallerVersion") { Data = VersionUtils.PackageManagerMinimum},
				new VersionProperty(Resources.Version, Resources.VersionDescription, true, true, "Version"),
			};
		}

		private const string Name_64BitCompatible = "64BitCompatible";
	}
}
