/*
 * Extracts a zip archive into a directory. Entry names are normalised to local separators and made
 * relative, and entries that would land outside the target are skipped. Folders are created as
 * needed, and directory entries produce only their folder.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace ELREVIA.PackageDesigner
{
    internal static class ZipUtils
    {
        public static void Extract(string extractDir, string packagePath)
        {
            if (!Directory.Exists(extractDir))
            {
                Directory.CreateDirectory(extractDir);
            }

            using (var archive = ZipFile.OpenRead(packagePath))
            {
                // The trailing separator makes the prefix test reject sibling folders such as
                // C:\outX when the target is C:\out.
                string fullExtractDir = Path.GetFullPath(extractDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (string.IsNullOrEmpty(entry.FullName))
                    {
                        continue;
                    }
                    string path = entry.FullName;

                    // handle invalid characters like zip builders like PK zip
                    // which translates all '\' to '/'. For compatibility they will be switched back to the directory separator.
                    path = path.Replace('/', Path.DirectorySeparatorChar);
                    // Leading separators are stripped so that Path.Combine does not treat the
                    // entry as rooted and drop extractDir.
                    path = path.TrimStart(Path.DirectorySeparatorChar);

                    path = Path.Combine(extractDir, path);

                    // prevent path traversal
                    if (!Path.GetFullPath(path).StartsWith(fullExtractDir, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    string basePath = Path.GetDirectoryName(path);
                    Directory.CreateDirectory(basePath);

                    // directory entries only create the folder
                    if (basePath.Equals(path.TrimEnd(Path.DirectorySeparatorChar), StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // ExtractToFile without overwrite throws if the file already exists, which
                    // ends the whole extraction.
                    entry.ExtractToFile(path);
                }
            }
        }
    }
}
