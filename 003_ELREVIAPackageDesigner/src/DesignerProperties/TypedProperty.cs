using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    /// <summary>
    /// Keeps a typed Data value and shows it as text through Value; subclasses supply the parsing.
    /// </summary>
    public abstract class TypedProperty<T> : PropertyValue
    {
        private T _data;

        public T Data
        {
            get => _data;
            set
            {
                SetProperty(ref _data, value);
                // Value is derived from Data, so a change is announced for both.
                OnPropertyChanged(nameof(Value));
            }
        }

        public override string Value
        {
            get => _data?.ToString();
            // Text that fails to parse sets Data to default(T), which is null for the nullable and
            // reference types used here, so that text is not kept.
            set => Data = TryParse(value, out var result) ? result : default;
        }

        protected TypedProperty(string name, string description, bool required, bool serializable,
            string serializationName)
            : base(name, description, required, serializable, serializationName)
        {
        }

        protected abstract bool TryParse(string input, out T result);
    }
}
