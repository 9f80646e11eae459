/*
 * A plain text property with no parsing or checks beyond the base. The second constructor sets an
 * initial Value.
 */
namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public sealed class TextPropertyValue : PropertyValue
    {
        public TextPropertyValue(string name, string description, bool required, bool serializable,
            string serializationName)
            : base(name, description, required, serializable, serializationName)
        {
        }

        public TextPropertyValue(string name, string description, bool required, bool serializable,
            string serializationName, string defaultValue)
            : base(name, description, required, serializable, serializationName)
        {
            Value = defaultValue;
        }
    }
}
