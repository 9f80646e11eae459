/*
 * Wraps designer validation text as an IMessage with a severity. It reports no project position,
 * object or length, because those fields return fixed zero values. The text is built on each read,
 * so a source item attached later through SetSource is appended to it. Static factories format
 * resource strings into common error and information messages, and one shared category object
 * supplies the caption.
 */
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Messages;
using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Items;
using System;

namespace ELREVIA.PackageDesigner
{
	public sealed class PackageDesignerMessage : IMessage
	{
		private readonly string _text;
		private IPackageDesignerItem _source;

		public PackageDesignerMessage(string message, Severity severity = Severity.Error)
		{
			_text = message;
			this.Severity = severity;
		}

		public int ProjectHandle => 0;

		public Guid ObjectGuid => Guid.Empty;

		public long Position => 0;

		public short PositionOffset => 0;

		public short Length => 0;

		public string Text => GetText();

		public Severity Severity { get; private set; }

		internal void SetSource(IPackageDesignerItem owner)
		{
			_source = owner;
		}

		/// <summary>
		/// With a source whose DisplayName is "Comp" and whose NodeInfo is " a ", the text "X"
		/// reads "X [ Source: Comp (a) ]". A blank NodeInfo leaves out the parenthesis.
		/// </summary>
		private string GetText()
		{
			if (_source != null)
			{
				string description = string.IsNullOrWhiteSpace(_source.NodeInfo) ? "" : $" ({_source.NodeInfo.Trim()})";
				return $"{_text} [ Source: {_source.DisplayName}{description} ]";
			}
			return _text;
		}

		public static PackageDesignerMessage WrongThirdPartyFormat(string currentValue, string expectedValue)
		{
			return new PackageDesignerMessage(string.Format(Properties.Resources.WrongThirdPartyFormat, currentValue, expectedValue), Severity.Error);
		}

		public static PackageDesignerMessage WrongFormatMessage(string name, string value)
		{
			// value is the first format argument and name the second, the reverse of the parameter
			// order.
			return new PackageDesignerMessage(string.Format(Properties.Resources.WrongFormat, value, name), Severity.Error);
		}

		public static PackageDesignerMessage RequiredPropertyIsEmptyMessage(string propertyName, string itemName)
		{
			return new PackageDesignerMessage(string.Format(Properties.Resources.Required0PropertyEmpty1, propertyName, itemName), Severity.Error);
		}

		public static PackageDesignerMessage Information(string text)
		{
			return new PackageDesignerMessage(text, Severity.Information);
		}
	}

	[TypeGuid("{B0486CD8-A076-48C3-B7F3-3F73585EB523}")]
	public sealed class PackageDesignerMessageCategory : IMessageCategory
	{
		public static readonly IMessageCategory Singleton = new PackageDesignerMessageCategory();

		public string Text => Properties.Resources.PackageDesignerCaption;

		public System.Drawing.Icon Icon => null;
	}
}
