using ELREVIA.PackageDesigner.DesignerProperties;
using ELREVIA.PackageDesigner.Items;
using System;
using System.Linq;

namespace ELREVIA.PackageDesigner.Utils
{
    public static class VisuUtils
    {
        /// <summary>
        /// Searches equal for visu reference
        /// see <see cref="ID_VISU_PACKAGE"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IPackageDesignerItem GetVisuReference(this IPackageDesignerItem item)
        {
            if (item == null)
            {
                return null;
            }

            return item.Children.OfType<ReferencedPackageItem>()
                .FirstOrDefault(p => p.GetProperty<TextPropertyValue>("ReferencedPackageId", out var referencedPackageIdProperty) &&
                                     (referencedPackageIdProperty.Value == ID2_VISU_PACKAGE || referencedPackageIdProperty.Value == ID_VISU_PACKAGE.ToString()));
        }

        /// <summary>
        /// Searches for visu reference
        /// see <see cref="ID_VISU_PACKAGE"/> and
        /// returns also its <see cref="VersionProperty"/> if existing.
        /// </summary>
        /// <param name="reference">reference instance</param>
        /// <param name="versionProperty">found VersionProperty or null</param>
        /// <returns>version or null</returns>
        public static Version GetReferenceFromVersion(this IPackageDesignerItem reference, out VersionProperty versionProperty)
        {
            Version version = null;
            if (reference.GetProperty("FromVersion", out versionProperty) &&
                Version.TryParse(versionProperty.Value, out version))
            {
            }

            return version;
        }

        #region Constant

        private static readonly Guid ID_VISU_PACKAGE = new Guid("{3328F7BD-A81C-4F41-8EE9-4D5A588A4882}");
        internal static readonly string ID2_VISU_PACKAGE = "ELREVIA.Visualization";

        #endregion
    }
}
