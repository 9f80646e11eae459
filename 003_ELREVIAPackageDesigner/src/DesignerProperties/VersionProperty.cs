using System;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    /// <summary>
    /// Version.TryParse needs two to four numeric parts, so "1" gives null and "1.2" gives 1.2.
    /// </summary>
    public sealed class VersionProperty : TypedProperty<Version>
    {
        public VersionProperty(string name, string description, bool required, bool serializable,
            string serializationName)
            : base(name, description, required, serializable, serializationName)
        {
        }

        public VersionProperty(string name, string description, bool required, bool serializable,
            string serializationName, string defaultValue)
            : base(name, description, required, serializable, serializationName)
        {
            // A default that does not parse leaves the property empty.
            Value = defaultValue;
        }

        protected override bool TryParse(string input, out Version result)
        {
            return Version.TryParse(input, out result);
        }
    }
}
