/*
 * A localizable property whose choices come from the localization's Strings table; a null
 * localization gives an empty list of choices.
 */
namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public sealed class LocalizableStringProperty : AbstractLocalizableProperty
    {
        public LocalizableStringProperty(string name, string description, bool required, bool serializable,
            string serializationName, IPackageLocalization localization)
            : base(name, description, required, serializable, serializationName, () => localization?.Strings)
        {
        }
    }
}
