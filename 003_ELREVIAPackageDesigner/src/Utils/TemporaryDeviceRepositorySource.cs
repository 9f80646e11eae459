/*
 * Provides a throwaway repository source rooted in a new folder under the system temp path, plus
 * helpers that locate device folders inside any repository source and copy folder trees. The
 * constructor creates the folder, LocationUrl exposes it, and Dispose deletes it with all its
 * contents, so callers must dispose the instance once they are done with it. GetPath builds a
 * Type\Id\Version path beneath LocationUrl with Id and Version escaped. CopyFolder mirrors a
 * source tree into a destination, overwriting existing files.
 */
using _3S.ElreVia.Core.Device;
using _3S.ElreVia.DeviceObject;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace ELREVIA.PackageDesigner.Utils
{
    [ExcludeFromCodeCoverage]
    internal class TemporaryDeviceRepositorySource : IRepositorySource, IDisposable
    {
        private string _stRootFolder;

        internal TemporaryDeviceRepositorySource()
        {
            // A fresh GUID per instance gives every instance its own folder, so two instances
            // never share or delete each other's files.
            _stRootFolder = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
            Directory.CreateDirectory(_stRootFolder);
        }

        #region IRepositorySource Members

        /// <summary>
        /// The setter ignores assignments, so the name stays fixed whatever callers write.
        /// </summary>
        public string RepositoryName { get => "Temporary Package Repository"; set { } }

        /// <summary>
        /// Assignments are discarded; the location always stays the folder created in the
        /// constructor.
        /// </summary>
        public string LocationUrl { get => this._stRootFolder; set { } }

        public bool Internal { get => true; }

        #endregion IRepositorySource Members

        public void Dispose()
        {
            if (Directory.Exists(_stRootFolder))
            {
                // The recursive flag removes files and subfolders as well, and the Exists check
                // turns a second Dispose into a no-op.
                Directory.Delete(_stRootFolder, true);
            }
        }
    }

    [ExcludeFromCodeCoverage]
    internal static class DeviceRepositoryExtensions
    {
        internal static string GetPath(this IRepositorySource repositorySource, IDeviceIdentification deviceId)
        {
            string stLocationUrl = repositorySource.LocationUrl;

            string id = EscapeString(deviceId.Id);
            string version = EscapeString(deviceId.Version);
            // Only Id and Version are escaped; Type is inserted as it is, and the separators are
            // literal backslashes. Example: Id "a/b" and Version "1.0" give
            // "<root>\<Type>\a%2Fb\1.0".
            return Path.Combine(stLocationUrl, string.Format(@"{0}\{1}\{2}", deviceId.Type, id, version));
        }

        /// <summary>
        /// Escapes a name.
        /// </summary>
        /// <param name="stName">Name to escape</param>
        private static string EscapeString(string stName)
        {
            char[] achName = new char[1];
            StringBuilder sb = new StringBuilder(stName.Length * 2);
            foreach (char c in stName)
            {
                // ASCII letters, digits, underscore, hyphen, dot and space are kept unchanged;
                // every other character is percent-encoded below.
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || "_-. ".IndexOf(c) >= 0)
                {
                    sb.Append(c);
                }
                else
                {
                    achName[0] = c;
                    // Each other character becomes its UTF-8 bytes written as uppercase %XX pairs,
                    // e.g. '/' becomes %2F and 'ä' becomes %C3%A4.
                    byte[] abUTF8 = Encoding.UTF8.GetBytes(achName);
                    for (int i = 0; i < abUTF8.Length; i++)
                    {
                        sb.AppendFormat("%{0:X2}", abUTF8[i]);
                    }
                }
            }
            return sb.ToString();
        }

        internal static void CopyFolder(this string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
                Directory.CreateDirectory(destFolder);
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                // Overwrite is enabled, so files already present at the destination are replaced.
                File.Copy(file, dest, true);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                // The recursive call creates each destination subfolder itself through the check
                // at the top, so the recursion depth equals the folder nesting depth.
                CopyFolder(folder, dest);
            }
        }
    }
}
