/*
 * Fixed version numbers for comparisons. The expression-bodied members build a new Version on each
 * read, while the others create theirs once; PackageManagerMinimum equals PackageManager3410.
 */
using System;

namespace ELREVIA.PackageDesigner
{
    internal static class VersionUtils
    {
        public static Version PackageManagerMinimum => new Version(3, 4, 1, 0);

        public static Version PackageManager3410 { get; } = new Version(3, 4, 1, 0);

        public static Version PackageManager35150 { get; } = new Version(3, 5, 15, 0);

        public static Version PackageManager3550 { get; } = new Version(3, 5, 5, 0);

        public static Version PackageManager3440 => new Version(3, 4, 4, 0);

        public static Version PackageManager35170 => new Version(3, 5, 17, 0);

        public static Version Visu4200 => new Version(4, 2, 0, 0);
    }
}
