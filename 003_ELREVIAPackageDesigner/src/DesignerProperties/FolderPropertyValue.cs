/*
 * A path property for a folder. Its command lets the user pick a directory through the dialog
 * service and stores the full path as Source. When packing, the whole directory is copied into the
 * package at the parent's tree path plus the folder name, unless it is already there.
 */
using System;
using System.IO;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public sealed class FolderPropertyValue : PathBasedPropertyValue
    {
        public ICommand SelectFolderCommand { get; }

        public FolderPropertyValue(string name, string description, bool required, bool serializable,
            string serializationName, IDialogService dialogService, bool usePackContent = true)
            : base(name, description, required, serializable, serializationName, dialogService, usePackContent)
        {
            SelectFolderCommand = new RelayCommand(SelectFolder);
        }

        public FolderPropertyValue(string name, string description, bool required, bool serializable,
            string serializationName, IDialogService dialogService, string defaultValue, bool usePackContent = true)
            : this(name, description, required, serializable, serializationName, dialogService, usePackContent)
        {
            Source = defaultValue;
        }

        protected override string GetItemName(string path)
        {
            // Returns null or empty paths unchanged; otherwise returns the last segment, so
            // "C:\a\docs" gives "docs".
            return string.IsNullOrEmpty(path) ? path : new DirectoryInfo(path).Name;
        }

        private void SelectFolder()
        {
            if (_dialogService.SelectDirectory(out var directory))
                Source = directory.FullName;
        }

        public override void PackContentToPackage(string baseDir)
        {
            if (_usePackContent && !string.IsNullOrEmpty(Source))
            {
                var destinationPath = Path.Combine(baseDir, SerializationValue);
                // The check ignores case, which stops a folder that is already in place from being
                // copied onto itself.
                if (!Source.Equals(destinationPath, StringComparison.InvariantCultureIgnoreCase))
                    DirectoryUtils.CopyDirectory(Source, destinationPath);
                base.PackContentToPackage(baseDir);
            }
        }
    }
}
