/*
 * A property whose text can point into a localization table, where a value that starts with "$"
 * names the Id of a LocalizableString. Value and SelectedLocalization stay in step: setting either
 * one updates the base text and the selected entry. Check reports a "$" reference whose Id is not
 * in Localizations. GetCurrentLocalizedValue turns the selected entry into text for the current
 * culture.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using _3S.ElreVia.Core.Messages;

namespace ELREVIA.PackageDesigner.DesignerProperties
{
    public abstract class AbstractLocalizableProperty : PropertyValue
    {
        private LocalizableString _selectedLocalization;

        public IReadOnlyCollection<LocalizableString> Localizations { get; }

        public LocalizableString SelectedLocalization
        {
            // Returns null when the stored entry has since left Localizations, for example after
            // it was removed from the observable table.
            get => _selectedLocalization is { } loc && Localizations.Contains(loc) ? loc : null;
            set
            {
                // A null entry, or one outside the table, is ignored and the current selection
                // stays.
                if (value == null || !Localizations.Contains(value)) return;

                SetProperty(ref _selectedLocalization, value);
                // Writes the base text directly, because the overridden Value setter would search
                // the table again.
                base.Value = "$" + _selectedLocalization.Id;
            }
        }

        public override string Value
        {
            // While an entry is selected this reports "$" plus its Id, so Id "Title" gives
            // "$Title". Otherwise it reports the raw text.
            get => LocalizationId ?? base.Value;
            set
            {
                base.Value = value;
                if (value != null && value.StartsWith("$"))
                {
                    var id = value.Substring(1);
                    // An unknown Id selects null, but base.Value keeps the "$Id" text so that
                    // Check can flag it.
                    SetProperty(ref _selectedLocalization, Localizations.FirstOrDefault(l => l.Id == id),
                        nameof(SelectedLocalization));
                }
                else
                {
                    SetProperty(ref _selectedLocalization, null, nameof(SelectedLocalization));
                }
            }
        }

        private string LocalizationId => _selectedLocalization is { } ls
            ? $"${ls.Id}"
            : null;

        protected AbstractLocalizableProperty(string name, string description, bool required, bool serializable,
            string serializationName, System.Func<ObservableCollection<LocalizableString>> getLocalizations)
            : base(name, description, required, serializable, serializationName)
        {
            // A null factory or a null table gives an empty array, so Contains and All work
            // without null checks.
            var localizations = getLocalizations?.Invoke();
            if (localizations != null)
                Localizations = new ReadOnlyObservableCollection<LocalizableString>(localizations);
            else
                Localizations = new LocalizableString[0];
        }

        public override ICollection<IMessage> Check()
        {
            var messages = base.Check();
            if (Value != null && Value.StartsWith("$"))
            {
                var id = Value.Substring(1);
                if (Localizations.All(l => l.Id != id))
                    messages.Add(new PackageDesignerMessage(
                        string.Format(Properties.Resources.Error_StringId_0_ReferencedByProp_1_DoesNotExist, Value,
                            Name),
                        Severity.Error));
            }

            return messages;
        }

        public string GetCurrentLocalizedValue()
        {
            if (SelectedLocalization == null) return Value;
            var culture = CultureInfo.CurrentCulture;
            // Walks up the parent cultures, for example "de-AT", then "de", then the invariant
            // culture with an empty name. It stops at the first culture that has an entry, and
            // falls back to Neutral when none matches.
            while (culture != CultureInfo.InvariantCulture && !string.IsNullOrEmpty(culture.Name) &&
                   !SelectedLocalization.Localized.ContainsKey(culture.Name))
                culture = culture.Parent;
            return SelectedLocalization.Localized.ContainsKey(culture.Name)
                ? SelectedLocalization.Localized[culture.Name]
                : SelectedLocalization.Neutral;
        }
    }
}
