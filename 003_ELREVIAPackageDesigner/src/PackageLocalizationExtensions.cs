/*
 * Finds the package language closest to the current culture by walking its parent chain, for
 * example de-CH and then de. It stops before the invariant culture and returns null when nothing
 * matches.
 */
using System.Globalization;

namespace ELREVIA.PackageDesigner
{
    public static class PackageLocalizationExtensions
    {
        public static CultureInfo GetMatchingCulture(this IPackageLocalization packageLocalization)
        {
            for (CultureInfo culture = CultureInfo.CurrentCulture; culture != CultureInfo.InvariantCulture && !string.IsNullOrEmpty(culture.Name); culture = culture.Parent)
            {
                if (packageLocalization.Languages.Contains(culture.Name))
                {
                    return culture;
                }
            }

            return null;
        }
    }
}
