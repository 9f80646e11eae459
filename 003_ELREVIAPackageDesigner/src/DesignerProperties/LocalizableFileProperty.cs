/*
 * A localizable property whose choices come from the localization's Files table; a null
 * localization gives an empty list of choices.
 */
namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public sealed class LocalizableFileProperty : AbstractLocalizableProperty
    {
        public LocalizableFileProperty(string name, string description, bool required, bool serializable,
            string serializationName, IPackageLocalization localization)
            : base(name, description, required, serializable, serializationName, () => localization?.Files)
        {
        }
    }
}
