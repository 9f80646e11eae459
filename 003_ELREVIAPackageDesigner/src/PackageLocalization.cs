/*
 * Keeps the package's localizable texts and files, round-trips them through a "Strings" XML
 * element, and copies file entries into a package directory. Deserialize puts each entry into
 * Strings or Files depending on whether its neutral value names an existing file under the
 * context's working directory. It also collects every culture it sees into Languages. Serialize
 * and PackContentToPackage use the same GetRelativePath mapping, so the paths written to XML match
 * where the files are copied. Check reports duplicate ids, ids unusable as file names and invalid
 * file paths, and changes no state.
 */
using _3S.ElreVia.Core.Messages;
using _3S.ElreVia.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using System.IO;
using System.Linq;

namespace ELREVIA.PackageDesigner
{
    public sealed class PackageLocalization : IPackageLocalization, ISerializableItem
    {
        /// <summary>
        /// Supplies the working directory that relative neutral and localized file paths are
        /// resolved against.
        /// </summary>
        private readonly IPackageContext _packageContext;

        public bool IsSerializable => true;

        public string SerializationName => "Strings";

        public ObservableCollection<string> Languages { get; } = new ObservableCollection<string>();

        public ObservableCollection<LocalizableString> Strings { get; } = new ObservableCollection<LocalizableString>();

        public ObservableCollection<LocalizableString> Files { get; } = new ObservableCollection<LocalizableString>();

        public PackageLocalization(IPackageContext packageContext)
        {
            _packageContext = packageContext;
        }

        public void Deserialize(XElement element)
        {
            // An element with any other name, or no element, leaves the collections unchanged.
            if (element == null || element.Name != SerializationName)
            {
                return;
            }

            string workingDir = _packageContext.WorkingDirectory;
            bool isValidWorkingDir = FileUtils.IsValidPath(workingDir) && Directory.Exists(workingDir);

            // strings
            foreach (var xString in element.Elements("String"))
            {
                var localizedString = DeserializeStringElement(xString);
                // Entries without an id are dropped here, although DeserializeStringElement has
                // already added their cultures to Languages.
                if (string.IsNullOrWhiteSpace(localizedString.Id))
                {
                    continue;
                }

                // Example: working dir C:\w and neutral "docs\a.pdf" resolve to C:\w\docs\a.pdf;
                // if that file exists the entry becomes a file entry, otherwise it stays a plain
                // text. A rooted neutral path makes Path.Combine return that path unchanged.
                string resolvedPath = isValidWorkingDir && FileUtils.IsValidPath(localizedString.Neutral) ? Path.Combine(workingDir, localizedString.Neutral) : null;
                if (resolvedPath != null && AuthFile.Exists(resolvedPath))
                {
                    Files.Add(localizedString);
                }
                else
                {
                    Strings.Add(localizedString);
                }
            }
        }

        public void Serialize(XContainer parent)
        {
            // All is true on empty collections, so with no entries, or only id-less ones, no
            // Strings element is written at all.
            if (Strings.All(e => string.IsNullOrWhiteSpace(e.Id)) && Files.All(e => string.IsNullOrWhiteSpace(e.Id)))
            {
                return;
            }

            var xStrings = parent.AddElement(SerializationName);
            SerializeStrings(xStrings);
            SerializeFiles(xStrings);
        }

        public void PackContentToPackage(string baseDir)
        {
            if (!FileUtils.IsValidPath(baseDir) || !Directory.Exists(baseDir))
            {
                return;
            }

            // Entries that fail IsValidId are not copied, because the id becomes a folder name in
            // the package path.
            foreach (var file in Files.Where(e => !string.IsNullOrWhiteSpace(e.Id) && IsValidId(e.Id)))
            {
                // Uses the same mapping as SerializeFiles, so the copy lands at the path the XML
                // names.
                string relativePath = GetRelativePath(file.Id, "neutral", file.Neutral);

                string sourcePath = GetFullPath(file.Neutral, _packageContext.WorkingDirectory);
                string destPath = GetFullPath(relativePath, baseDir);
                // An invalid source path skips the neutral copy, but the localized files are still
                // packed.
                if (FileUtils.IsValidPath(sourcePath))
                {
                    FileUtils.CopyFile(sourcePath, destPath);
                }

                PackLocalizedFilesToPackage(baseDir, file);
            }
        }

        public ICollection<IMessage> Check()
        {
            var messages = new Collection<IMessage>();

            // check for strings with equal id
            var duplicateIds = Strings.Concat(Files)
                                .Where(e => !string.IsNullOrWhiteSpace(e.Id))
                                .GroupBy(e => e.Id)
                                .Where(group => group.Count() > 1);

            foreach (var entry in duplicateIds)
            {
                // Produces one error per duplicated id, however many times it occurs; default
                // grouping compares ids case-sensitively.
                var message = new PackageDesignerMessage(string.Format(Properties.Resources.DuplicateStringId_0, entry.Key), Severity.Error);
                messages.Add(message);
            }

            // check identifier
            foreach (string id in Strings.Concat(Files).Select(e => e.Id).Where(id => !string.IsNullOrWhiteSpace(id)))
            {
                if (!IsValidId(id))
                {
                    messages.Add(new PackageDesignerMessage(
                        string.Format(Properties.Resources.Error_InvalidStringId_0_WithFixHint, id), Severity.Error));
                }
            }

            // check files
            foreach (var file in Files.Where(e => IsValidId(e.Id)))
            {
                // A relative neutral path is checked after it is combined with the working
                // directory.
                if (!FileUtils.IsValidPath(GetFullPath(file.Neutral, _packageContext.WorkingDirectory)))
                {
                    messages.Add(new PackageDesignerMessage(string.Format(Properties.Resources.Error_NeutralPathOfId_0_IsInvalid, file.Id), Severity.Error));
                }

                foreach (string lang in Languages)
                {
                    // Missing or blank translations are allowed; only a non-empty path that is
                    // invalid is reported.
                    if (file.Localized.TryGetValue(lang, out string path) && !string.IsNullOrWhiteSpace(path) && !FileUtils.IsValidPath(path))
                    {
                        messages.Add(new PackageDesignerMessage(
                            string.Format(Properties.Resources.Error_LocalizedPathOfId_0_IsInvalid_Language_1, file.Id, lang), Severity.Error));
                    }
                }
            }

            return messages;
        }

