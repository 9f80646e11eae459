/*
 * A text property with a list of allowed choices. Add and IEnumerable allow collection-initializer
 * syntax. FromEnum fills the choices with enum names. The default value is stored as given,
 * without being checked against the choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public class SelectionPropertyValue : PropertyValue, IEnumerable<string>
    {
        public ICollection<string> PossibleValues { get; } = new ObservableCollection<string>();

        public SelectionPropertyValue(string name, string description, bool required, bool serializable,
            string serializationName)
            : this(name, description, required, serializable, serializationName, null)
        {
        }

        public SelectionPropertyValue(string name, string description, bool required, bool serializable,
            string serializationName, string defaultValue, params string[] possibleValues)
            : base(name, description, required, serializable, serializationName)
        {
            foreach (var p in possibleValues)
                PossibleValues.Add(p);
            Value = defaultValue;
        }

        public static SelectionPropertyValue FromEnum<TEnum>(string name, string description, bool required,
            bool serializable, string serializationName, TEnum? defaultValue) where TEnum : struct, Enum
        {
            return new SelectionPropertyValue(
                name,
                description,
                required,
                serializable,
                serializationName,
                defaultValue?.ToString(),
                EnumExtensions.GetAllItems<TEnum>().Select(e => e.ToString()).ToArray());
        }

        public void Add(string possibleValue)
        {
            PossibleValues.Add(possibleValue);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return PossibleValues.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
