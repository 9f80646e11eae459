using System.Collections.Generic;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    /// <summary>
    /// Nullable integer. Text that does not parse or is out of range, such as "2147483648", leaves
    /// Data null and stays the Value, so Check reports it.
    /// </summary>
    public class IntegerProperty : TypedProperty<int?>
    {
        private string _text;

        public override string Value
        {
            get => Data.HasValue ? base.Value : _text;
            set
            {
                _text = value;
                base.Value = value;
            }
        }

        public IntegerProperty(string name, string description, bool required, bool serializable,
            string serializationName) : base(name, description, required, serializable, serializationName)
        {
        }

        public override ICollection<IMessage> Check()
        {
            var messages = base.Check();
            if (!string.IsNullOrEmpty(Value) && !Data.HasValue)
                messages.Add(new PackageDesignerMessage(
                    string.Format(Properties.Resources.Error_InvalidValue_0_ForIntProperty_1, Value, Name), Severity.Error));
            return messages;
        }

        protected override bool TryParse(string input, out int? result)
        {
            // int.TryParse uses the current culture and allows surrounding whitespace and a sign.
            result = int.TryParse(input, out var parsedInt) ? parsedInt : (int?)null;
            return result.HasValue;
        }
    }
}
