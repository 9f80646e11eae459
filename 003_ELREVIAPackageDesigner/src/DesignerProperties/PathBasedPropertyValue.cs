/*
 * Base for properties that point at a file or folder on disk. Source holds the full path, and
 * Value follows it as the bare item name from GetItemName. The serialized form is the parent
 * item's tree path joined with that name. On load, the stored relative path is joined to the
 * parent's ExtractionPath, when one is set, to rebuild Source.
 */
using System;
using System.IO;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public abstract class PathBasedPropertyValue : PropertyValue, IPropertyValueWithParentItem
    {
        protected readonly IDialogService _dialogService;
        protected readonly bool _usePackContent;
        private string _source;

        protected override string SerializationValue
        {
            get
            {
                if (string.IsNullOrEmpty(Source))
                    return Source;
                var itemName = GetItemName(Source);
                // With tree path "Files" and Source "C:\x\a.dll" this gives "Files\a.dll"; with no
                // parent it gives "a.dll".
                return Path.Combine(ParentItem?.GetTreePath() ?? "", itemName);
            }
            set
            {
                if (value == null)
                {
                    Source = null;
                    return;
                }

                // ParentItem must be set before a non-null value is loaded.
                if (!string.IsNullOrEmpty(ParentItem.ExtractionPath))
                    Source = Path.Combine(ParentItem.ExtractionPath, value);
                else
                    Source = value;
                // Runs after Source has set Value to the item name, and replaces it with the
                // stored relative path, such as "Files\a.dll".
                Value = value;
            }
        }

        public event EventHandler<PropertyValueChangedEventArgs> SourceChanged;

        public string Source
        {
            get => _source;
            set
            {
                var oldSource = _source;
                SetProperty(ref _source, value);
                OnPropertyChanged(nameof(ItemName));

                // Value follows every Source change as its bare item name, and is cleared with it.
                Value = _source == null ? null : ItemName;

                // SourceChanged is raised only when the path actually changes.
                if (oldSource != _source)
                    SourceChanged?.Invoke(this, new PropertyValueChangedEventArgs(oldSource, _source));
            }
        }

        public string ItemName
        {
            get
            {
                // Errors from GetItemName, such as invalid path characters, give null.
                try
                {
                    var name = GetItemName(Source ?? Value);
                    return string.IsNullOrEmpty(name) ? null : name;
                }
                catch
                {
                    return null;
                }
            }
        }

        public IPackageDesignerItem ParentItem { get; set; }

        protected PathBasedPropertyValue(string name, string description, bool required, bool serializable,
            string serializationName, IDialogService dialogService, bool usePackContent)
            : base(name, description, required, serializable, serializationName)
        {
            _dialogService = dialogService;
            _usePackContent = usePackContent;
        }

        protected abstract string GetItemName(string path);
    }
}
