/*
 * Holds the shared folder-name constant "Release Notes" for internal use.
 */
namespace ELREVIA.PackageDesigner.Utils
{
    internal static class Common
    {
        internal const string ReleaseNotesFolder = "Release Notes";
    }
}
