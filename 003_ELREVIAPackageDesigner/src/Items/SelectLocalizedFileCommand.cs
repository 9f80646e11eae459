/*
 * Command that opens a file dialog and stores the chosen full path in a LocalizableString, either
 * as the neutral value or under the key of the current Culture. The execute delegate reads Culture
 * at run time, not at construction, so setting the property changes where later selections go.
 * CanExecute always returns true, and the object overloads cast their parameter and forward to the
 * typed ones.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace ELREVIA.PackageDesigner.Items;

public sealed class SelectLocalizedFileCommand : IRelayCommand<LocalizableString>, IRelayCommand, ICommand
{
    private readonly IDialogService _dialogService;

    private readonly Action<LocalizableString> _execute;

    public string Culture { get; set; }

    public event EventHandler CanExecuteChanged;

    public SelectLocalizedFileCommand(IDialogService dialogService, string culture)
    {
        // A null culture becomes empty, which SelectLocalizedFile treats as the neutral value.
        Culture = culture ?? string.Empty;
        _execute = delegate (LocalizableString e)
        {
            SelectLocalizedFile(e, Culture);
        };
        _dialogService = dialogService;
    }

    public bool CanExecute(LocalizableString parameter)
    {
        return true;
    }

    public bool CanExecute(object parameter)
    {
        return CanExecute((LocalizableString)parameter);
    }

    public void Execute(LocalizableString parameter)
    {
        if (CanExecute(parameter))
        {
            _execute(parameter);
        }
    }

    public void Execute(object parameter)
    {
        Execute((LocalizableString)parameter);
    }

    /// <summary>
    /// Raises CanExecuteChanged for any bound controls; nothing in this class calls it.
    /// </summary>
    public void NotifyCanExecuteChanged()
    {
        this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    private void SelectLocalizedFile(LocalizableString entry, string culture)
    {
        // A cancelled dialog leaves the entry untouched.
        if (_dialogService.SelectFile(out var file, out var _))
        {
            if (string.IsNullOrEmpty(culture))
            {
                // The neutral branch returns without calling NotifyLocalizationChanged.
                entry.Neutral = file.FullName;
                return;
            }
            // Adds or overwrites the entry for this culture. Example: Culture "fr" sets
            // Localized["fr"].
            entry.Localized[culture] = file.FullName;
            entry.NotifyLocalizationChanged();
        }
    }
}
