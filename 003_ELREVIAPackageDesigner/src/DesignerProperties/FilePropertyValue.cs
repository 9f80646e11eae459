/*
 * A path property for a single file. Its command opens the dialog service's file picker, stores
 * the chosen full path as Source, and passes that path and the chosen filter index to an optional
 * callback. When packing, the file is copied into the package at its serialized path, which is the
 * parent's tree path plus the file name, unless it already lies there.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.Input;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public sealed class FilePropertyValue : PathBasedPropertyValue
    {
        private readonly string _filter;
        private readonly int _filterIndex;

        public System.Windows.Input.ICommand OpenFileDialogCommand { get; }

        /// <summary>
        /// Receives the property, the new Source and the filter index the dialog returned.
        /// </summary>
        public Action<FilePropertyValue, string, int> FileSelectedCallback { get; set; }

        public FilePropertyValue(string name, string description, bool required, bool serializable,
            string serializationName, IDialogService dialogService, bool usePackContent = true)
            : this(name, description, required, serializable, serializationName, null, null, dialogService,
                usePackContent)
        {
        }

        public FilePropertyValue(string name, string description, bool required, bool serializable,
            string serializationName, string filter, string defaultValue, IDialogService dialogService,
            bool usePackContent = true, int filterIndex = 1)
            : base(name, description, required, serializable, serializationName, dialogService, usePackContent)
        {
            OpenFileDialogCommand = new RelayCommand(SelectFile);
            Source = defaultValue;
            _filter = filter;
            _filterIndex = filterIndex;
        }

        protected override string GetItemName(string path)
        {
            // Returns null or empty paths unchanged; otherwise returns only the file name, so
            // "C:\a\b.txt" gives "b.txt".
            return string.IsNullOrEmpty(path) ? path : Path.GetFileName(path);
        }

        private void SelectFile()
        {
            if (_dialogService.SelectFile(out var file, out var filterIndex, _filter, _filterIndex))
            {
                Source = file.FullName;
                FileSelectedCallback?.Invoke(this, Source, filterIndex);
            }
        }

        public override void PackContentToPackage(string baseDir)
        {
            if (_usePackContent && !string.IsNullOrEmpty(Source))
            {
                var destinationPath = Path.Combine(baseDir, SerializationValue);
                // The comparison ignores case, so a Source that already sits at the destination is
                // not copied onto itself.
                if (!Source.Equals(destinationPath, StringComparison.InvariantCultureIgnoreCase))
                    FileUtils.CopyFile(Source, destinationPath);
                // Runs only when something was packed; the base call then packs any child
                // properties.
                base.PackContentToPackage(baseDir);
            }
        }
    }
}
