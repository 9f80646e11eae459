/*
 * A nullable bool property. bool.TryParse accepts "true" or "false" in any letter case, and any
 * other text leaves Data null. The constructor stores its default, which may be null, straight
 * into Data.
 */
using CommunityToolkit.Mvvm.Input;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public sealed class BooleanPropertyValue : TypedProperty<bool?>
    {
        public BooleanPropertyValue(string name, string description, bool required, bool serializable,
            string serializationName, bool? defaultValue = null)
            : base(name, description, required, serializable, serializationName)
        {
            Data = defaultValue;
        }

        protected override bool TryParse(string input, out bool? result)
        {
            result = bool.TryParse(input, out var parsedBool) ? parsedBool : (bool?)null;
            return result.HasValue;
        }
    }
}
