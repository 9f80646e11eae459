/*
 * Filter strings for file dialogs in "description|pattern" form, with several patterns joined by
 * ";".
 */
namespace ELREVIA.PackageDesigner
{
    internal static class FileFilters
    {
        public const string Package = "Package files (*.package)|*.package";
        public const string PlugIn = "PlugIn files (*.plugin.dll)|*.plugin.dll";

        /// <summary>
        /// One entry covers three library extensions.
        /// </summary>
        public const string Library =
            "Library files (*.library;*.compiled-library;*.compiled-library-v3)|*.library;*.compiled-library;*.compiled-library-v3";

        public const string LibraryProfile = "Library Profile files (*.libraryprofile)|*.libraryprofile";
        public const string DeviceDescription = "Device Description files (*.devdesc.xml)|*.devdesc.xml";

        public const string Profiles = "Profile files (*.profile.xml;*.profile)|*.profile.xml;*.profile";

        /// <summary>
        /// Unlike the other entries, this one is a bare pattern with no description part.
        /// </summary>
        public const string Any = "*.*";
        public const string OnlineHelpFile = "Online help files (*.chm;*.htm;*.html)|*.chm;*.htm;*.html";
        public const string OnlineHelpMerge = "Online help merge files (*.merge)|*.merge";
        public const string VisuStyle = "Visualization style files (*.xml)|*.xml";
        public const string ThirdPartyLicenseZip = "zip files (*.zip)|*.zip";
        public const string ReleaseNote = "Release note files (*.html)|*.html";
    }
}