        /// <summary>
        /// Rooted paths are moved into a per-id, per-culture folder that keeps only the file name.
        /// For example, id "Manual", culture "de" and path C:\docs\m.pdf give
        /// LocalizedFiles\Manual\de\m.pdf. Relative or invalid paths are returned as given.
        /// </summary>
        private static string GetRelativePath(string id, string culture, string path)
        {
            if (FileUtils.IsValidPath(path) && Path.IsPathRooted(path))
            {
                return Path.Combine("LocalizedFiles", id, culture, Path.GetFileName(path));
            }
            return path;
        }

        /// <summary>
        /// Only valid relative paths are anchored at rootDir; rooted or invalid paths come back
        /// unchanged.
        /// </summary>
        private static string GetFullPath(string path, string rootDir)
        {
            if (FileUtils.IsValidPath(path) && FileUtils.IsValidPath(rootDir) && !Path.IsPathRooted(path))
            {
                return Path.Combine(rootDir, path);
            }
            return path;
        }

        private static bool IsValidId(string id)
        {
            if (!FileUtils.IsValidPath(id))
            {
                return false;
            }

            // Besides being a valid path, the id must contain no character that is invalid in a
            // file name, so separators such as '\' are rejected.
            if (id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }

            return true;
        }

        private LocalizableString DeserializeStringElement(XElement xString)
        {
            var localizedString = new LocalizableString()
            {
                Id = (string)xString.Attribute("Id"),
            };

            localizedString.Neutral = (string)xString.Element("Neutral");
            foreach (var xLocalized in xString.Elements("Localized"))
            {
                string culture = (string)xLocalized.Attribute("Culture");
                // Localized elements without a Culture attribute are ignored.
                if (!string.IsNullOrEmpty(culture))
                {
                    if (!Languages.Contains(culture))
                    {
                        Languages.Add(culture);
                    }

                    // A repeated culture overwrites the earlier value for this entry.
                    localizedString.Localized[culture] = (string)xLocalized;
                }
            }

            return localizedString;
        }

        /// <summary>
        /// Only cultures listed in Languages are written, in list order; translations stored under
        /// other keys are left out of the XML.
        /// </summary>
        private void SerializeStrings(XElement xStrings)
        {
            foreach (var entry in Strings.Where(e => !string.IsNullOrWhiteSpace(e.Id)))
            {
                var xString = xStrings.AddElement("String", new XAttribute("Id", entry.Id),
                    new XElement("Neutral", entry.Neutral));

                foreach (string culture in Languages)
                {
                    if (entry.Localized.TryGetValue(culture, out string value) && !string.IsNullOrEmpty(value))
                    {
                        xString.AddElement("Localized", new XAttribute("Culture", culture), value);
                    }
                }
            }
        }

        private void SerializeFiles(XElement xStrings)
        {
            foreach (var entry in Files.Where(e => !string.IsNullOrWhiteSpace(e.Id)))
            {
                // Rooted neutral paths are rewritten to their package-relative location, so the
                // XML refers to the copied file rather than the source.
                var neutralPath = GetRelativePath(entry.Id, "neutral", entry.Neutral);
                var xFile = xStrings.AddElement("String", new XAttribute("Id", entry.Id),
                    new XElement("Neutral", neutralPath));

                foreach (string culture in Languages)
                {
                    if (entry.Localized.TryGetValue(culture, out string value) && !string.IsNullOrEmpty(value))
                    {
                        var localizedPath = GetRelativePath(entry.Id, culture, value);
                        xFile.AddElement("Localized", new XAttribute("Culture", culture), localizedPath);
                    }
                }
            }
        }

        /// <summary>
        /// Copies each non-blank translation of the entry, with the culture used as the folder name
        /// in the relative path.
        /// </summary>
        private void PackLocalizedFilesToPackage(string baseDir, LocalizableString entry)
        {
            foreach (string culture in Languages)
            {
                if (entry.Localized.TryGetValue(culture, out string path) && !string.IsNullOrWhiteSpace(path))
                {
                    string relativePath = GetRelativePath(entry.Id, culture, path);

                    string sourcePath = GetFullPath(path, _packageContext.WorkingDirectory);
                    string destPath = GetFullPath(relativePath, baseDir);
                    if (FileUtils.IsValidPath(sourcePath))
                    {
                        FileUtils.CopyFile(sourcePath, destPath);
                    }
                }
            }
        }
    }
}
