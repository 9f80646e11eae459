/*
 * An integer property that is always required and serializable, stored under "Id".
 */
using ELREVIA.PackageDesigner.Properties;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public sealed class IdProperty : IntegerProperty
    {
        public IdProperty(string description)
            : base(Resources.ID, description, true, true, "Id")
        {
        }
    }
}
