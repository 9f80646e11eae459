/*
 * Localization tables: the language list, and the string and file entries that localizable
 * properties reference by Id.
 */
using System.Collections.ObjectModel;

namespace ELREVIA.PackageDesigner
{
    public interface IPackageLocalization : ISerializableItem
    {
        ObservableCollection<string> Languages { get; }
        ObservableCollection<LocalizableString> Strings { get; }
        ObservableCollection<LocalizableString> Files { get; }
    }
}
