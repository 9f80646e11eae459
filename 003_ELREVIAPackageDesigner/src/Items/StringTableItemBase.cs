using ELREVIA.PackageDesigner.Properties;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ELREVIA.PackageDesigner.Items;

/// <summary>
/// Base class for StringTable items mainly focusing on the localization handling.
/// </summary>
public abstract class StringTableItemBase : PackageDesignerItem
{
    /// <summary>
    /// Accepts a lowercase primary tag of one to four letters, an optional script or region of two
    /// to four letters, and an optional last part of two to eight letters or a three-digit region,
    /// so "de", "de-DE" and "es-419" all pass.
    /// </summary>
    private const string CulturePattern = "^[a-z]{1,4}(-[A-Za-z]{2,4})?(-([a-zA-Z]{2,8}|[0-9]{3}))?$";
    protected readonly IPackageLocalization _localization;
    protected readonly IDialogService _dialogService;

    /// <summary>
    /// The watched collection which must expose its entries containing localized strings.
    /// </summary>
    public abstract ObservableCollection<LocalizableString> Entries { get; }

    /// <summary>
    /// The alternate languages of the localization.
    /// </summary>
    public ObservableCollection<string> Languages => _localization.Languages;


    /// <summary>
    /// The command need by the ViewModel of the PackageDesignerItem to allow to add a new language.
    /// </summary>
    public RelayCommand AddLanguageCommand { get; }

    /// <summary>
    /// The command need by the ViewModel of the PackageDesignerItem to allow to remove a language.
    /// </summary>
    public RelayCommand RemoveLanguageCommand { get; }


    /// <inheritdoc/>
    public override bool IsSerializable => false;

    /// <inheritdoc/>
    public override string SerializationName => "Strings";

    protected StringTableItemBase(IPackageDesignerItem parent, IItemProvider itemProvider, IPackageContext context,
        IPackageLocalization localization, IDialogService dialogService, IMessenger messenger)
        : base(parent, itemProvider, context, null!, messenger)
    {
        _localization = localization;
        _dialogService = dialogService;

        // Prepare the commands
        AddLanguageCommand = new RelayCommand(OnAddLanguageCommand);
        RemoveLanguageCommand = new RelayCommand(OnRemoveLanguageCommand);

        // Entries is abstract and is read here before the derived constructor body has run, so a
        // derived class must return a collection that already exists at this point, or no change
        // handler is attached.
        if (Entries != null)
        {
            // Listen for changes of the localizable entries collection.
            Entries.CollectionChanged += EntriesChanged;
        }
    }

    /// <inheritdoc/>
    public override void Deserialize(XElement element)
    {
        // Nothing to do as the strings are deserialized within the LocalizableStrings.
    }

    /// <inheritdoc/>
    public override void Serialize(XContainer parent)
    {
        // Nothing to do as the strings are serialized within the LocalizableStrings
    }

    #region private members

    /// <summary>
    /// Handle the collection change events on the ViewModel.
    /// Here we HAVE to verify for Add and Replace actions if any language must be added.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void EntriesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                if (e.NewItems is null)
                    return;

                // For all LocalizableString items we need to be sure that the entries
                // collection of the LocalizableString item is up-to-date.
                foreach (var locString in from entry in e.NewItems.OfType<LocalizableString>() select entry.Localized)
                {
                    foreach (var lang in Languages)
                    {
                        // Keys that already exist keep their text; only missing languages are
                        // added as empty slots, so every entry ends up with a key for each
                        // language in Languages.
                        if (!locString.ContainsKey(lang))
                            locString[lang] = null!;
                    }
                }
                return;
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Move:
            case NotifyCollectionChangedAction.Reset:
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Command handler to add a new language to the ViewModel collection.
    /// </summary>
    private void OnAddLanguageCommand()
    {
        var newLanguage = default(string);
        // Only culture names not yet present are offered; because true is passed as the fourth
        // argument, the dialog is expected to let the user type a code that is not in the list,
        // which is why AddLanguage checks it again.
        var items = _cultures.Value.Except(Languages).ToArray();
        if (!_dialogService.GetInput(Resources.AddLanguage, "Language Code", items, true, ref newLanguage))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(newLanguage))
        {
            return;
        }

        AddLanguage(newLanguage!.Trim());
    }

    /// <summary>
    /// Common method to add a new language to the ViewModel collection.
    /// </summary>
    /// <param name="code">The culture code of the new language.</param>
    private void AddLanguage(string code)
    {
        // The duplicate check ignores case, so "de-DE" is refused when "de-de" already exists, but
        // the Remove calls below match exactly as typed.
        if (string.IsNullOrWhiteSpace(code) || Languages.Contains(code, StringComparer.InvariantCultureIgnoreCase))
        {
            return;
        }

        code = code.Trim();

        // The check runs on the trimmed code, so surrounding spaces never cause a rejection and a
        // code is never stored with spaces around it.
        if (!Regex.IsMatch(code, CulturePattern))
        {
            _dialogService.ShowErrorMessage(string.Format(Resources.Error_InvalidCulture_0, code), null);
            return;
        }

        // The language is added to Languages before the entries get their slots, so any handler
        // reacting to Languages already sees the new code.
        Languages.Add(code);
        foreach (var entry in Entries)
        {
            entry.Localized[code] = null!;
        }
    }

    /// <summary>
    /// Command handler to remove a language from the ViewModel collection.
    /// </summary>
    private void OnRemoveLanguageCommand()
    {
        var language = default(string);
        if (!_dialogService.GetInput(Resources.RemoveLanguage, "Language Code", Languages.ToArray(), false, ref language))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(language))
        {
            return;
        }

        RemoveLanguage(language!.Trim());
    }

    /// <summary>
    /// Common method to remove a language.
    /// </summary>
    /// <param name="code"></param>
    private void RemoveLanguage(string? code)
    {
        if (code is null)
            return;
        // Removing a code that is not present does nothing, both from Languages and from each
        // entry's dictionary.
        code = code.Trim();

        Languages.Remove(code);
        foreach (var entry in Entries)
        {
            entry.Localized.Remove(code);
        }
    }

    /// <summary>
    /// The culture list is built once per process on first use and is shared by all string tables;
    /// it is sorted by ordinal-free default string order and includes the invariant culture's empty
    /// name.
    /// </summary>
    private static readonly Lazy<string[]> _cultures = new(() =>
    {
        return CultureInfo.GetCultures(CultureTypes.AllCultures).Select(c => c.Name).OrderBy(s => s).ToArray();
    });

    #endregion
}
