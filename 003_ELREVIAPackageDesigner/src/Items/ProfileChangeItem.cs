/*
 * Represents a profile change entry made of three text properties: an optional annotation plus a
 * required plug-in GUID and version, written as one element that holds them. Loading throws a
 * SerializationException for any non-empty child element other than those three names, then lets
 * each property read its own value. Check adds format validation on top of the base required-value
 * checks.
 */
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Properties;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner.Items
{
	public sealed class ProfileChangeItem : PackageDesignerItem
	{
		#region Fields

		/// <summary>
		/// These names must match the serialization names used in GetValues, or valid files would
		/// be rejected on load.
		/// </summary>
		private static readonly HashSet<string> s_allowedChildNodes = ["Annotation", "PlugIn", "Version"];

		#endregion
		public ProfileChangeItem(IPackageDesignerItem parent, IItemProvider provider, IPackageContext context, IMessenger messenger)
			: this(parent, provider, context, messenger, null, null)
		{ }

		/// <summary>
		/// pluginGuid and version become the initial property values; the shorter constructor
		/// passes null for both.
		/// </summary>
		public ProfileChangeItem(IPackageDesignerItem parent, IItemProvider provider, IPackageContext context, IMessenger messenger, string pluginGuid, string version)
			: base(parent, provider, context, GetValues(pluginGuid, version), messenger)
		{ }

		#region IPackageDesignerItem

		private static IList<IPropertyValue> GetValues(string pluginGuid, string version)
			=> [
				new TextPropertyValue(Resources.Annotation, Resources.AnnotationDescription, false, true, "Annotation"),
				new TextPropertyValue(Resources.ProfileChangeItemPlugInName, Resources.ProfileChangeItemPlugInDescription, true, true, "PlugIn", pluginGuid),
				new TextPropertyValue(Resources.ProfileChangeVersionName, Resources.ProfileChangeVersionDecription, true, true, "Version", version),
			];

		public override string DisplayName => Resources.ProfileChangeItemName;
		public override ItemType ItemType => ItemType.ProfileChange;
		public override string SerializationName => "ProfileChange";

		public override void Serialize(XContainer parent)
		{
			var node = parent.AddElement(SerializationName);
			SerializeProperties(node);
		}

		public override void Deserialize(XElement element)
		{
			// A null element or one with another name is ignored, leaving the current values
			// untouched.
			if (element is null || element.Name != SerializationName)
				return;

			CheckAllowedChildElements(element, s_allowedChildNodes);
			DeserializeProperties(element);
		}

		public override ICollection<IMessage> Check()
		{
			var messages = base.Check();
			foreach (var value in PropertyValues)
			{
				if (!value.IsRequired || string.IsNullOrEmpty(value.Value))
					continue; // nothing to check, check for required value is done in base.Check()

				switch (value.SerializationName)
				{
					// Both cases add the same message; e.g. a PlugIn of "abc" fails Guid.TryParse,
					// and a Version of "1" fails Version.TryParse because it needs at least a
					// major and a minor part.
					case "PlugIn" when !Guid.TryParse(value.Value, out _):
					case "Version" when !Version.TryParse(value.Value, out _):
						messages.Add(PackageDesignerMessage.WrongFormatMessage(value.Name, value.Value));
						break;
				}
			}
			return messages;
		}
		#endregion
	}
}
