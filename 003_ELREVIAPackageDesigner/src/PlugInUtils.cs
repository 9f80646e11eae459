/*
 * Checks plug-in assembly files and copies a plug-in's resolved dependencies into a package item's
 * folder. Validation reads each assembly's processor architecture and asks ComponentManager about
 * a file only when the current process could load it, reporting common problems as
 * PackageDesignerMessage instances. CheckAssemblyReferences gets dependencies from
 * GetReferencedAssemblies. HandleReferencedAssembly then copies each resolvable one, mirroring
 * version-named folders, and HandleRelatedFile copies the files listed with it into matching
 * subfolders. Copy errors are swallowed, and an existing assembly with a higher readable version
 * is not overwritten.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using _3S.ElreVia.Core.Components;
using _3S.ElreVia.Core.Messages;
using System.Diagnostics.CodeAnalysis;

namespace ELREVIA.PackageDesigner
{
    [ExcludeFromCodeCoverage]
    internal static class PlugInUtils
    {
        /// <summary>
        /// Used as a format argument in the messages.
        /// </summary>
        private const string NamePlugin = "PlugIn";

        /// <summary>
        /// An empty path counts as valid, and a missing file or one that is not a plug-in gives
        /// false with a message. An architecture that does not fit the target sets a message but
        /// still returns true: a 64-bit target needs Amd64 or MSIL, otherwise X86 or MSIL is
        /// needed. Example: an Amd64 assembly with is64 false yields a message and true.
        /// </summary>
        internal static bool CheckIfFileIsValidPlugIn(string filepath, string propertyName, bool is64, out IMessage message)
        {
            message = null;

            if (string.IsNullOrEmpty(filepath))
                return true;

            if (!_3S.ElreVia.Utilities.AuthFile.Exists(filepath))
            {
                message = new PackageDesignerMessage(string.Format(Properties.Resources.File0SpecifiedIn12DoesNotExist, filepath, propertyName, NamePlugin));
                return false;
            }

            try
            {
                // Falls back to None when there is no entry assembly or name.
                var ownArchitecture = System.Reflection.Assembly.GetEntryAssembly()?.GetName()?.ProcessorArchitecture ?? ProcessorArchitecture.None;

                var plugInArchitecture = AssemblyName.GetAssemblyName(filepath).ProcessorArchitecture;

                if (plugInArchitecture == ownArchitecture || plugInArchitecture == ProcessorArchitecture.MSIL) // MSIL also loadable regardless of own architecture
                {
                    // The returned information is unused; the call matters for the exceptions it
                    // raises, which the catch blocks below turn into messages.
                    ComponentManager.Singleton.GetPlugInInformation(filepath);
                }

                if (is64 && plugInArchitecture != ProcessorArchitecture.MSIL && plugInArchitecture != ProcessorArchitecture.Amd64)
                    message = new PackageDesignerMessage(string.Format(Properties.Resources.ArchitectureOfPlugIn0Incorecct12, Path.GetFileName(filepath), propertyName, NamePlugin));

                if (!is64 && plugInArchitecture != ProcessorArchitecture.MSIL && plugInArchitecture != ProcessorArchitecture.X86)
                    message = new PackageDesignerMessage(string.Format(Properties.Resources.ArchitectureOfPlugIn0Incorecct12, Path.GetFileName(filepath), propertyName, NamePlugin));
            }
            catch (FileIsNotAPlugInException)
            {
                message = new PackageDesignerMessage(string.Format(Properties.Resources.File0NotAValidPlugIn, filepath));
                return false;
            }

            catch (BadImageFormatException)
            {
                message = new PackageDesignerMessage(string.Format(Properties.Resources.File0NotAValidPlugIn, filepath));
                return false;
            }
            catch (Exception ex)
            {
                message = new PackageDesignerMessage(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false with a message only when both files could be read and differ in assembly
        /// name or version. An empty path or any error while reading returns true.
        /// </summary>
        internal static bool VerifyEqualPlugIns(string path1, string path2, out IMessage message)
        {
            message = null;

            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
            {
                return true;
            }

            try
            {
                var assemblyName1 = AssemblyName.GetAssemblyName(path1);
                var assemblyName2 = AssemblyName.GetAssemblyName(path2);

                if (assemblyName1.Version != assemblyName2.Version || assemblyName1.Name != assemblyName2.Name)
                {
                    message = new PackageDesignerMessage(string.Format(Properties.Resources.DifferentAssemblies, NamePlugin));
                    return false;
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Copies dependencies into baseDir combined with the item's tree path, with an x64
        /// subfolder for 64-bit builds. References resolved in an attributed folder, the system
        /// folder or the same folder are copied, and every other one adds a message 'file name:
        /// explanation'. A null list, which GetReferencedAssemblies returns after logging a
        /// non-plug-in error, copies nothing.
        /// </summary>
        internal static void CheckAssemblyReferences(IPackageDesignerItem instance, string baseDir, string assembly, bool bClearMessages, bool bDuringOpenPackage, bool b64Bit)
        {
            if (bClearMessages)
                APEnvironment.MessageStorage.ClearMessages(PackageDesignerMessageCategory.Singleton);

            var referencedAssemblies = GetReferencedAssemblies(assembly, bDuringOpenPackage);

            if (referencedAssemblies != null)
            {
                var itemRootPath = Path.Combine(baseDir, instance.GetTreePath());

                if (b64Bit)
                    itemRootPath = Path.Combine(itemRootPath, "x64");

                foreach (var ra in referencedAssemblies)
                {
                    if (ra.ResolutionType == ComponentManager.ReferencedAssembly.AssemblyResolutionType.InAttributedDir ||
                        ra.ResolutionType == ComponentManager.ReferencedAssembly.AssemblyResolutionType.InSystemDir ||
                        ra.ResolutionType == ComponentManager.ReferencedAssembly.AssemblyResolutionType.AlreadyInSameDir)
                    {
                        HandleReferencedAssembly(itemRootPath, ra);
                    }
                    else
                    {
                        APEnvironment.MessageStorage.AddMessage(PackageDesignerMessageCategory.Singleton, new PackageDesignerMessage(new FileInfo(assembly).Name + ": " + ra.Explanation));
                    }
                }
            }
        }

        private static void HandleReferencedAssembly(string stItemRootPath, ComponentManager.ReferencedAssembly ra)
        {
            string stPathItem = null;

            if (!Directory.Exists(stItemRootPath))
                Directory.CreateDirectory(stItemRootPath);

            if (Directory.Exists(stItemRootPath))
            {
                var fi = new FileInfo(ra.Location);
                var path = CreateFolderStructure(stItemRootPath, fi);

                stPathItem = Path.Combine(string.IsNullOrEmpty(path) ? stItemRootPath : path, fi.Name);

                try
                {
                    // Nothing is copied when source and destination resolve to the same full path,
                    // since that would copy a file onto itself.
                    if (Path.GetFullPath(ra.Location) != Path.GetFullPath(stPathItem))
                    {
                        if (CopyIfNewerOrEqual(ra, stPathItem))
                        {
                            _3S.ElreVia.Utilities.AuthFile.Copy(ra.Location, stPathItem, true);
                            // Resetting the attributes to Normal also clears a read-only flag
                            // carried over from the source.
                            _3S.ElreVia.Utilities.AuthFile.SetAttributes(stPathItem, FileAttributes.Normal);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Related files go into the folder of the destination computed above, even when the
            // assembly itself was not copied.
            HandleRelatedFiles(ra, stPathItem);
        }

        private static bool CopyIfNewerOrEqual(ComponentManager.ReferencedAssembly ra, string stPathItem)
        {
            if (_3S.ElreVia.Utilities.AuthFile.Exists(stPathItem))
            {
                try
                {
                    var assemblyVersionToCopy = AssemblyName.GetAssemblyName(ra.Location).Version;
                    var assemblyVersionExisting = AssemblyName.GetAssemblyName(stPathItem).Version;

                    if (assemblyVersionToCopy < assemblyVersionExisting)
                        return false;
                }
                catch // no file version can be determined (no possibility to compare to existing)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when the assembly's folder name does not parse as a Version; otherwise it
        /// creates root\parent\version and returns that path.
        /// </summary>
        private static string CreateFolderStructure(string stItemRootPath, FileInfo fi)
        {
            string ret = null;

            if (Version.TryParse(fi.Directory.Name, out _))
            {
                ret = Path.Combine(stItemRootPath, fi.Directory.Parent.Name);

                if (!Directory.Exists(ret))
                    Directory.CreateDirectory(ret);

                ret = Path.Combine(ret, fi.Directory.Name);

                if (!Directory.Exists(ret))
                    Directory.CreateDirectory(ret);
            }

            return ret;
        }

        private static void HandleRelatedFiles(ComponentManager.ReferencedAssembly ra, string stPathItem)
        {
            if (ra.RelatedFiles != null && ra.RelatedFiles.Count > 0)
            {
                DirectoryInfo di = (new FileInfo(stPathItem)).Directory;

                foreach (var relPath in ra.RelatedFiles.Select(rf => rf.RelPath).Where(rp => rp != null))
                {
                    HandleRelatedFile(ra, relPath, di);
                }
            }
        }

        /// <summary>
        /// relPath is split on backslashes. Each part before the last is a folder created under di,
        /// and the last part is a file copied from the assembly's source folder combined with
        /// relPath. Example: de\Foo.resources.dll creates di\de and copies
        /// source\de\Foo.resources.dll into it.
        /// </summary>
        private static void HandleRelatedFile(ComponentManager.ReferencedAssembly ra, string relPath, DirectoryInfo di)
        {
            string[] splitParts = relPath.Split('\\');
            string stRelatedFilePath = null;

            for (int i = 0; i < splitParts.Length; i++)
            {
                if (i + 1 == splitParts.Length)
                {
                    // copy file
                    string destinationPath = Path.Combine(string.IsNullOrEmpty(stRelatedFilePath) ? di.FullName : stRelatedFilePath, splitParts[i]);

                    try
                    {
                        var sourcePath = Path.Combine((new FileInfo(ra.Location)).Directory.FullName, relPath);

                        if (Path.GetFullPath(sourcePath) != Path.GetFullPath(destinationPath))
                        {
                            _3S.ElreVia.Utilities.AuthFile.Copy(sourcePath, destinationPath, true);
                            _3S.ElreVia.Utilities.AuthFile.SetAttributes(destinationPath, FileAttributes.Normal);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    stRelatedFilePath = CreateFolder(di, stRelatedFilePath, splitParts[i]);
                }
            }
        }

        private static string CreateFolder(DirectoryInfo di, string stRelatedFilePath, string folder)
        {
            stRelatedFilePath = Path.Combine(string.IsNullOrEmpty(stRelatedFilePath) ? di.FullName : stRelatedFilePath, folder);

            if (!Directory.Exists(stRelatedFilePath))
                Directory.CreateDirectory(stRelatedFilePath);

            return stRelatedFilePath;
        }

        /// <summary>
        /// Dependencies are resolved only for assemblies this process could load; others get an
        /// empty list, so nothing is copied or reported for them. A FileIsNotAPlugInException is
        /// rethrown when a bad image caused it or a package is being opened; otherwise it is logged
        /// and null is returned.
        /// </summary>
        private static ICollection<ComponentManager.ReferencedAssembly> GetReferencedAssemblies(string assembly, bool bDuringOpenPackage)
        {
            ICollection<ComponentManager.ReferencedAssembly> referencedAssemblies = null;

            try
            {
                var ownArchitecture = System.Reflection.Assembly.GetEntryAssembly()?.GetName()?.ProcessorArchitecture ?? ProcessorArchitecture.None;

                var plugInArchitecture = AssemblyName.GetAssemblyName(assembly).ProcessorArchitecture;

                if (plugInArchitecture == ownArchitecture || plugInArchitecture == ProcessorArchitecture.MSIL) // MSIL also loadable regardless of own architecture
                {
                    referencedAssemblies = ComponentManager.Singleton.ResolvePluginDependencies(assembly, out _);
                }
                else
                {
                    referencedAssemblies = new List<ComponentManager.ReferencedAssembly>(); // simply skip resolving in this case
                }
            }
            catch (FileIsNotAPlugInException fipx)
            {
                if (fipx.Reason is BadImageFormatException || bDuringOpenPackage)
                {
                    throw;
                }
                APEnvironment.MessageStorage.AddMessage(PackageDesignerMessageCategory.Singleton, new PackageDesignerMessage(fipx.Message));
            }

            return referencedAssemblies;
        }

    }
}
