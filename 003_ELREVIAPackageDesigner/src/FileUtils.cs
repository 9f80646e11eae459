/*
 * Copies one file after creating the destination folder if needed and clears the read-only flag on
 * the copy; also checks whether a string could serve as a path.
 */
using System.IO;
using _3S.ElreVia.Utilities;

namespace ELREVIA.PackageDesigner
{
    internal static class FileUtils
    {
        public static void CopyFile(string source, string destination)
        {
            if (!AuthFile.Exists(source))
            {
                throw new FileNotFoundException("File not found", source);
            }

            var destinationFileInfo = new FileInfo(destination);
            if (!Directory.Exists(destinationFileInfo.DirectoryName))
            {
                Directory.CreateDirectory(destinationFileInfo.DirectoryName);
            }

            AuthFile.Copy(source, destination);

            // remove read-only on the target
            var atts = AuthFile.GetAttributes(destination);
            // Only the ReadOnly bit is removed; any other attributes carried over to the copy are
            // kept.
            if (atts.HasFlag(FileAttributes.ReadOnly))
            {
                atts &= ~FileAttributes.ReadOnly;
                AuthFile.SetAttributes(destination, atts);
            }
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only text and text holding any character from
        /// Path.GetInvalidPathChars; it does not check that the path exists.
        /// </summary>
        public static bool IsValidPath(this string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;

            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;

            return true;
        }
    }
}
