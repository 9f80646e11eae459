/*
 * A ContainerProperty that adds no behaviour; it passes all its settings to the base constructor
 * unchanged.
 */
namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public class ExpandablePropertyValue : ContainerProperty
    {
        public ExpandablePropertyValue(string name, string description, bool required, bool serializable,
            string serializationName)
            : base(name, description, required, serializable, serializationName)
        {
        }
    }
}
