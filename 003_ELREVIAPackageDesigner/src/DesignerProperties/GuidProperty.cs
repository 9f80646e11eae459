/*
 * A nullable Guid property. Text that Guid.TryParse accepts sets Data; any other text, including
 * null or empty, leaves Data null.
 */
using System;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public class GuidProperty : TypedProperty<Guid?>
    {
        public GuidProperty(string name, string description, bool required, bool serializable,
            string serializationName) : base(name, description, required, serializable, serializationName)
        {
        }

        protected override bool TryParse(string input, out Guid? result)
        {
            result = Guid.TryParse(input, out var parsedGuid) ? parsedGuid : (Guid?)null;
            return result.HasValue;
        }
    }
}
