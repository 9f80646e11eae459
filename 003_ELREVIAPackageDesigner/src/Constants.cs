/*
 * Holds shared string constants: the source library file extension and two minimum version numbers
 * written as dotted text.
 */
namespace ELREVIA.PackageDesigner
{
    internal static class Constants
    {
        internal const string SourceLibraryExtension = ".library";
        internal const string MinVersionForX64Support = "3.5.17.0";
        internal const string MinVersionForRequiredCompilerVersion = "3.5.18.0";
    }
}
