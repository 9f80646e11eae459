/*
 * Holds one localizable entry: an id and neutral text that raise change notifications, plus a
 * per-culture dictionary of translations.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;

namespace ELREVIA.PackageDesigner
{
    [DebuggerDisplay("'{Neutral,nq}' ({Localized})", Name = "{Id,nq}")]
    public sealed class LocalizableString : ObservableObject
    {
        private string _id;
        private string _neutral;

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value, nameof(Id));
        }

        public string Neutral
        {
            get => _neutral;
            set => SetProperty(ref _neutral, value, nameof(Neutral));
        }

        /// <summary>
        /// Shows as "$" followed by the id, for example "$Title" for id "Title".
        /// </summary>
        public override string ToString() => "$" + _id;

        /// <summary>
        /// The Localized dictionary raises no change events itself, so code that edits it calls
        /// this to make bindings on Localized refresh.
        /// </summary>
        public void NotifyLocalizationChanged()
        {
            OnPropertyChanged(nameof(Localized));
        }

        public Dictionary<string, string> Localized { get; } = new Dictionary<string, string>();
    }
}
