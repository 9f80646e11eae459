/*
 * Recursively copies directory trees, recreating each subfolder under the target and doing nothing
 * when the source folder is missing; one method copies only the .dll files at each level, the
 * other copies every file.
 */
using System.IO;
using _3S.ElreVia.Utilities;

namespace ELREVIA.PackageDesigner
{
    internal static class DirectoryUtils
    {
        public static void CopyPlugInDirectory(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(sourceDir))
                return;

            Directory.CreateDirectory(targetDir);

            // Only this folder's own .dll files are copied here; deeper ones are reached by the
            // recursive call below, which creates each subfolder first, so folders holding no DLL
            // still appear as empty folders.
            foreach (var file in Directory.GetFiles(sourceDir, "*.dll"))
            {
                AuthFile.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)));
            }

            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                CopyPlugInDirectory(dir, Path.Combine(targetDir, Path.GetFileName(dir)));
            }
        }

        public static void CopyDirectory(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(sourceDir))
            {
                return;
            }

            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            foreach (var sourceFile in Directory.EnumerateFiles(sourceDir))
            {
                var destination = Path.Combine(targetDir, Path.GetFileName(sourceFile));
                // Unlike the plug-in copy, every file is taken regardless of extension, and false
                // is passed as the third argument to AuthFile.Copy.
                AuthFile.Copy(sourceFile, destination, false);
            }

            foreach (var directory in Directory.EnumerateDirectories(sourceDir))
            {
                var destination = Path.Combine(targetDir, Path.GetFileName(directory));
                CopyDirectory(directory, destination);
            }
        }
    }
}
